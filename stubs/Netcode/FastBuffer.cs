// Stand-in for Unity Netcode's FastBufferWriter and FastBufferReader and Unity.Collections' Allocator (the real
// packages can't be had here): they really serialise values, as raw little-endian bytes, arrays and strings with
// an int length before them. Writing past the writer's maximum size, or reading past the end, throws as Netcode does.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    using Unity.Collections;

    public sealed class FastBufferWriter : IDisposable
    {
        byte[] buffer;
        int position;
        readonly int maxSize;

        /// <summary>A writer of <paramref name="size"/> bytes that grows up to <paramref name="maxSize"/> (-1: no growth).</summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            buffer = new byte[size];
            this.maxSize = Math.Max(size, maxSize);
        }

        public byte[] ToArray() => buffer.AsSpan(0, position).ToArray();

        // The bytes are managed memory: nothing to free.
        public void Dispose() { }

        Span<byte> Reserve(int n)
        {
            if (n > maxSize - position) throw new OverflowException("Writing past the end of the buffer");
            if (n > buffer.Length - position) Array.Resize(ref buffer, Math.Min(maxSize, Math.Max(position + n, buffer.Length * 2)));
            var span = buffer.AsSpan(position, n);
            position += n;
            return span;
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged => MemoryMarshal.Write(Reserve(Unsafe.SizeOf<T>()), in value);

        public void WriteValueSafe(byte[] value)
        {
            WriteValueSafe(value.Length);
            value.CopyTo(Reserve(value.Length));
        }

        public void WriteValueSafe(string s)
        {
            WriteValueSafe(s.Length);
            Encoding.Unicode.GetBytes(s, Reserve(s.Length * 2));
        }
    }

    public sealed class FastBufferReader : IDisposable
    {
        readonly byte[] data;
        int position;

        internal FastBufferReader(byte[] data) { this.data = data; }

        public void Dispose() { }

        ReadOnlySpan<byte> Take(int n)
        {
            if (n < 0 || n > data.Length - position) throw new OverflowException("Reading past the end of the buffer");
            var span = data.AsSpan(position, n);
            position += n;
            return span;
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged => value = MemoryMarshal.Read<T>(Take(Unsafe.SizeOf<T>()));

        public void ReadValueSafe(out byte[] value)
        {
            ReadValueSafe(out int n);
            value = Take(n).ToArray();
        }

        public void ReadValueSafe(out string s)
        {
            ReadValueSafe(out int n);
            s = Encoding.Unicode.GetString(Take(checked(n * 2)));
        }
    }
}
