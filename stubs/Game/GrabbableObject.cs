// Stand-in for the game's GrabbableObject (the game is not rebuilt here): the base of every item a player
// can pick up. A held item follows its holder's hand; a dropped or spawned one falls to the floor below it,
// in its parent's local space, and then counts as landed.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable = true;
    public bool grabbableToEnemies = true;
    public PlayerControllerB playerHeldBy;
    public bool isHeld;
    public bool isPocketed;
    // The hand point a held item follows.
    public Transform parentObject;
    public MeshRenderer mainObjectRenderer;
    public Vector3 originalScale;
    // The fall from startFallingPosition to targetFloorPosition (both in the parent's local space) runs while this goes 0 → 1.
    public float fallTime;
    public bool reachedFloorTarget;
    public bool hasHitGround;
    public Vector3 targetFloorPosition;
    public Vector3 startFallingPosition;
    public bool isInShipRoom;
    public bool isInElevator;
    public int scrapValue;
    float fallSeconds;

    public virtual void Start()
    {
        originalScale = transform.localScale;
        if (!isHeld && fallTime < 1f) FallToGround();
    }

    /// <summary>Starts the fall from where the item is to the floor below it (ship or ground colliders).</summary>
    public void FallToGround()
    {
        fallTime = 0f;
        reachedFloorTarget = false;
        hasHitGround = false;
        Vector3 from = transform.position, to = from;
        var sor = StartOfRound.Instance;
        int mask = sor != null ? sor.collidersAndRoomMaskAndDefault : ~0;
        // The ray starts a little above the item so an item resting on the floor finds that floor again.
        if (Physics.Raycast(from + Vector3.up * 0.05f, Vector3.down, out RaycastHit hit, 80f, mask, QueryTriggerInteraction.Ignore))
            to = hit.point + Vector3.up * (itemProperties != null ? itemProperties.verticalOffset : 0f);
        var parent = transform.parent;
        startFallingPosition = parent != null ? parent.InverseTransformPoint(from) : from;
        targetFloorPosition = parent != null ? parent.InverseTransformPoint(to) : to;
        // The time a free fall from that height takes.
        fallSeconds = Mathf.Sqrt(2f * Mathf.Max(0f, from.y - to.y) / 9.81f);
    }

    public virtual void Update()
    {
        if (isHeld || parentObject != null || fallTime >= 1f) return;
        fallTime = Mathf.Min(1f, fallTime + Time.deltaTime / Mathf.Max(0.05f, fallSeconds));
        // Squared time: slow at first, fastest on landing, as a fall under gravity.
        transform.localPosition = Vector3.LerpUnclamped(startFallingPosition, targetFloorPosition, fallTime * fallTime);
        if (fallTime < 1f) return;
        reachedFloorTarget = true;
        if (hasHitGround) return;
        hasHitGround = true;
        var audio = GetComponent<AudioSource>();
        if (audio != null && itemProperties != null && itemProperties.dropSFX != null) audio.PlayOneShot(itemProperties.dropSFX);
    }

    public virtual void LateUpdate()
    {
        if (!isHeld || parentObject == null || itemProperties == null) return;
        transform.rotation = parentObject.rotation * Quaternion.Euler(itemProperties.rotationOffset);
        transform.position = parentObject.position + parentObject.rotation * itemProperties.positionOffset;
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    public virtual void GrabItem() { }

    public virtual void EquipItem() => EnableItemMeshes(true);

    public virtual void PocketItem() => EnableItemMeshes(false);

    public virtual void DiscardItem() => EnableItemMeshes(true);

    public virtual int GetItemDataToSave() => 0;

    public virtual void LoadItemSaveData(int saveData) { }

    public virtual void SetScrapValue(int setValueTo) => scrapValue = setValueTo;

    public virtual void OnDestroy()
    {
        // A destroyed item leaves its holder's slot empty.
        var p = playerHeldBy;
        if (p == null) return;
        for (int i = 0; i < p.ItemSlots.Length; i++) if (p.ItemSlots[i] == this) p.ItemSlots[i] = null;
        if (p.currentlyHeldObjectServer == this) { p.currentlyHeldObjectServer = null; p.isHoldingObject = false; }
    }

    // A pocketed item is out of sight.
    void EnableItemMeshes(bool on)
    {
        foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = on;
    }
}
