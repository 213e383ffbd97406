/// <summary>
/// One texture map of a material; a NormalBump map carries its bitmap in normalMap.
/// </summary>
public class F3DTextureMapData
{
    public F3DTextureMapType type;
    public string textureName = string.Empty;
    public F3DTextureCoords coords;
    public int filtering;
    public int mapID;
    public int monoOutput;
    public F3DTextureMapData normalMap;

    public F3DTextureMapData(F3DTextureMapType type, string textureName, FBXFileMaterial material)
    {
        this.type = type;
        this.textureName = textureName;
        coords = new F3DTextureCoords(material);
    }
}
