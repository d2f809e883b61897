namespace Gaffeine.Data
{
    /// <summary>
    /// An updater's step within its status; each updater uses its own set of names.
    /// </summary>
    public enum UpdaterSubStatus
    {
        // Installer updater (WindowsGameUpdater). MoveNextSubStatus steps None, Ready, UpdateStarted
        // and Downloading to the next declared value: keep these and SetupFileMoved in this order,
        // so a finished download goes on to the installer (SetupFileReady would reset the updater).
        None = 0,
        Ready,
        UpdateStarted,
        Downloading,
        SetupFileMoved,
        install,
        InstallationComplete,
        SetupFileReady,
        UpdateComplete,
        Prepare,
        ErrorOccured,
        Error,
        Canceling,

        // Patch updater (US4GameUpdater)
        Preparing,
        Checking,
        Transfering,
        FileChecking,
        Installing,
        Wait,
        Pause,
        Cancel,

        // MockUpdater. MoveNextSubStatus steps Standby, PrepareInstall, PrepareUpdate and
        // PreProcessing to the next declared value: keep these and Download in this order.
        Standby,
        PrepareInstall,
        PrepareUpdate,
        PreProcessing,
        Download,
        DownloadPractically,
        Decompress,
        AddtionalProcessing,
        StandbyRunApp,
        CompleteRunApp,
        StandbyUpdateAgain,
        CancelCurrentAction,
        CancelPrepareUpdate,
        StandbyCancelPrepareUpdate
    }
}
