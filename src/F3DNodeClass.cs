/// <summary>
/// Node classes; F3DFBXNode gives FreeCamera for cameras, Dummy for helpers, otherwise None.
/// </summary>
public enum F3DNodeClass
{
    None,
    Dummy,
    FreeCamera,
    SkyLight,
    TargetObject,
    TargetLight,
    DirectionalLight,
    TargetDirectionaLight,
    TargetSpot,
    FreeSpot
}
