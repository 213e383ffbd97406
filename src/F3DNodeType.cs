/// <summary>
/// Light kinds; F3DFBXNode reports Omni for every light and None for other nodes.
/// </summary>
public enum F3DNodeType
{
    None,
    Omni,
    FreeSpot,
    TargetDirect,
    FreeDirect,
    TargetPoint
}
