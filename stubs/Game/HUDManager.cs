// Stand-in for the game's HUD (the game is not rebuilt here): one per peer; the plug-in borrows its chat font.
using TMPro;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get => World.Current.Get<HUDManager>(); set => World.Current.Set(value); }

    public TextMeshProUGUI chatText;

    void Awake() => Instance = this;
}
