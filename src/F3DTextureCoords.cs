/// <summary>
/// A map's texture placement, from the FBX material's offset and tiling; nothing is animated.
/// </summary>
public class F3DTextureCoords
{
    public float uOffset;
    public float vOffset;
    public float uTiling;
    public float vTiling;
    public bool uOffsetAnimated;
    public bool vOffsetAnimated;
    public bool uTilingAnimated;
    public bool vTilingAnimated;
    public int mapChannel;

    public F3DTextureCoords(FBXFileMaterial material)
    {
        uOffset = material.offset.x;
        vOffset = material.offset.y;
        uTiling = material.tiling.x;
        vTiling = material.tiling.y;
    }
}
