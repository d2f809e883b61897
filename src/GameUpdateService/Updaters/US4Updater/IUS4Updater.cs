/*
 * Declares an updater that Init sets up from a game's info, an install path and an optional
 * exclusion list of language package files, and that Start, Stop, Pause and Resume then drive.
 * Besides the update lifecycle events, it raises recovery check and recovery events and status and
 * common events, all typed by GameUpdaterBase's delegates. Mode and LocalGlobalVersion expose its
 * update mode and local global version.
 */
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Update;
using UpdateManager;

namespace GameUpdateService.Updaters.US4Updater
{
    public interface IUS4Updater
    {
        event GameUpdaterBase.UpdateStartDelegate UpdateStart;

        event GameUpdaterBase.UpdateProgressDelegate UpdateProgress;

        event GameUpdaterBase.UpdateErrorDelegate UpdateError;

        event GameUpdaterBase.UpdatePrepareDelegate UpdatePrepare;

        event GameUpdaterBase.UpdateStopDelegate UpdateStop;

        event GameUpdaterBase.UpdateCompleteDelegate UpdateComplete;

        event GameUpdaterBase.RecoverCheckDelegate RecoverCheck;

        event GameUpdaterBase.RecoverCheckProgressDelegate RecoverCheckProgress;

        event GameUpdaterBase.RecoverStartDelegate RecoverStart;

        event GameUpdaterBase.RecoverProgressDelegate RecoverProgress;

        event GameUpdaterBase.RecoverEndDelegate RecoverEnd;

        event GameUpdaterBase.UpdateStatusEventDelegate UpdateStatusEvent;

        event GameUpdaterBase.UpdateCommonEventDelegate UpdateCommonEvent;

        UpdateMode Mode { get; }

        int LocalGlobalVersion { get; }

        void Init(
            GameInfo game,
            string installPath,
            LanguagePackageUpdateFiles exclusionList = null);

        void Start();

        void Stop();

        void Pause();

        void Resume();
    }
}
