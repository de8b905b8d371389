/// <summary>
/// What the HUD eye shows about the local player.
/// </summary>
public enum EyeState
{
    Normal,
    Item,
    DarkArea,
    Pursuit,
    Cooldown,
    Dead,
    Drug
}
