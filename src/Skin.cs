using System;
using UnityEngine;

/// <summary>
/// One entry of the skins shop: a knife, flashlight, squirt gun or car skin, with its button, its
/// price and rank, and for cars the preview and the stats shown beside it.
/// </summary>
[Serializable]
public class Skin
{
    public string name;
    public GameObject rootButtonObject;
    public Material skin;

    public bool car;
    public GameObject previewCar;
    public float speed, acceleration, handling, capacity;
    [TextArea] public string carLore;
    public Texture logo;

    // A number, or a special rank such as "VIP".
    public string requiredRank;
    public int price;
    // Filled from the discount list; 0 means no discount.
    public int discountedPrice;
    public int discountedRank;
}
