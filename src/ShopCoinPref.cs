using UnityEngine;

/// <summary>
/// The coin shop: its items, with the price as the shop shows it (such as "$0.99"), are filled by
/// the scene.
/// </summary>
public class ShopCoinPref : MonoBehaviour
{
    public static ShopCoinPref sinstance;
    public ShopItem[] items;

    public class ShopItem
    {
        public string price;
    }

    void Start()
    {
        sinstance = this;
    }
}
