/*
 * Declares a downloader for setup files. Init takes the file list and a download path, and Start,
 * Stop, Pause and Resume control it. It reports through Install events that use the updater base's
 * start, progress, error, prepare, stop and complete delegates.
 */
using System.Collections.Generic;

namespace GameUpdateService.Updaters.SetupFileDownloader
{
    public interface ISetupFileDownloader
    {
        event GameUpdaterBase.UpdateStartDelegate InstallStart;

        event GameUpdaterBase.UpdateProgressDelegate InstallProgress;

        event GameUpdaterBase.UpdateErrorDelegate InstallError;

        event GameUpdaterBase.UpdatePrepareDelegate InstallPrepare;

        event GameUpdaterBase.UpdateStopDelegate InstallStop;

        event GameUpdaterBase.UpdateCompleteDelegate InstallComplete;

        void Init(IList<string> fileList, string downloadPath);

        void Start();

        void Stop();

        void Pause();

        void Resume();
    }
}
