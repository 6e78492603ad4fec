// Stand-in for UnityEngine's textures, sprites and render textures (the engine and its renderer are not
// rebuilt here): pixels kept in memory bottom row first, as Unity keeps them; PNG and JPG go through the
// StbImageSharp and StbImageWriteSharp packages, which lay rows out top row first.
using System;
using System.IO;

namespace UnityEngine;

public enum TextureFormat { RGBA32 = 4 }
public enum TextureWrapMode { Clamp }

public class Texture : Object
{
    internal int m_Width, m_Height;
    public int width => m_Width;
    public int height => m_Height;
    public TextureWrapMode wrapMode { get; set; }
}

public class Texture2D : Texture
{
    internal Color32[] pixels;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => SetSize(width, height, new Color32[width * height]);

    internal void SetSize(int w, int h, Color32[] px) { m_Width = w; m_Height = h; pixels = px; }

    public Color32[] GetPixels32() => (Color32[])pixels.Clone();
    public void SetPixels32(Color32[] colors)
    {
        if (colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: the array holds fewer pixels than the texture");
        Array.Copy(colors, pixels, pixels.Length);
    }
    public Color GetPixel(int x, int y) => pixels[Index(x, y)];
    public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;

    // Coordinates outside the texture wrap or clamp by the wrap mode.
    int Index(int x, int y) => wrapMode == TextureWrapMode.Clamp
        ? Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)
        : (((y % m_Height) + m_Height) % m_Height) * m_Width + ((x % m_Width) + m_Width) % m_Width;

    // Uploads to the graphics card in Unity; the stand-in has no card.
    public void Apply() { }

    /// <summary>Copies a block of RenderTexture.active (bottom row first) to (destX, destY). The screen is not drawn, so without an active target nothing is read.</summary>
    public void ReadPixels(Rect source, int destX, int destY)
    {
        var rt = RenderTexture.active;
        if (rt == null) return;
        Color32[] src = rt.Pixels;
        int x0 = (int)source.x, y0 = (int)source.y;
        for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
            {
                int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
                if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                pixels[dy * m_Width + dx] = src[sy * rt.width + sx];
            }
    }

    protected internal override Object CloneAsset()
    {
        var t = (Texture2D)base.CloneAsset();
        t.pixels = (Color32[])pixels.Clone();
        return t;
    }
}

/// <summary>PNG and JPG through the served stb packages; the rows are flipped between Unity's order and the files'.</summary>
public static class ImageConversion
{
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        StbImageSharp.ImageResult img;
        try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
        catch (Exception) { return false; }
        int w = img.Width, h = img.Height;
        var px = new Color32[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int s = ((h - 1 - y) * w + x) * 4;
                px[y * w + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
            }
        tex.SetSize(w, h, px);
        return true;
    }

    public static byte[] EncodeToPNG(this Texture2D tex)
    {
        var ms = new MemoryStream();
        new StbImageWriteSharp.ImageWriter().WritePng(TopRowFirst(tex, 4), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
        return ms.ToArray();
    }

    public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
    public static byte[] EncodeToJPG(this Texture2D tex, int quality)
    {
        var ms = new MemoryStream();
        new StbImageWriteSharp.ImageWriter().WriteJpg(TopRowFirst(tex, 3), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Mathf.Clamp(quality, 1, 100));
        return ms.ToArray();
    }

    static byte[] TopRowFirst(Texture2D tex, int comps)
    {
        int w = tex.width, h = tex.height;
        var d = new byte[w * h * comps];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                Color32 c = tex.pixels[(h - 1 - y) * w + x];
                int o = (y * w + x) * comps;
                d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b;
                if (comps == 4) d[o + 3] = c.a;
            }
        return d;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
}

/// <summary>An off-screen target: a pixel buffer that Camera.Render fills and Texture2D.ReadPixels reads.</summary>
public class RenderTexture : Texture
{
    public static RenderTexture active;
    public int depth;
    Color32[] pixels;

    public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }

    internal Color32[] Pixels => pixels ??= new Color32[m_Width * m_Height];

    public void Release() => pixels = null;
}
