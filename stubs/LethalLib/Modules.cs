// Stand-in for LethalLib's modules (the library can't be had here): network prefabs, item and shop registration.
// The game stand-in reads Items.Registered into StartOfRound's allItemsList and Items.Shop into the Terminal.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules;

public static class NetworkPrefabs
{
    /// <summary>A new prefab asset (it never runs and is not in the scene) with a NetworkObject, registered so the
    /// server can spawn its clones and every client gets a copy.</summary>
    public static GameObject CreateNetworkPrefab(string name)
    {
        var go = new GameObject(name) { isAsset = true };
        go.AddComponent<NetworkObject>();
        NetworkManager.AddNetworkPrefab(go);
        return go;
    }
}

public static class Items
{
    static readonly List<Item> registered = new();
    static readonly List<(Item item, TerminalNode info, int price)> shop = new();
    static World game;

    // Engine.Reset starts a new game (a new main world); what the old one registered goes with it.
    static void Forget()
    {
        if (game == World.Main) return;
        game = World.Main;
        registered.Clear();
        shop.Clear();
    }

    /// <summary>Every registered item, scrap and shop; the round adds them to its allItemsList so spawns and saves find them.</summary>
    public static List<Item> Registered { get { Forget(); return registered; } }

    /// <summary>What the terminal sells: the item, its info page and its price.</summary>
    public static List<(Item item, TerminalNode info, int price)> Shop { get { Forget(); return shop; } }

    public static void RegisterItem(Item item) => Registered.Add(item);

    // The terminal makes its own buy and confirm pages (the project gives none).
    public static void RegisterShopItem(Item shopItem, TerminalNode buyNode1, TerminalNode buyNode2, TerminalNode itemInfo, int price)
    {
        RegisterItem(shopItem);
        Shop.Add((shopItem, itemInfo, price));
    }
}

public static class Utilities
{
    /// <summary>Points the prefab's AudioSources at the game's mixer groups; the stand-in game has no mixer, so they stay as they are.</summary>
    public static void FixMixerGroups(GameObject prefab) { }
}
