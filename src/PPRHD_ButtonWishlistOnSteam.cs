/*
 * Opens a store page URI through Application.OpenURL, callable from a UI event or statically.
 */
using UnityEngine;

public class PPRHD_ButtonWishlistOnSteam : MonoBehaviour
{
    public void Wishlist()
    {
        OpenWishlist();
    }
    
    public static void OpenWishlist()
    {
        Application.OpenURL("steam://store/YOUR_STEAM_APP_ID"); 
    }
}
