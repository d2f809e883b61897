namespace Gaffeine.Data
{
    /// <summary>
    /// Result of an updater's update check; each updater uses its own subset of names.
    /// </summary>
    public enum GameUpdateStatus
    {
        NotGetStatus = 0,
        Busy,
        Install,
        Play,
        Update,
        NeedInstallNewOldPatch,
        NeedInstallOldPatch,
        InstallPossible
    }
}
