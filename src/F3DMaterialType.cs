/// <summary>
/// Material kinds; an empty F3DMaterialData is None and one built from FBX is Standard.
/// </summary>
public enum F3DMaterialType
{
    None,
    Standard,
    Blend,
    Multimaterial
}
