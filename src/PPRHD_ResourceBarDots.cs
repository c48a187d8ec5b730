/*
 * Each frame, shows the player's amount of one configured resource as a row of dot images. The
 * last Cost units held are shown as cost dots, and dots beyond the amount are shown as empty.
 */
using Configs;
using Inventory;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PPRHD_ResourceBarDots : MonoBehaviour
{
    [Inject]
    private IPlayerInventory _playerInventory;

    public ResourceConfig Resource;

    public Image[] dots;

    public Sprite fullDot; 
    public Sprite emptyDot;
    public Sprite costDot;

    public int Cost = 2;
    public int numberOfDots = 6;

    void Update()
    {
        if (!Resource) return;

        var amount = _playerInventory.Get(Resource.Type).AmountInt;


        for (var i = 0; i < numberOfDots; i++)
        {
            // Example: amount 5 with Cost 2 gives dots 0 to 2 full, dots 3 and 4 as cost, and dot
            // 5 empty.
            if (i < amount - Cost)
            {
                dots[i].sprite = fullDot;
            }
            else if (i >= amount - Cost && i < amount)
            {
                dots[i].sprite = costDot;
            }
            else
            {
                dots[i].sprite = emptyDot;
            }

            if (i < numberOfDots)
            {
                dots[i].enabled = true;
            }
            else
            {
                dots[i].enabled = false;
            }
        }
    }
}
