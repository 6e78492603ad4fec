// Stand-in for the Input System package's Mouse, Keyboard and Key (UnityEngine.InputSystem; the engine and its
// input backend are not rebuilt here). Each peer (World) has its own devices; the host sets buttons, keys,
// pointer position and wheel between frames, and after each frame the "this frame" flags and the wheel clear.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem;

public enum Key
{
    None = 0,
    Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
    LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
    LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, NumpadEnter,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
}

public class Mouse
{
    public static Mouse current
    {
        get
        {
            var m = World.Current.Get<Mouse>();
            if (m == null) World.Current.Set(m = new Mouse());
            return m;
        }
    }

    Mouse() => InputFrames.Hook();

    public ButtonControl leftButton { get; } = new ButtonControl();
    public ButtonControl rightButton { get; } = new ButtonControl();
    public ButtonControl middleButton { get; } = new ButtonControl();
    /// <summary>Screen pixels, origin bottom left.</summary>
    public Vector2Control position { get; } = new Vector2Control();
    /// <summary>The wheel this frame: y is 120 a notch, as on Windows.</summary>
    public Vector2Control scroll { get; } = new Vector2Control();

    /// <summary>Host: button 0 left, 1 right, 2 middle.</summary>
    public void SetButton(int button, bool down) => (button == 0 ? leftButton : button == 1 ? rightButton : middleButton).Set(down);
    public void SetPosition(Vector2 screenPixels) => position.value = screenPixels;
    /// <summary>Host: wheel notches (positive away from the user) for the coming frame.</summary>
    public void AddScroll(float notches) => scroll.value += new Vector2(0f, 120f * notches);

    internal void EndFrame()
    {
        leftButton.EndFrame();
        rightButton.EndFrame();
        middleButton.EndFrame();
        scroll.value = Vector2.zero;
    }
}

public class Keyboard
{
    public static Keyboard current
    {
        get
        {
            var k = World.Current.Get<Keyboard>();
            if (k == null) World.Current.Set(k = new Keyboard());
            return k;
        }
    }

    Keyboard() => InputFrames.Hook();

    readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

    public KeyControl this[Key key]
    {
        get
        {
            if (!keys.TryGetValue(key, out var k)) keys[key] = k = new KeyControl(key);
            return k;
        }
    }

    public KeyControl escapeKey => this[Key.Escape];
    public KeyControl enterKey => this[Key.Enter];
    public KeyControl numpadEnterKey => this[Key.NumpadEnter];
    public KeyControl leftCtrlKey => this[Key.LeftCtrl];
    public KeyControl rightCtrlKey => this[Key.RightCtrl];
    public KeyControl deleteKey => this[Key.Delete];
    public KeyControl backspaceKey => this[Key.Backspace];
    public KeyControl endKey => this[Key.End];
    public KeyControl qKey => this[Key.Q];
    public KeyControl eKey => this[Key.E];
    public KeyControl zKey => this[Key.Z];

    /// <summary>Host: a key goes down or up before the coming frame.</summary>
    public void SetKey(Key key, bool down) => this[key].Set(down);

    internal void EndFrame()
    {
        foreach (var k in keys.Values) k.EndFrame();
    }
}

static class InputFrames
{
    static bool hooked;

    internal static void Hook()
    {
        if (hooked) return;
        hooked = true;
        Engine.AfterFrame += () =>
        {
            foreach (var w in World.All)
            {
                w.Get<Mouse>()?.EndFrame();
                w.Get<Keyboard>()?.EndFrame();
            }
        };
    }
}
