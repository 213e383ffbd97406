/// <summary>
/// Map kinds; createMap makes BITMAP, and a normal texture gets a NormalBump wrapper.
/// </summary>
public enum F3DTextureMapType
{
    BITMAP,
    NormalBump,
    Flare3DCubeMapTexture,
    VertexColor
}
