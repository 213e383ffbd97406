/// <summary>
/// Node categories F3DFBXNode derives from the FBX node type; unmatched types become Helper.
/// </summary>
public enum F3DNodeSuperClass
{
    Helper,
    GeometryClass,
    Camera,
    Light,
    Shape,
    Targetobject
}
