// Stand-in for the game's round (the game is not rebuilt here): one per peer, with the ship room (box
// colliders for walls, floor and ceiling on the room layer, a trigger covering its inside), the item list,
// the players, the round start that loads the saved ship items on the server, and the ship reset of a crew
// that is fired.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get => World.Current.Get<StartOfRound>(); set => World.Current.Set(value); }

    // The room layer of the ship's walls, floor and ceiling.
    public const int RoomLayer = 8;

    public AllItemsList allItemsList;
    public BoxCollider shipBounds;
    public Transform elevatorTransform;
    public int collidersAndRoomMaskAndDefault = (1 << 0) | (1 << RoomLayer);
    public PlayerControllerB localPlayerController;
    public List<PlayerControllerB> allPlayerScripts = new List<PlayerControllerB>();

    // The game's item list asset: the game's own items, to which the plug-ins' registered items are added.
    static AllItemsList itemsAsset;
    static World itemsFor;

    void Awake()
    {
        Instance = this;
        // A new game (a new host world) loads the asset afresh.
        if (itemsFor != World.Main) { itemsFor = World.Main; itemsAsset = GameItems(); }
        foreach (var item in LethalLib.Modules.Items.Registered)
            if (!itemsAsset.itemsList.Contains(item)) itemsAsset.itemsList.Add(item);
        allItemsList = itemsAsset;
        BuildShip();
    }

    // The game's own items that the plug-in looks at: a flashlight with its light, body material and sounds.
    static AllItemsList GameItems()
    {
        var list = ScriptableObject.CreateInstance<AllItemsList>();
        var prefab = new GameObject("FlashlightItem") { isAsset = true, layer = 6 };
        prefab.AddComponent<NetworkObject>();
        NetworkManager.AddNetworkPrefab(prefab);
        prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "FlashlightBody" };
        var bulb = new GameObject("Bulb");
        bulb.transform.SetParent(prefab.transform, false);
        var light = bulb.AddComponent<Light>();
        light.type = LightType.Spot;
        light.range = 30f;
        light.spotAngle = 70f;
        light.intensity = 250f;
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = item.itemName = "Flashlight";
        item.spawnPrefab = prefab;
        item.creditsWorth = 15;
        item.grabSFX = Silence("FlashlightGrab");
        item.dropSFX = Silence("FlashlightDrop");
        item.pocketSFX = Silence("FlashlightPocket");
        var flashlight = prefab.AddComponent<GrabbableObject>();
        flashlight.itemProperties = item;
        list.itemsList.Add(item);
        return list;
    }

    // The game's sounds are art that is not here: blank placeholders of a tenth of a second.
    static AudioClip Silence(string name) => AudioClip.Create(name, 4410, 1, 44100, false);

    // A box room about 10 x 4 x 6 m around the origin, on ground that reaches far outside.
    void BuildShip()
    {
        var ship = new GameObject("HangarShip");
        elevatorTransform = ship.transform;
        Box("Floor", ship.transform, new Vector3(0f, -0.05f, 0f), new Vector3(10.2f, 0.1f, 6.2f));
        Box("Ceiling", ship.transform, new Vector3(0f, 4.05f, 0f), new Vector3(10.2f, 0.1f, 6.2f));
        Box("WallFront", ship.transform, new Vector3(0f, 2f, 3.05f), new Vector3(10.2f, 4f, 0.1f));
        Box("WallBack", ship.transform, new Vector3(0f, 2f, -3.05f), new Vector3(10.2f, 4f, 0.1f));
        Box("WallLeft", ship.transform, new Vector3(-5.05f, 2f, 0f), new Vector3(0.1f, 4f, 6.2f));
        Box("WallRight", ship.transform, new Vector3(5.05f, 2f, 0f), new Vector3(0.1f, 4f, 6.2f));
        // The inside reaches a little into the walls, so a point on a wall's face is in the ship.
        shipBounds = Box("ShipInside", ship.transform, new Vector3(0f, 2f, 0f), new Vector3(10.1f, 4.1f, 6.1f));
        shipBounds.isTrigger = true;
        Box("Ground", null, new Vector3(0f, -0.55f, 0f), new Vector3(400f, 1f, 400f)).gameObject.layer = 0;
    }

    static BoxCollider Box(string name, Transform parent, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name) { layer = RoomLayer };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    /// <summary>The round begins: the server brings back the ship's saved items. Runs once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        // The host calls this when the round starts; the frame loop must not call it again.
        started = true;
        var nm = NetworkManager.Singleton;
        if (nm != null && nm.IsServer) LoadShipGrabbableItems();
    }

    void LoadShipGrabbableItems()
    {
        var gnm = GameNetworkManager.Instance;
        if (gnm == null || !File.Exists(gnm.SavePath)) return;
        int n = 0;
        foreach (var line in File.ReadAllLines(gnm.SavePath))
        {
            var f = line.Split('\t');
            if (f.Length < 5) continue;
            var item = allItemsList.itemsList.Find(i => i != null && (GameNetworkManager.ItemKey(i) == f[0] || i.itemName == f[0]));
            if (item == null || item.spawnPrefab == null) continue;
            var at = new Vector3(Num(f[1]), Num(f[2]), Num(f[3]));
            var go = Instantiate(item.spawnPrefab, elevatorTransform.TransformPoint(at), elevatorTransform.rotation, elevatorTransform);
            var grabbable = go.GetComponent<GrabbableObject>();
            grabbable.isInShipRoom = grabbable.isInElevator = true;
            go.GetComponent<NetworkObject>().Spawn();
            if (item.saveItemVariable) grabbable.LoadItemSaveData(int.Parse(f[4], CultureInfo.InvariantCulture));
            n++;
        }
        Debug.Log("Loaded " + n + " ship items from " + gnm.currentSaveFileName);
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The crew is fired: every item in the ship is gone, and so is the save's list of them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShip()
    {
        foreach (var item in FindObjectsOfType<GrabbableObject>())
            if (IsInShip(item)) Destroy(item.gameObject);
        var nm = NetworkManager.Singleton;
        var gnm = GameNetworkManager.Instance;
        if (nm != null && nm.IsServer && gnm != null && File.Exists(gnm.SavePath)) File.Delete(gnm.SavePath);
    }

    internal bool IsInShip(GrabbableObject item) =>
        item.transform.parent == elevatorTransform || shipBounds.bounds.Contains(item.transform.position);

    /// <summary>This peer's copy of a player.</summary>
    public PlayerControllerB GetPlayer(ulong clientId) => allPlayerScripts.Find(p => p != null && p.playerClientId == clientId);
}
