public partial class TOF3DLibraryBuildInfo 
{
    /// <summary>
    /// Static readonly, not const, so referencing assemblies read these values at run time.
    /// </summary>
    static public readonly string SHAH = "77631a76"; 
    static public readonly string RELEASE_ID = "2026R1C"; 
    static public readonly string RELEASE_TYPE = "RELEASE";
}
