// Stand-in for UnityEngine.Object (the engine is not rebuilt here): names, destruction with Unity's
// "destroyed equals null", Instantiate that clones a hierarchy as Unity does, and the peers (worlds)
// that several game instances in one process run in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { HideAndDontSave = 61 }

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class Object
{
    static int nextId;
    readonly int id = ++nextId;
    string m_Name = "";
    internal bool destroyed;
    internal readonly World world = World.Current;
    public HideFlags hideFlags;

    /// <summary>The peer this object was created in.</summary>
    public World World => world;

    public string name { get => GetName(); set => SetName(value); }
    internal virtual string GetName() => m_Name;
    internal virtual void SetName(string v) => m_Name = v ?? "";

    public override int GetHashCode() => id;
    public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
    /// <summary>
    /// This uses the short type name, giving "Cube (GameObject)". Unity's ToString uses the full
    /// type name, as in "Cube (UnityEngine.GameObject)".
    /// </summary>
    public override string ToString() => name + " (" + GetType().Name + ")";

    public static bool operator ==(Object a, Object b)
    {
        bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
        if (an || bn) return an && bn;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>A copy of an asset (mesh, material, texture...). Deep copies override this.</summary>
    protected internal virtual Object CloneAsset()
    {
        var c = (Object)MemberwiseClone();
        typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, ++nextId);
        return c;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, (position, rotation));
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, (position, rotation));

    static Object Clone(Object original, Transform parent, (Vector3, Quaternion)? at)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        return original is GameObject go ? GameObjectCloner.Clone(go, parent, at) : original.CloneAsset();
    }

    public static void Destroy(Object obj) { if (obj != null) Engine.QueueDestroy(obj); }
    public static void DestroyImmediate(Object obj) { if (obj != null) Engine.DestroyNow(obj); }
    /// <summary>
    /// This stub does nothing with the target. Unity moves the object to a separate scene so that
    /// it survives scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    public static T FindObjectOfType<T>() where T : Object
    {
        foreach (var o in FindObjectsOfType<T>()) return o;
        return null;
    }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var r = new List<T>();
        foreach (var go in World.Current.objects.ToArray())
        {
            if (go.destroyed || !go.activeInHierarchy || !go.InScene) continue;
            if (go is T g) r.Add(g);
            foreach (var c in go.components) if (c is T t && !c.destroyed) r.Add(t);
        }
        return r.ToArray();
    }
}

/// <summary>
/// One peer of the game in this process: the host, or a client that joined. Each has its own objects and its
/// own singletons (network manager, local player, input...); the frame loop runs each world with it current.
/// </summary>
public sealed class World
{
    public static readonly List<World> All = new();
    static World main, current;
    public static World Main => main ??= new World("host");
    public static World Current => current ?? Main;

    public readonly int Id;
    public readonly string Name;
    readonly Dictionary<Type, object> singletons = new();
    internal readonly List<GameObject> objects = new();
    internal readonly List<MonoBehaviour> behaviours = new();
    internal readonly List<Coroutine> coroutines = new();
    internal CursorLockMode cursorLock = CursorLockMode.None;
    internal bool cursorVisible = true;

    public World(string name)
    {
        Id = All.Count;
        Name = name;
        All.Add(this);
    }

    public T Get<T>() where T : class => singletons.TryGetValue(typeof(T), out var v) ? (T)v : null;
    public void Set<T>(T value) where T : class => singletons[typeof(T)] = value;

    public IDisposable Enter()
    {
        var before = current;
        current = this;
        return new Leave(before);
    }
    sealed class Leave : IDisposable
    {
        readonly World before;
        public Leave(World b) { before = b; }
        public void Dispose() => current = before;
    }

    /// <summary>Forgets every world and object, so a test can start a new game.</summary>
    public static void ResetAll()
    {
        foreach (var w in All)
            foreach (var go in w.objects.ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
        All.Clear();
        main = null;
        current = null;
    }
}

static class GameObjectCloner
{
    internal static GameObject Clone(GameObject src, Transform parent, (Vector3 pos, Quaternion rot)? at)
    {
        var map = new Dictionary<Object, Object>();
        var pairs = new List<(Component from, Component to)>();
        var root = CloneTree(src, map, pairs);
        root.name = src.name + "(Clone)";
        foreach (var (from, to) in pairs) CopyFields(from, to, map);
        var t = root.transform;
        if (at.HasValue)
        {
            t.SetParent(parent, false);
            t.SetPositionAndRotation(at.Value.pos, at.Value.rot);
        }
        else if (parent != null) t.SetParent(parent, false);
        else t.SetPositionAndRotation(src.transform.position, src.transform.rotation);
        foreach (var (_, to) in pairs) if (!(to is Transform)) to.OnComponentAdded();
        root.Activate();
        return root;
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(src.name, src.transform.GetType(), true);
        go.activeSelfField = src.activeSelfField;
        go.layer = src.layer;
        go.tag = src.tag;
        go.hideFlags = src.hideFlags;
        map[src] = go;
        map[src.transform] = go.transform;
        pairs.Add((src.transform, go.transform));
        foreach (var c in src.components)
        {
            if (c is Transform || c.destroyed) continue;
            var nc = (Component)Activator.CreateInstance(c.GetType(), true);
            nc.m_GameObject = go;
            go.components.Add(nc);
            if (nc is MonoBehaviour mb) go.world.behaviours.Add(mb);
            map[c] = nc;
            pairs.Add((c, nc));
        }
        foreach (var child in src.transform.children.ToArray())
        {
            var cc = CloneTree(child.gameObject, map, pairs);
            cc.transform.m_Parent = go.transform;
            go.transform.children.Add(cc.transform);
        }
        return go;
    }

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

    static FieldInfo[] Serialized(Type t)
    {
        if (fieldCache.TryGetValue(t, out var f)) return f;
        var list = new List<FieldInfo>();
        for (var k = t; k != null && k != typeof(Object); k = k.BaseType)
            foreach (var fi in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (fi.IsInitOnly || fi.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                if (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true)) list.Add(fi);
            }
        return fieldCache[t] = list.ToArray();
    }

    static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        foreach (var fi in Serialized(from.GetType())) fi.SetValue(to, Remap(fi.GetValue(from), map));
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            case Array a:
                var na = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(Remap(e, map));
                return nl;
            // Any other reference value, such as an instance of a nested serializable class or a
            // dictionary, is shared between the clone and the original. Unity's Instantiate goes
            // through serialization, so it gives the clone its own copy of a serializable class
            // and skips types it cannot serialize.
            default: return v;
        }
    }
}
