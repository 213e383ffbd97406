/// <summary>
/// One bone's weight on a vertex.
/// </summary>
public class wtable
{
    public float weight;
    public float id;
}
