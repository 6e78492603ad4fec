// Stand-in for the game's scan node (the game is not rebuilt here): what the scanner shows for an object.
using UnityEngine;

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int nodeType;
    public int minRange;
    public int maxRange;
    public bool requiresLineOfSight;
}
