// Stand-in for the game's Item asset (the game is not rebuilt here): what an item is, how it is held,
// sold, saved and heard. Only the fields the plug-in sets and the stand-in game reads.
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public float weight = 1f;
    public bool isScrap;
    public int minValue, maxValue;
    public int creditsWorth;
    public int highestSalePercentage = 80;
    public bool canBeGrabbedBeforeGameStart;
    public bool itemSpawnsOnGround = true;
    // Whether the save keeps GetItemDataToSave() with the item.
    public bool saveItemVariable;
    public bool twoHanded, twoHandedAnimation;
    public string grabAnim;
    public bool holdButtonUse, requiresBattery, syncUseFunction, isConductiveMetal;
    public bool allowDroppingAheadOfPlayer;
    // A held item sits at the holder's hand moved by positionOffset and turned by rotationOffset (Euler).
    public Vector3 positionOffset, rotationOffset;
    // The rotation of a dropped item lying on the floor (Euler).
    public Vector3 restingRotation;
    // How far above the floor a dropped item comes to rest.
    public float verticalOffset;
    public int floorYOffset;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public string[] toolTips;
    public Sprite itemIcon;
    public AudioClip grabSFX, dropSFX, pocketSFX;
}
