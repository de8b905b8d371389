/// <summary>
/// Everything a player can hold, pick up or use in a level.
/// </summary>
public enum Items
{
    Fists,
    Knife,
    Flashlight,
    SquirtGun,
    AlmondWater,
    GreasyMarshmallows,
    HealthKit,
    MemoryJar,
    OfficeTerminal,
    InvoluntarilyPortableRadio,
    ParticleEffect,
    Door,
    NoClipPoint,
    Chips,
    Vehicle
}
