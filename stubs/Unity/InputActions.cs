// Stand-in for the Input System package's action assets and PlayerInput (UnityEngine.InputSystem; the engine and
// its input backend are not rebuilt here): named action maps that can be enabled and disabled; the game's
// stand-in reads a map's `enabled` to decide whether the player's look and move take input.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public class InputActionAsset : ScriptableObject
{
    readonly List<InputActionMap> maps = new List<InputActionMap>();

    public IReadOnlyList<InputActionMap> actionMaps => maps;

    public InputActionMap AddActionMap(string name)
    {
        var m = new InputActionMap(name);
        maps.Add(m);
        return m;
    }

    public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
    {
        foreach (var m in maps) if (string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return m;
        if (throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "'", nameof(nameOrId));
        return null;
    }
}

public sealed class InputActionMap
{
    public InputActionMap(string name) { this.name = name; }

    public string name { get; }
    // A new map is off until enabled, as in the Input System.
    public bool enabled { get; private set; }
    public void Enable() => enabled = true;
    public void Disable() => enabled = false;
}

public class PlayerInput : MonoBehaviour
{
    [SerializeField] InputActionAsset m_Actions;
    public InputActionAsset actions { get => m_Actions; set => m_Actions = value; }
}
