using Fusion;

/// <summary>
/// What the player carries: weapons and items by count (a weapon is 0 or 1), the flashlight's
/// charge in percent, and the backpack's capacity and how much of it is filled.
/// </summary>
public partial class InventoryUtil
{
    [Networked, Capacity(8)] public NetworkDictionary<Items, int> weapons { get; set; } = new NetworkDictionary<Items, int>(8);
    [Networked, Capacity(8)] public NetworkDictionary<Items, int> items { get; set; } = new NetworkDictionary<Items, int>(8);

    [Networked] public float flashlightBattery { get; set; }
    [Networked] public float filledVolume { get; set; }

    public float overallCapacity = 10f;
    public float almondWaterVolumeInInventory = 1f;
    public float marshmallowVolumeInInventory = 1f;
    public float healthKitVolumeInInventory = 1f;
}
