/// <summary>
/// Which kind of entity an Entity is; the Smiler hides in dark areas and fears the flashlight.
/// </summary>
public enum EntityType
{
    Smiler
}
