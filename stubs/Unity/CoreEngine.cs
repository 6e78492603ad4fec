// Stand-in for Unity's player loop (the engine is not rebuilt here): frames, Time, the destroy queue,
// messages by name, and the small static services (Cursor, Screen, Application, ScriptableObject, Debug).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    /// <summary>Called before and after every frame (input stand-ins clear their "this frame" state after it).</summary>
    public static event Action BeforeFrame, AfterFrame;

    static readonly List<Object> destroyQueue = new();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();

    /// <summary>Runs one frame of every world.</summary>
    public static void Frame(float dt = 1f / 60f)
    {
        Time.Advance(dt);
        BeforeFrame?.Invoke();
        foreach (var w in World.All.ToArray())
            using (w.Enter()) UpdatePhase(w);
        foreach (var w in World.All.ToArray())
            using (w.Enter()) EndOfFramePhase(w);
        // What OnDestroy queues in turn goes at the end of this frame too.
        for (int i = 0; i < destroyQueue.Count; i++)
            using (destroyQueue[i].world.Enter()) DestroyNow(destroyQueue[i]);
        destroyQueue.Clear();
        AfterFrame?.Invoke();
    }

    /// <summary>Runs frames for the given game time.</summary>
    public static void Run(float seconds, float dt = 1f / 60f)
    {
        int n = Math.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
        for (int i = 0; i < n; i++) Frame(dt);
    }

    static bool Runs(MonoBehaviour b) => !b.destroyed && b.isActiveAndEnabled && b.gameObject.InScene;

    static void UpdatePhase(World w)
    {
        var list = w.behaviours.ToArray();
        foreach (var b in list)
        {
            if (!Runs(b)) continue;
            if (!b.awoken) b.Wake();
            if (!b.started) { b.started = true; Send(b, "Start"); }
            if (Runs(b)) Send(b, "Update");
        }
        foreach (var c in w.coroutines.ToArray())
        {
            if (!Alive(c) || c.endOfFrame || c.steppedFrame == Time.frameCount) continue;
            if (c.waitFor != null && !c.waitFor.done) continue;
            c.waitFor = null;
            c.Step();
        }
        foreach (var b in list) if (b.started && Runs(b)) Send(b, "LateUpdate");
    }

    static void EndOfFramePhase(World w)
    {
        foreach (var c in w.coroutines.ToArray())
        {
            if (!Alive(c) || !c.endOfFrame) continue;
            c.endOfFrame = false;
            c.Step();
        }
        w.coroutines.RemoveAll(c => c.done);
    }

    static bool Alive(Coroutine c)
    {
        if (c.done) return false;
        if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
        return true;
    }

    internal static void QueueDestroy(Object o) => destroyQueue.Add(o);

    internal static void DestroyNow(Object o)
    {
        if (o.destroyed) return;
        switch (o)
        {
            case GameObject go:
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.m_Parent?.children.Remove(go.transform);
                go.transform.m_Parent = null;
                go.destroyed = true;
                go.world.objects.Remove(go);
                break;
            case Transform t:
                DestroyNow(t.gameObject);
                break;
            case Component c:
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
                break;
            default:
                o.destroyed = true;
                break;
        }
    }

    static void DestroyComponent(Component c)
    {
        if (c.destroyed) return;
        if (c is MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            if (mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            mb.world.behaviours.Remove(mb);
        }
        c.destroyed = true;
    }

    /// <summary>Calls a message such as Update on a behaviour, by name and of any visibility, as Unity does.</summary>
    internal static void Send(MonoBehaviour b, string message)
    {
        var t = b.GetType();
        if (!messages.TryGetValue((t, message), out var mi))
        {
            for (var k = t; k != null && k != typeof(MonoBehaviour) && mi == null; k = k.BaseType)
                mi = k.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[(t, message)] = mi;
        }
        if (mi == null) return;
        try { mi.Invoke(b, null); }
        catch (TargetInvocationException e) { Report(e.InnerException); }
    }

    internal static void Report(Exception e) => Console.WriteLine("[Error  :   Unity] " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

    /// <summary>Forgets every world, object and pending destroy, and starts the clock again, so a test begins a new game.</summary>
    public static void Reset()
    {
        destroyQueue.Clear();
        World.ResetAll();
        Time.Reset();
    }
}

public static class Time
{
    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    /// <summary>
    /// Always equal to time in this stub, which has no timeScale; in Unity, unscaledTime ignores
    /// Time.timeScale and so can differ from time.
    /// </summary>
    public static float unscaledTime => time;
    public static int frameCount { get; private set; }

    internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
    internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
}

public enum CursorLockMode { None, Locked }

public static class Cursor
{
    public static CursorLockMode lockState { get => World.Current.cursorLock; set => World.Current.cursorLock = value; }
    public static bool visible { get => World.Current.cursorVisible; set => World.Current.cursorVisible = value; }
}

public static class Screen
{
    /// <summary>
    /// Fixed at 1920 by 1080 in this stub; Unity gives the size of the actual window or screen.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
}

public static class Application
{
    /// <summary>
    /// A settable path under the working directory in this stub; in Unity it is read-only and
    /// chosen per platform.
    /// </summary>
    public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "data");
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// Only constructs the object in this stub; Unity also calls the new ScriptableObject's Awake
    /// and OnEnable.
    /// </summary>
    public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
}

public static class Debug
{
    public static void Log(object m) => Console.WriteLine("[Info   :   Unity] " + m);
    public static void LogError(object m) => Console.WriteLine("[Error  :   Unity] " + m);
}
