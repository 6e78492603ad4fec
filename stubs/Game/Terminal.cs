// Stand-in for the ship's terminal (the game is not rebuilt here): it takes a typed line and answers with a
// page: the store list, an order to confirm or deny, an item's info page, or an error. A confirmed order
// spends the crew's credits (on every peer) and the server delivers the item by the player who bought it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Unity.Netcode;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public int groupCredits;
    // What the store sells, with each item's price and info page (LethalLib's shop registrations).
    public List<Item> buyableItems = new List<Item>();
    public List<int> itemPrices = new List<int>();
    public List<TerminalNode> itemInfoNodes = new List<TerminalNode>();
    // The order that waits for confirm or deny.
    TerminalNode pendingOrder;

    void Awake()
    {
        foreach (var (item, info, price) in LethalLib.Modules.Items.Shop)
        {
            buyableItems.Add(item);
            itemPrices.Add(price);
            itemInfoNodes.Add(info);
        }
    }

    /// <summary>Turns one typed line into the page it brings up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TerminalNode ParsePlayerSentence(string sentence)
    {
        string line = (sentence ?? "").Trim();
        int space = line.IndexOf(' ');
        string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string noun = space < 0 ? "" : line.Substring(space + 1).Trim();
        if (verb == "store" && noun.Length == 0) return Page(StoreText());
        int i = FindItem(noun);
        if (verb == "buy" && i >= 0)
        {
            var order = Page("You have requested to order " + buyableItems[i].itemName + ". Total cost of items: $" + itemPrices[i]
                + ".\n\nPlease CONFIRM or DENY.\n\n");
            order.buyItemIndex = i;
            order.itemCost = itemPrices[i];
            order.isConfirmationNode = true;
            return order;
        }
        if (verb == "info" && i >= 0 && itemInfoNodes[i] != null) return itemInfoNodes[i];
        return Page("[There was no action supplied with the word, or the word was typed incorrectly or does not exist.]\n\n");
    }

    /// <summary>What the player sees after typing a line: "confirm" or "deny" answer a pending order, anything else is parsed.</summary>
    public string Submit(string line)
    {
        string word = (line ?? "").Trim().ToLowerInvariant();
        var order = pendingOrder;
        pendingOrder = null;
        if (order != null && word == "confirm") return Confirm(order);
        if (order != null && word == "deny") return "Cancelled order.\n\n";
        var node = ParsePlayerSentence(line);
        if (node.isConfirmationNode) pendingOrder = node;
        return node.displayText;
    }

    string StoreText()
    {
        var sb = new StringBuilder("Welcome to the Company store.\nUse words BUY and INFO on any item.\n____________________________\n\n");
        for (int i = 0; i < buyableItems.Count; i++) sb.Append("* ").Append(buyableItems[i].itemName).Append("  //  Price: $").Append(itemPrices[i]).Append('\n');
        return sb.Append("\nCredits: $").Append(groupCredits).Append("\n\n").ToString();
    }

    // The item whose name is the words typed, or starts with them (case ignored).
    int FindItem(string noun)
    {
        if (noun.Length == 0) return -1;
        int i = buyableItems.FindIndex(it => string.Equals(it.itemName, noun, System.StringComparison.OrdinalIgnoreCase));
        return i >= 0 ? i : buyableItems.FindIndex(it => it.itemName.StartsWith(noun, System.StringComparison.OrdinalIgnoreCase));
    }

    string Confirm(TerminalNode order)
    {
        if (groupCredits < order.itemCost)
            return "You could not afford these items!\nYour balance is $" + groupCredits + ". Total cost of these items is $" + order.itemCost + ".\n\n";
        int credits = groupCredits - order.itemCost;
        foreach (var w in World.All)
            using (w.Enter())
                foreach (var t in FindObjectsOfType<Terminal>()) t.groupCredits = credits;
        var item = buyableItems[order.buyItemIndex];
        Deliver(item, GameNetworkManager.Instance.localPlayerController.playerClientId);
        return "Ordered " + item.itemName + "! Your new balance is $" + credits + ".\n\n";
    }

    // The server spawns the item in front of the buyer, and every peer gets its copy.
    static void Deliver(Item item, ulong buyer)
    {
        var server = World.All.Find(w => w.Get<NetworkManager>() != null && w.Get<NetworkManager>().IsServer);
        if (server == null) return;
        using (server.Enter())
        {
            var p = StartOfRound.Instance.GetPlayer(buyer);
            if (p == null) return;
            var at = p.transform.position + p.transform.forward * 0.7f + Vector3.up;
            Instantiate(item.spawnPrefab, at, p.transform.rotation).GetComponent<NetworkObject>().Spawn();
        }
    }

    static TerminalNode Page(string text)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = text;
        node.clearPreviousText = true;
        return node;
    }
}
