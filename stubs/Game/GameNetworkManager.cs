// Stand-in for the game's session manager (the game is not rebuilt here): one per peer, it knows the
// local player and the save file, and the server writes the ship's items to that save.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get => World.Current.Get<GameNetworkManager>(); set => World.Current.Set(value); }

    public PlayerControllerB localPlayerController;
    public string currentSaveFileName = "LCSaveFile1";
    // The folder the save files are kept in (the host sets it).
    public string saveFolder = ".";

    public string SavePath => Path.Combine(saveFolder, currentSaveFileName);

    void Awake() => Instance = this;

    /// <summary>
    /// Writes the ship's items, one a line: the item's name in the item list, its position in the ship,
    /// and its saved variable when its item asks for one. Only the server saves.
    /// </summary>
    public void SaveGame()
    {
        var sor = StartOfRound.Instance;
        var nm = NetworkManager.Singleton;
        if (sor == null || nm == null || !nm.IsServer) return;
        var lines = new List<string>();
        foreach (var item in FindObjectsOfType<GrabbableObject>())
        {
            var props = item.itemProperties;
            if (props == null || !sor.allItemsList.itemsList.Contains(props) || !sor.IsInShip(item)) continue;
            Vector3 p = sor.elevatorTransform.InverseTransformPoint(item.transform.position);
            int data = props.saveItemVariable ? item.GetItemDataToSave() : 0;
            lines.Add(string.Join("\t", ItemKey(props), F(p.x), F(p.y), F(p.z), data.ToString(CultureInfo.InvariantCulture)));
        }
        Directory.CreateDirectory(saveFolder);
        File.WriteAllLines(SavePath, lines);
        Debug.Log("Saved " + lines.Count + " ship items to " + currentSaveFileName);
    }

    // Items are kept by their asset name, which does not change with the language of itemName.
    internal static string ItemKey(Item item) => string.IsNullOrEmpty(item.name) ? item.itemName : item.name;

    static string F(float v) => v.ToString("R", CultureInfo.InvariantCulture);
}
