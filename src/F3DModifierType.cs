/// <summary>
/// Kinds of F3DModifier; Skin, the only value, marks a skin modifier.
/// </summary>
public enum F3DModifierType
{
    Skin
}
