// Stand-in for UnityEngine.GameObject (the engine is not rebuilt here): components, active state and the
// Awake/OnEnable/OnDisable messages that go with it.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool activeSelfField = true;
    // A prefab kept as an asset (LethalLib's network prefabs): its behaviours never run and it is not part of the scene.
    internal bool isAsset;
    public int layer;
    /// <summary>
    /// The tag is a plain field that accepts any string. Unity's tag setter throws for a tag that
    /// is not defined in the project.
    /// </summary>
    public string tag = "Untagged";

    public GameObject(string name) : this(name, typeof(Transform), false) { }
    public GameObject(string name, params Type[] types) : this(name, FindTransformType(types), false)
    {
        foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    internal GameObject(string name, Type transformType, bool _)
    {
        this.name = name;
        var tr = (Transform)Activator.CreateInstance(transformType, true);
        tr.m_GameObject = this;
        components.Add(tr);
        world.objects.Add(this);
    }

    static Type FindTransformType(Type[] types)
    {
        foreach (var t in types) if (typeof(Transform).IsAssignableFrom(t)) return t;
        return typeof(Transform);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => activeSelfField;
    public bool activeInHierarchy
    {
        get
        {
            for (var t = transform; t != null; t = t.m_Parent) if (!t.gameObject.activeSelfField) return false;
            return true;
        }
    }
    internal bool InScene
    {
        get
        {
            for (var t = transform; t != null; t = t.m_Parent) if (t.gameObject.isAsset) return false;
            return !destroyed;
        }
    }

    public void SetActive(bool value)
    {
        if (activeSelfField == value) return;
        bool was = activeInHierarchy;
        activeSelfField = value;
        bool now = activeInHierarchy;
        if (!was && now) Activate();
        else if (was && !now) Deactivate();
    }

    /// <summary>Awake and OnEnable for what has just become active in the hierarchy.</summary>
    internal void Activate()
    {
        if (!activeInHierarchy || !InScene) return;
        foreach (var c in components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) mb.Wake();
        foreach (var ch in transform.children.ToArray()) ch.gameObject.Activate();
    }

    void Deactivate()
    {
        foreach (var c in components.ToArray())
            if (c is MonoBehaviour mb && mb.awoken)
            {
                mb.StopAllCoroutines();
                if (mb.enabled) Engine.Send(mb, "OnDisable");
            }
        foreach (var ch in transform.children.ToArray()) if (ch.gameObject.activeSelfField) ch.gameObject.Deactivate();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.m_GameObject = this;
        components.Add(c);
        if (c is MonoBehaviour mb) world.behaviours.Add(mb);
        c.OnComponentAdded();
        if (c is MonoBehaviour m && activeInHierarchy && InScene) m.Wake();
        return c;
    }

    /// <summary>Turns the Transform into another kind (a Canvas makes it a RectTransform), keeping its place and values.</summary>
    internal T UseTransform<T>() where T : Transform
    {
        var old = transform;
        if (old is T same) return same;
        var nt = (T)Activator.CreateInstance(typeof(T), true);
        nt.m_GameObject = this;
        nt.m_LocalPosition = old.m_LocalPosition;
        nt.m_LocalRotation = old.m_LocalRotation;
        nt.m_LocalScale = old.m_LocalScale;
        nt.m_Parent = old.m_Parent;
        if (old.m_Parent != null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = nt;
        foreach (var ch in old.children) { ch.m_Parent = nt; nt.children.Add(ch); }
        components[0] = nt;
        old.destroyed = true;
        return nt;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component GetComponent(Type type)
    {
        foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
        return null;
    }
    public T[] GetComponents<T>()
    {
        var r = new List<T>();
        foreach (var c in components) if (!c.destroyed && c is T t) r.Add(t);
        return r.ToArray();
    }
    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        var all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default;
    }
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var r = new List<T>();
        Collect(this, includeInactive, r);
        return r.ToArray();
    }
    static void Collect<T>(GameObject go, bool inactive, List<T> r)
    {
        if (!inactive && !go.activeInHierarchy) return;
        foreach (var c in go.components) if (!c.destroyed && c is T t) r.Add(t);
        foreach (var ch in go.transform.children) Collect(ch.gameObject, inactive, r);
    }
    /// <summary>
    /// This walks from this object up through every parent and never skips inactive objects.
    /// Unity's GetComponentInParent, by default, only returns components on active GameObjects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.m_Parent)
        {
            var c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
        }
        return default;
    }
}
