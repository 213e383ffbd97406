using System.Collections.Generic;

/// <summary>
/// A skin modifier as writeSkin reads it. The FBX library reports no skins, so nothing creates
/// one from FBX data.
/// </summary>
public class F3DModifier
{
    public F3DModifierType type;
    public bool weightAllVertices;

    private List<string> mBoneNames = new List<string>();

    public int GetNumberBones()
    {
        return mBoneNames.Count;
    }

    public string GetBoneName(int index, int frame)
    {
        return mBoneNames[index];
    }
}
