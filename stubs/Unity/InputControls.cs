// Stand-in for the Input System package's controls (UnityEngine.InputSystem.Controls; the engine and its input
// backend are not rebuilt here): state that the host sets through Mouse and Keyboard, and that the
// "this frame" flags of which are cleared after every frame.
namespace UnityEngine.InputSystem.Controls;

public class ButtonControl
{
    public bool isPressed { get; private set; }
    /// <summary>Went down since the previous frame ended.</summary>
    public bool wasPressedThisFrame { get; private set; }
    /// <summary>Went up since the previous frame ended.</summary>
    public bool wasReleasedThisFrame { get; private set; }

    internal void Set(bool down)
    {
        if (down == isPressed) return;
        isPressed = down;
        if (down) wasPressedThisFrame = true;
        else wasReleasedThisFrame = true;
    }

    internal void EndFrame() => wasPressedThisFrame = wasReleasedThisFrame = false;
}

public class KeyControl : ButtonControl
{
    public Key keyCode { get; }
    internal KeyControl(Key key) { keyCode = key; }
}

public class Vector2Control
{
    internal Vector2 value;
    public Vector2 ReadValue() => value;
}
