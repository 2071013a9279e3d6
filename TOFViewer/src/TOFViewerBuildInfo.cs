public partial class TOFViewerBuildInfo 
{
    /// <summary>
    /// Build identification strings of the viewer, shaped like the library's TOF3DLibraryBuildInfo
    /// and naming the same release.
    /// </summary>
    static public readonly string SHAH = "77631a76"; 
    static public readonly string RELEASE_ID = "2026R1C"; 
    static public readonly string RELEASE_TYPE = "RELEASE";
}
