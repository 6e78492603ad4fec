// Stand-in for the game's generated input actions class (the game is not rebuilt here): the player's action
// asset with its "Movement" map, which the player's look, move, item use and wheel read.
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerActions
{
    public InputActionAsset asset { get; }
    public InputActionMap Movement { get; }

    public PlayerActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "PlayerActions";
        Movement = asset.AddActionMap("Movement");
        Movement.Enable();
    }
}
