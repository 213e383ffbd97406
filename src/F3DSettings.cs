/// <summary>
/// The export options F3DExporter reads; the start fills the paths from the command line.
/// </summary>
public class F3DSettings
{
    public string texturesDirectory = string.Empty;
    public string outputDirectory = string.Empty;
    public string outputFileName = string.Empty;
    public string fullPath = string.Empty;

    public bool isViewportCamera;
    public bool isOnlyAnimations;
    public bool isExportInvisible;
    public bool isExportInvisibleAsHidden;
    public bool isExportAnimations;

    public int startAnimationFrame;
    public int endAnimationFrame;
    public int animationSkipFrames = 1;
}
