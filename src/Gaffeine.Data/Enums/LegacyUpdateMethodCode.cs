namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// The update server's numeric update method code.
    /// </summary>
    public enum LegacyUpdateMethodCode
    {
        None = 0,
        LauncherPatch = 1,
        GameClientPatch = 2,
        FullInstaller = 3
    }
}
