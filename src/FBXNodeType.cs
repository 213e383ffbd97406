/// <summary>
/// FBX's node attribute numbers, as the native library returns them; Zero is an unknown attribute.
/// </summary>
public enum FBXNodeType
{
    Zero = 0,
    Null = 1,
    Marker = 2,
    Skeleton = 3,
    Mesh = 4,
    Nurbs = 5,
    Patch = 6,
    Camera = 7,
    CameraStereo = 8,
    CameraSwitcher = 9,
    Light = 10
}
