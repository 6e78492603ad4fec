// Stand-in for the game's settings object (the game is not rebuilt here): one per peer, holding the
// PlayerInput whose actions are the player's current key bindings.
using UnityEngine;
using UnityEngine.InputSystem;

public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance { get => World.Current.Get<IngamePlayerSettings>(); set => World.Current.Set(value); }

    public PlayerInput playerInput;

    void Awake() => Instance = this;
}
