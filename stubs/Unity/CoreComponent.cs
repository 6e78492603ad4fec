// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the engine is not rebuilt here):
// messages called by name as Unity calls them, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject m_GameObject;
    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject.transform;
    internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
    internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetName(v); }

    /// <summary>Called when the component is added to an object (or copied by Instantiate), before Awake.</summary>
    protected internal virtual void OnComponentAdded() { }

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    [SerializeField] bool m_Enabled = true;
    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                Engine.Send(mb, value ? "OnEnable" : "OnDisable");
        }
    }
    public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
}

public class YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal readonly Stack<IEnumerator> stack = new();
    internal MonoBehaviour owner;
    internal bool done, endOfFrame;
    internal Coroutine waitFor;
    internal int steppedFrame = -1;

    /// <summary>Runs the routine up to its next yield.</summary>
    internal void Step()
    {
        steppedFrame = Time.frameCount;
        while (!done)
        {
            var top = stack.Peek();
            bool moved;
            try { moved = top.MoveNext(); }
            catch (Exception e) { Engine.Report(e); done = true; return; }
            if (!moved)
            {
                stack.Pop();
                if (stack.Count == 0) done = true;
                continue;
            }
            switch (top.Current)
            {
                case IEnumerator inner: stack.Push(inner); continue;
                case Coroutine other: waitFor = other; return;
                case WaitForEndOfFrame: endOfFrame = true; return;
                default: return;
            }
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    internal void Wake()
    {
        if (awoken) return;
        awoken = true;
        Engine.Send(this, "Awake");
        if (enabled && !destroyed) Engine.Send(this, "OnEnable");
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        // An inactive object throws here; Unity instead logs this error and starts no coroutine.
        if (!gameObject.activeInHierarchy)
            throw new InvalidOperationException("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
        var c = new Coroutine { owner = this };
        c.stack.Push(routine);
        world.coroutines.Add(c);
        c.Step();
        return c;
    }

    public void StopAllCoroutines()
    {
        foreach (var c in world.coroutines) if (c.owner == this) c.done = true;
    }
}
