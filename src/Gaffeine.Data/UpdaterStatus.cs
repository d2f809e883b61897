namespace Gaffeine.Data
{
    /// <summary>
    /// An updater's main status; each updater uses its own set of names (case matters).
    /// </summary>
    public enum UpdaterStatus
    {
        None = 0,

        // Patch updater (US4GameUpdater)
        Ready,
        Update,
        Recover,
        FileCheck,
        Closed,

        // Installer updater (WindowsGameUpdater)
        install,
        update,
        completed,
        fileRecovery,
        fileValidation,
        InstallingLocalPackage,

        // MockUpdater
        Standby,
        InstallGame,
        UpdateGame,
        Complete,
        FileCheckComplete,
        Waiting
    }
}
