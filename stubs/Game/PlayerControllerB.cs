// Stand-in for the game's player (the game is not rebuilt here): a body turned by the look's yaw with a
// gameplay camera at eye height turned by its pitch, a body rig and first-person arms whose bones carry the
// game's names, four item slots, and the actions the host drives (grab, drop, slots, look, move, item use on a
// left click, slot change on the wheel). Each peer has its own copy of every player; what a player does on its
// own peer is then done to its copies on the other peers, as the game keeps them in step.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff;

public class PlayerControllerB : MonoBehaviour
{
    public Camera gameplayCamera;
    public AudioSource itemAudio;
    public SkinnedMeshRenderer thisPlayerModel;
    public SkinnedMeshRenderer thisPlayerModelArms;
    // Where a held item sits: the first-person hand for the local player, the body's right hand for the others.
    public Transform localItemHolder;
    public Transform serverItemHolder;
    public QuickMenuManager quickMenuManager;
    public bool isPlayerDead;
    public bool isClimbingLadder;
    public bool inTerminalMenu;
    public bool isTypingChat;
    public GrabbableObject[] ItemSlots = new GrabbableObject[4];
    public int currentItemSlot;
    public GrabbableObject currentlyHeldObjectServer;
    public bool isHoldingObject;
    public ulong playerClientId;
    PlayerActions playerActions;
    readonly List<(Transform bone, Vector3 pos, Quaternion rot)> restPose = new();

    bool IsLocal => GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController == this;
    // Look, move, item use and the wheel take input only while the player's Movement map is on.
    bool InputOn => playerActions != null && playerActions.Movement.enabled;

    /// <summary>Makes player <paramref name="clientId"/> standing at <paramref name="at"/>; the local one reads <paramref name="actions"/>.</summary>
    internal static PlayerControllerB Create(ulong clientId, Vector3 at, PlayerActions actions)
    {
        var go = new GameObject("Player" + clientId);
        go.transform.position = at;
        var p = go.AddComponent<PlayerControllerB>();
        p.playerClientId = clientId;
        p.playerActions = actions;
        p.itemAudio = go.AddComponent<AudioSource>();

        var camGo = new GameObject("MainCamera") { tag = "MainCamera" };
        camGo.transform.SetParent(go.transform, false);
        camGo.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        p.gameplayCamera = camGo.AddComponent<Camera>();
        p.gameplayCamera.fieldOfView = 66f;
        p.gameplayCamera.backgroundColor = new Color(0.24f, 0.23f, 0.21f, 1f);
        // Only the local player's camera draws, as in the game.
        p.gameplayCamera.enabled = actions != null;

        var bones = new List<Transform>();
        var model = new GameObject("ScavengerModel") { layer = 23 };
        model.transform.SetParent(go.transform, false);
        p.thisPlayerModel = model.AddComponent<SkinnedMeshRenderer>();
        var spine = Bone(model.transform, "spine", new Vector3(0f, 0.95f, 0f), bones);
        var chest = Bone(Bone(Bone(spine, "spine.001", new Vector3(0f, 0.15f, 0f), bones), "spine.002", new Vector3(0f, 0.15f, 0f), bones),
            "spine.003", new Vector3(0f, 0.15f, 0f), bones);
        Bone(chest, "spine.004", new Vector3(0f, 0.2f, 0f), bones);
        p.serverItemHolder = Holder("ServerItemHolder", Arm(chest, 1f, new Vector3(0f, -0.28f, 0.02f), new Vector3(0f, -0.26f, 0.03f), bones));
        Arm(chest, -1f, new Vector3(0f, -0.28f, 0.02f), new Vector3(0f, -0.26f, 0.03f), bones);
        p.thisPlayerModel.bones = bones.ToArray();
        p.thisPlayerModel.rootBone = spine;

        // The first-person arms hang under the camera, reaching forward.
        var armBones = new List<Transform>();
        var arms = new GameObject("ScavengerModelArms") { layer = 30 };
        arms.transform.SetParent(camGo.transform, false);
        p.thisPlayerModelArms = arms.AddComponent<SkinnedMeshRenderer>();
        var armChest = Bone(arms.transform, "spine.003", new Vector3(0f, -0.35f, -0.12f), armBones);
        Bone(armChest, "spine.004", new Vector3(0f, 0.2f, 0f), armBones);
        p.localItemHolder = Holder("LocalItemHolder", Arm(armChest, 1f, new Vector3(0f, -0.12f, 0.26f), new Vector3(-0.04f, 0.08f, 0.24f), armBones));
        Arm(armChest, -1f, new Vector3(0f, -0.12f, 0.26f), new Vector3(0.04f, 0.08f, 0.24f), armBones);
        p.thisPlayerModelArms.bones = armBones.ToArray();
        p.thisPlayerModelArms.rootBone = armChest;
        arms.SetActive(actions != null);

        foreach (var b in bones) p.restPose.Add((b, b.localPosition, b.localRotation));
        foreach (var b in armBones) p.restPose.Add((b, b.localPosition, b.localRotation));
        return p;
    }

    static Transform Bone(Transform parent, string name, Vector3 at, List<Transform> bones)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = at;
        bones.Add(t);
        return t;
    }

    // Shoulder, upper arm, lower arm and hand of one side (1 right, -1 left); gives the hand.
    static Transform Arm(Transform chest, float side, Vector3 lower, Vector3 hand, List<Transform> bones)
    {
        string s = side > 0f ? "R" : "L";
        var shoulder = Bone(chest, "shoulder." + s, new Vector3(0.08f * side, 0.1f, 0f), bones);
        var upper = Bone(shoulder, "arm." + s + "_upper", new Vector3(0.12f * side, 0f, 0f), bones);
        return Bone(Bone(upper, "arm." + s + "_lower", lower, bones), "hand." + s, hand, bones);
    }

    static Transform Holder(string name, Transform hand)
    {
        var t = new GameObject(name).transform;
        t.SetParent(hand, false);
        t.localPosition = new Vector3(0f, -0.02f, 0.06f);
        return t;
    }

    void Update()
    {
        // As the animator does each frame, the bones start from their pose; held items' IK turns them from there.
        foreach (var (bone, pos, rot) in restPose)
        {
            bone.localPosition = pos;
            bone.localRotation = rot;
        }
        if (!IsLocal || !InputOn || isPlayerDead || inTerminalMenu || isTypingChat) return;
        if (Cursor.lockState != CursorLockMode.Locked || quickMenuManager != null && quickMenuManager.isMenuOpen) return;
        var mouse = Mouse.current;
        if (mouse.leftButton.wasPressedThisFrame) ActivateItem();
        float wheel = mouse.scroll.ReadValue().y;
        if (wheel != 0f) ScrollMouse_performed(wheel);
    }

    // The game's "ActivateItem" action: a left click uses the held item.
    void ActivateItem()
    {
        var item = currentlyHeldObjectServer;
        if (item != null && !item.isPocketed) item.ItemActivate(true, true);
    }

    // The wheel moves one slot in its direction.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void ScrollMouse_performed(float wheel)
    {
        int n = ItemSlots.Length;
        SwitchToSlot((currentItemSlot + (wheel > 0f ? 1 : -1) + n) % n);
    }

    /// <summary>Turns the body to <paramref name="yaw"/> and the camera to <paramref name="pitch"/> (degrees, down is positive).</summary>
    public void Look(float yaw, float pitch)
    {
        if (!InputOn) return;
        SetLook(yaw, pitch);
        Mirror(p => p.SetLook(yaw, pitch));
    }

    void SetLook(float yaw, float pitch)
    {
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        gameplayCamera.transform.localRotation = Quaternion.Euler(Mathf.Clamp(pitch, -85f, 85f), 0f, 0f);
    }

    /// <summary>Puts the player's feet at a position.</summary>
    public void Move(float x, float y, float z)
    {
        if (!InputOn) return;
        var at = new Vector3(x, y, z);
        transform.position = at;
        Mirror(p => p.transform.position = at);
    }

    /// <summary>Picks the item up: into the current slot if it is empty, else into the first free one, which becomes current.</summary>
    public bool Grab(GrabbableObject item)
    {
        if (!GrabLocal(item)) return false;
        if (item.itemProperties != null) itemAudio.PlayOneShot(item.itemProperties.grabSFX);
        ulong id = item.NetworkObjectId;
        Mirror(p => p.GrabLocal(FindItem(id)));
        return true;
    }

    bool GrabLocal(GrabbableObject item)
    {
        if (item == null || !item.grabbable || item.isHeld || isPlayerDead) return false;
        int slot = ItemSlots[currentItemSlot] == null ? currentItemSlot : Array.FindIndex(ItemSlots, s => s == null);
        if (slot < 0) return false;
        if (slot != currentItemSlot) SwitchToSlotLocal(slot);
        ItemSlots[slot] = item;
        // An item lying in the ship belongs to the ship until it is picked up.
        item.transform.SetParent(null, true);
        item.parentObject = IsLocal ? localItemHolder : serverItemHolder;
        item.playerHeldBy = this;
        item.isHeld = true;
        item.isPocketed = false;
        item.fallTime = 1f;
        item.reachedFloorTarget = false;
        item.hasHitGround = false;
        currentlyHeldObjectServer = item;
        isHoldingObject = true;
        item.GrabItem();
        item.EquipItem();
        return true;
    }

    /// <summary>
    /// Lets go of the held item: it falls from where it is (it is set down at <paramref name="placePosition"/>, in
    /// <paramref name="parentObjectTo"/>'s space when given, if <paramref name="placeObject"/>). Dropped inside the
    /// ship it becomes part of the ship.
    /// </summary>
    public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default, bool matchRotationOfParent = true)
    {
        var item = currentlyHeldObjectServer;
        if (item == null) return;
        Transform place = placeObject && parentObjectTo != null ? parentObjectTo.transform : null;
        Vector3 pos = !placeObject ? item.transform.position : place != null ? place.TransformPoint(placePosition) : placePosition;
        Vector3 rest = item.itemProperties != null ? item.itemProperties.restingRotation : Vector3.zero;
        Quaternion rot = place != null && matchRotationOfParent ? place.rotation : Quaternion.Euler(rest.x, item.transform.eulerAngles.y, rest.z);
        DropLocal(pos, rot, placeObject);
        Mirror(p => p.DropLocal(pos, rot, placeObject));
    }

    void DropLocal(Vector3 pos, Quaternion rot, bool placed)
    {
        var item = currentlyHeldObjectServer;
        if (item == null) return;
        item.DiscardItem();
        ItemSlots[currentItemSlot] = null;
        currentlyHeldObjectServer = null;
        isHoldingObject = false;
        item.isHeld = false;
        item.isPocketed = false;
        item.playerHeldBy = null;
        item.parentObject = null;
        item.transform.SetPositionAndRotation(pos, rot);
        var sor = StartOfRound.Instance;
        bool inShip = sor != null && sor.shipBounds.bounds.Contains(pos);
        item.transform.SetParent(inShip ? sor.elevatorTransform : null, true);
        item.isInShipRoom = item.isInElevator = inShip;
        if (!placed) item.FallToGround();
    }

    /// <summary>Pockets the held item and takes out the one in <paramref name="slot"/> (if any).</summary>
    public void SwitchToSlot(int slot)
    {
        var before = currentlyHeldObjectServer;
        if (!SwitchToSlotLocal(slot)) return;
        if (before != null && before.itemProperties != null) itemAudio.PlayOneShot(before.itemProperties.pocketSFX);
        Mirror(p => p.SwitchToSlotLocal(slot));
    }

    bool SwitchToSlotLocal(int slot)
    {
        if (slot < 0 || slot >= ItemSlots.Length || slot == currentItemSlot) return false;
        var old = currentlyHeldObjectServer;
        if (old != null)
        {
            old.isPocketed = true;
            old.PocketItem();
        }
        currentItemSlot = slot;
        var now = ItemSlots[slot];
        currentlyHeldObjectServer = now;
        isHoldingObject = now != null;
        if (now != null)
        {
            now.isPocketed = false;
            now.EquipItem();
        }
        return true;
    }

    /// <summary>Brings this player's copy on the current peer (one that has just joined) to where this player stands, looks and what it carries.</summary>
    internal void CopyTo(PlayerControllerB copy)
    {
        copy.transform.SetPositionAndRotation(transform.position, transform.rotation);
        copy.gameplayCamera.transform.localRotation = gameplayCamera.transform.localRotation;
        for (int i = 0; i < ItemSlots.Length; i++)
        {
            if (ItemSlots[i] == null) continue;
            copy.SwitchToSlotLocal(i);
            copy.GrabLocal(FindItem(ItemSlots[i].NetworkObjectId));
        }
        copy.SwitchToSlotLocal(currentItemSlot);
    }

    // Does the same to this player's copy on every other peer.
    void Mirror(Action<PlayerControllerB> apply)
    {
        foreach (var w in World.All.ToArray())
        {
            if (w == World) continue;
            using (w.Enter())
            {
                var sor = StartOfRound.Instance;
                var copy = sor != null ? sor.GetPlayer(playerClientId) : null;
                if (copy != null) apply(copy);
            }
        }
    }

    // The current peer's copy of a spawned item.
    static GrabbableObject FindItem(ulong networkObjectId)
    {
        var nm = NetworkManager.Singleton;
        return nm != null && nm.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out var no) && no != null
            ? no.GetComponent<GrabbableObject>() : null;
    }
}
