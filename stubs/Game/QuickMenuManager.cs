// Stand-in for the game's pause (quick) menu (the game is not rebuilt here): whether it is open.
using UnityEngine;

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;

    /// <summary>Opens or closes the menu; the cursor is freed while it is open, as in the game.</summary>
    public void SetOpen(bool open)
    {
        isMenuOpen = open;
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = open;
    }
}
