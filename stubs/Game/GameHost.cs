// Stand-in for the game's start-up and its scene (the game is not rebuilt here; no scene is loaded, so the
// round's objects are made in code), and for the seat of the person playing: the host starts a round in the
// ship, lets clients join as further peers, and hands each command of the example to the peer it plays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class GameHost
{
    // The game folder (saves), and the peer whose player the host's input goes to.
    static string folder;
    static World seat;

    /// <summary>Starts the host's game in <paramref name="gameFolder"/>: the server's round in the ship with its local player.</summary>
    public static void StartHost(string gameFolder)
    {
        folder = gameFolder;
        seat = World.Main;
        StartPeer(World.Main, true);
    }

    /// <summary>A new player joins as a client: a peer of its own with its own round, and a copy of it on every other peer.</summary>
    public static ulong Join()
    {
        var w = new World("client " + World.All.Count);
        var id = StartPeer(w, false);
        var host = World.Main.Get<StartOfRound>();
        foreach (var other in World.All.ToArray())
        {
            if (other == w) continue;
            using (other.Enter()) StartOfRound.Instance.allPlayerScripts.Add(PlayerControllerB.Create(id, SpawnPoint(id), null));
        }
        // The newcomer sees the others as they are now: where they stand, where they look, what they carry.
        foreach (var p in host.allPlayerScripts)
        {
            if (p.playerClientId == id) continue;
            using (w.Enter()) p.CopyTo(StartOfRound.Instance.GetPlayer(p.playerClientId));
        }
        return id;
    }

    static ulong StartPeer(World w, bool host)
    {
        using (w.Enter())
        {
            var nm = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            if (!(host ? nm.StartHost() : nm.StartClient())) throw new InvalidOperationException("no host to join");
            var systems = new GameObject("Systems");
            var gnm = systems.AddComponent<GameNetworkManager>();
            gnm.saveFolder = folder;
            var hud = systems.AddComponent<HUDManager>();
            hud.chatText = new GameObject("ChatText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            hud.chatText.transform.SetParent(systems.transform, false);
            hud.chatText.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            hud.chatText.font.name = "GameChatFont";
            var actions = new PlayerActions();
            var settings = systems.AddComponent<IngamePlayerSettings>();
            settings.playerInput = systems.AddComponent<PlayerInput>();
            settings.playerInput.actions = actions.asset;
            var menu = systems.AddComponent<QuickMenuManager>();

            var sor = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            var terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.transform.SetParent(sor.elevatorTransform, false);
            terminal.transform.localPosition = new Vector3(4.5f, 0f, 2.5f);
            var hostTerminal = host ? null : World.Main.Get<StartOfRound>().elevatorTransform.GetComponentInChildren<Terminal>();
            terminal.groupCredits = host ? 600 : hostTerminal.groupCredits;
            foreach (ulong id in nm.ConnectedClientsIds)
            {
                var p = PlayerControllerB.Create(id, SpawnPoint(id), id == nm.LocalClientId ? actions : null);
                p.quickMenuManager = menu;
                sor.allPlayerScripts.Add(p);
            }
            gnm.localPlayerController = sor.localPlayerController = sor.GetPlayer(nm.LocalClientId);
            // A free camera (as a free-camera mod or the spectator view has) that the host turns on and off.
            new GameObject("FreecamCamera").AddComponent<Camera>().gameObject.SetActive(false);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            sor.Start();
            Debug.Log("Round started on " + w.Name + " as player " + nm.LocalClientId);
            return nm.LocalClientId;
        }
    }

    static Vector3 SpawnPoint(ulong id) => new Vector3(-2f + id, 0f, 0.5f);

    /// <summary>The host's input goes to player <paramref name="clientId"/>'s peer from now on.</summary>
    public static bool As(ulong clientId)
    {
        var w = World.All.Find(x => x.Get<NetworkManager>() != null && x.Get<NetworkManager>().LocalClientId == clientId);
        if (w != null) seat = w;
        return w != null;
    }

    /// <summary>Runs <paramref name="act"/> on the played peer, with its local player.</summary>
    public static T Play<T>(Func<PlayerControllerB, T> act)
    {
        using (seat.Enter()) return act(GameNetworkManager.Instance.localPlayerController);
    }

    public static void Play(Action<PlayerControllerB> act) => Play(p => { act(p); return 0; });

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    // ---- the played peer's mouse and keyboard (each input step runs one frame) ----

    public static void Mouse(Action<UnityEngine.InputSystem.Mouse> set)
    {
        using (seat.Enter()) set(UnityEngine.InputSystem.Mouse.current);
        Engine.Frame();
    }

    public static void Click(int button)
    {
        Mouse(m => m.SetButton(button, true));
        Mouse(m => m.SetButton(button, false));
    }

    /// <summary>Keys by their Input System names, down together for one frame, then up for one.</summary>
    public static void Keys(IEnumerable<string> names)
    {
        var keys = new List<Key>();
        foreach (var n in names) keys.Add(Enum.Parse<Key>(n, true));
        foreach (bool down in new[] { true, false })
        {
            using (seat.Enter()) foreach (var k in keys) Keyboard.current.SetKey(k, down);
            Engine.Frame();
        }
    }

    // ---- the game's own actions ----

    public static string Terminal(string text)
    {
        using (seat.Enter()) return UnityEngine.Object.FindObjectOfType<Terminal>().Submit(text);
    }

    /// <summary>Picks up the nearest item lying about, or the nearest whose item or object name starts with <paramref name="name"/>.</summary>
    public static string Grab(string name) => Play(p =>
    {
        GrabbableObject best = null;
        foreach (var item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
        {
            if (item.isHeld || !string.IsNullOrEmpty(name) && !Named(item, name)) continue;
            if (best == null || Distance(p, item) < Distance(p, best)) best = item;
        }
        if (best == null) return "nothing to grab";
        return p.Grab(best) ? "grabbed " + Describe(best) : "can't grab " + Describe(best);
    });

    static bool Named(GrabbableObject item, string name) =>
        item.name.StartsWith(name, StringComparison.OrdinalIgnoreCase)
        || item.itemProperties != null && item.itemProperties.itemName.StartsWith(name, StringComparison.OrdinalIgnoreCase);

    static float Distance(PlayerControllerB p, GrabbableObject item) => Vector3.Distance(p.transform.position, item.transform.position);

    public static void Menu(bool open) => Play(p => p.quickMenuManager.SetOpen(open));

    public static void Freecam(bool on)
    {
        using (seat.Enter())
            foreach (var go in seat.objects.ToArray())
                if (go.name == "FreecamCamera" && go.InScene) go.SetActive(on);
    }

    /// <summary>The server saves the game.</summary>
    public static void Save()
    {
        using (World.Main.Enter()) GameNetworkManager.Instance.SaveGame();
    }

    /// <summary>The crew is fired: the ship is reset on every peer, its items gone by the end of that frame.</summary>
    public static void Fired()
    {
        foreach (var w in World.All.ToArray())
            using (w.Enter()) StartOfRound.Instance.ResetShip();
        // Destroy waits for the frame's end; a save right after must not find the ship's items still there.
        Engine.Frame();
    }

    public static List<string> Screen()
    {
        using (seat.Enter()) return ScreenReport.Lines();
    }

    /// <summary>Saves as PNG the texture the newest object named <paramref name="name"/> shows (its material's or its RawImage's).</summary>
    public static string SaveTexture(string name, string file)
    {
        using (seat.Enter())
        {
            for (int i = seat.objects.Count - 1; i >= 0; i--)
            {
                var go = seat.objects[i];
                if (go.name != name || !go.InScene) continue;
                var mr = go.GetComponent<MeshRenderer>();
                var raw = go.GetComponent<RawImage>();
                var tex = (mr != null && mr.sharedMaterial != null ? mr.sharedMaterial.mainTexture : raw != null ? raw.texture : null) as Texture2D;
                if (tex == null) continue;
                File.WriteAllBytes(file, tex.EncodeToPNG());
                return "saved " + tex.width + "x" + tex.height + " texture of " + name + " to " + file;
            }
            return "no object named " + name + " shows a texture";
        }
    }

    /// <summary>What each peer holds: its players (place, look, slots, camera field of view) and its items.</summary>
    public static List<string> Status()
    {
        var lines = new List<string>();
        foreach (var w in World.All)
            using (w.Enter())
            {
                var nm = NetworkManager.Singleton;
                var sor = StartOfRound.Instance;
                if (nm == null || sor == null) continue;
                var terminal = sor.elevatorTransform.GetComponentInChildren<Terminal>();
                lines.Add("peer " + w.Name + (nm.IsServer ? " (server)" : " (client)") + (w == seat ? " [played]" : "")
                    + " credits " + terminal.groupCredits);
                foreach (var p in sor.allPlayerScripts)
                {
                    var cam = p.gameplayCamera.transform;
                    float pitch = cam.localEulerAngles.x > 180f ? cam.localEulerAngles.x - 360f : cam.localEulerAngles.x;
                    var slots = Array.ConvertAll(p.ItemSlots, s => s == null ? "-" : "#" + s.NetworkObjectId);
                    lines.Add("  player " + p.playerClientId + (p == sor.localPlayerController ? " (local)" : "") + " at " + p.transform.position
                        + " look " + F(p.transform.eulerAngles.y) + " " + F(pitch) + " slot " + p.currentItemSlot + " [" + string.Join(" ", slots) + "]"
                        + " holding " + (p.currentlyHeldObjectServer != null ? Describe(p.currentlyHeldObjectServer) : "nothing")
                        + " fov " + F(p.gameplayCamera.fieldOfView));
                }
                foreach (var item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
                {
                    var parent = item.transform.parent;
                    lines.Add("  item " + Describe(item) + " at " + item.transform.position
                        + (item.playerHeldBy != null ? " held by player " + item.playerHeldBy.playerClientId + (item.isPocketed ? " (pocketed)" : "") : "")
                        + " parent " + (parent != null ? parent.name : "-") + (sor.IsInShip(item) ? " in ship" : "")
                        + (!item.isHeld && !item.reachedFloorTarget ? " falling" : "") + Shows(item));
                }
            }
        return lines;
    }

    // The textures an item's renderers show, each by its size and a checksum of its pixels: the same image on two
    // peers gives the same line, and one still changing (a photo developing) gives another line each time.
    static string Shows(GrabbableObject item)
    {
        var shown = new List<string>();
        foreach (var r in item.GetComponentsInChildren<MeshRenderer>())
        {
            if (r.sharedMaterial == null || r.sharedMaterial.mainTexture is not Texture2D tex) continue;
            uint h = 2166136261;
            foreach (var c in tex.GetPixels32()) h = (h ^ (uint)(c.r | c.g << 8 | c.b << 16 | c.a << 24)) * 16777619;
            shown.Add(tex.width + "x" + tex.height + " " + h.ToString("x8"));
        }
        return shown.Count > 0 ? " shows " + string.Join(", ", shown) : "";
    }

    static string Describe(GrabbableObject item) =>
        "#" + item.NetworkObjectId + " " + (item.itemProperties != null ? item.itemProperties.itemName : item.name);

    static string F(float v) => v.ToString("0.0", CultureInfo.InvariantCulture);
}
