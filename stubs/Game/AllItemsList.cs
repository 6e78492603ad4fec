// Stand-in for the game's list of every item (the game is not rebuilt here): saves and spawns find items in it.
using System.Collections.Generic;
using UnityEngine;

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}
