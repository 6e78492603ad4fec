// Stand-in for the game's terminal page (the game is not rebuilt here): the text a typed line brings up.
using UnityEngine;

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
    public int maxCharactersToType = 25;
    // The shop item an order node is about (-1: none), its total cost, and whether the node asks to confirm it.
    public int buyItemIndex = -1;
    public int itemCost;
    public bool isConfirmationNode;
}
