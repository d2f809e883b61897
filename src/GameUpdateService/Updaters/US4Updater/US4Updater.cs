/*
 * Chooses and runs an update mode for a game. Initialization checks the game and install path,
 * compares the local file info map's hash with the remote one, and picks a mode from version
 * counts, level settings and download indexes. Starting creates the matching updater through the
 * factory, forwards its events, and runs it unless a stop arrived first. Stop, Pause and Resume
 * set the stopped flag and pass the call on to the current updater. A completed separate update
 * triggers another initialization and start.
 */
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Helpers;
using NCLog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GameUpdateService.Updaters.US4Updater
{
    public class US4Updater : US4UpdateBase
    {
        #region Field
        /// <summary>
        /// True when the local version info and file info map both exist and the local map's hash
        /// equals the remote one.
        /// </summary>
        private bool _IsSameFileInfoMapHash = false;
        /// <summary>
        /// Current mode updater; it stays null until the first start in a mode other than skip, so
        /// the control calls check for null.
        /// </summary>
        private IUS4Updater _Updater = null;
        /// <summary>
        /// Set by Stop and Pause and cleared by Start and Resume; it is read after initialization
        /// to decide whether to start the updater.
        /// </summary>
        private bool _IsStopped = false;
        #endregion

        #region Access
        public override void Init(GameInfo game, string installPath, LanguagePackageUpdateFiles exclusionList)
        {
            base.Init(game, installPath, exclusionList);
        }
        public override void Start()
        {
            _IsStopped = false;
            StartUpdate();
        }
        public override void Stop()
        {
            _IsStopped = true;
            _Updater?.Stop();
        }
        public override void Pause()
        {
            _IsStopped = true;
            _Updater?.Pause();
        }
        public override void Resume()
        {
            _IsStopped = false;
            _Updater?.Resume();
        }
        #endregion

        #region Update Process
        private async void StartUpdate()
        {
            // A failed initialization has already been reported as an update error, so nothing
            // more is done.
            if (await UpdateInitialize() == false)
            {
                return;
            }

            Logger.Instance.Info($"StartUpdate : _UpdateMode = {Mode}");
            // Skip completes at once without creating an updater.
            if (Mode == UpdateMode.Skip)
            {
                OnUpdateComplete();
                return;
            }
            _Updater = US4UpdaterFactory.Creator(Mode);
            _Updater.Init(_Game, _InstallPath, _LanguagePackageUpdateFiles);
            // Handlers are attached before Start so no event from the new updater is missed.
            EventRegister();

            // A stop that came while the update was being initialized leaves the updater created
            // but not started: the stop is reported, and Resume starts it.
            if (_IsStopped)
            {
                OnUpdateStop();
                return;
            }

            _Updater.Start(); // _Updater 할당 후 실행
        }
        #endregion

        #region Update Initialize
        private void EventRegister()
        {
            _Updater.UpdateStart += OnUpdateStart;
            _Updater.UpdatePrepare += OnUpdatePrepare;
            _Updater.UpdateProgress += OnUpdateProgress;
            _Updater.UpdateError += OnUpdateError;
            _Updater.UpdateStop += OnUpdateStop;

            _Updater.RecoverCheck += OnRecoverCheckEvent;
            _Updater.RecoverCheckProgress += OnRecoverCheckProgressEvent;
            _Updater.RecoverStart += OnRecoverStartEvent;
            _Updater.RecoverProgress += OnRecoverProgressEvent;
            _Updater.RecoverEnd += OnRecoverEndEvent;

            // After each completed cycle the mode is chosen again; while it stays Separate the
            // next cycle starts, and any other mode ends with completion.
            _Updater.UpdateComplete += async () =>
            {
                await UpdateInitialize();
                if (Mode == UpdateMode.Separate)
                {
                    StartUpdate();
                }
                else
                {
                    OnUpdateComplete();
                }
            };
            _Updater.UpdateStatusEvent += OnUpdateStatusEvent;
            _Updater.UpdateCommonEvent += OnUpdateCommonEvent;
        }

        private async Task<bool> UpdateInitialize()
        {
            // A missing game or install path ends initialization with error code 1 and no mode
            // chosen.
            if (_Game == null || string.IsNullOrEmpty(_InstallPath))
            {
                OnUpdateError(new UpdateErrorData { ErrorCode = 1 });
                return false;
            }

            InitializeVersionInfos();

            string localVersionInfoPath = Path.Combine(_InstallPath, "VersionInfo_" + _Game.GameId + ".ini");
            string localFileInfoPath = Path.Combine(_InstallPath, "FileInfoMap_" + _Game.GameId + ".dat");
            string tempFileInfoPath = Path.Combine(_InstallPath, "FileInfoMap_Temp_" + _Game.GameId + ".dat");
            bool existVersionInfoFileInfoMap = File.Exists(localFileInfoPath) && File.Exists(localVersionInfoPath);

            string localFileInfoUrl = string.Format("http://{0}/{1}/{2}/Patch/", _Game.RepositoryUrl, _Game.GameId, LocalGlobalVersion);
            string zipFileInfoUrl = string.Format("{0}FileInfoMap_{1}_{2}.dat.zip", localFileInfoUrl, _Game.GameId, LocalGlobalVersion);

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            HttpWebRequester httpWebRequester = new HttpWebRequester();
            var remoteFileInfoHash = await httpWebRequester.GetHashValueFileByHttpWebRequest(tokenSource.Token, zipFileInfoUrl, tempFileInfoPath);
            if (remoteFileInfoHash == null)
            {
                _IsSameFileInfoMapHash = false;
            }

            if (existVersionInfoFileInfoMap == false)
            {
                _IsSameFileInfoMapHash = false;
            }
            else
            {
                // Hashes are compared without regard to case.
                _IsSameFileInfoMapHash = string.Equals(FilePatchHelper.MakeFileHash(localFileInfoPath), remoteFileInfoHash, StringComparison.OrdinalIgnoreCase);
            }

            // Modes are tried in order and the first match wins: level when the level update
            // attribute use is on and the total level exceeds the local one; direct when the maps
            // differ or are missing and versions are pending; sequential when the maps match,
            // multi-version mode is 1 and the pending count is within the threshold; then
            // separate, language package and direct by remote version, else skip.
            if (_Game.MapAttribute[GameInfoKind.LevelUpdateInfo]?.FirstOrDefault(x => x.Key == "use").Value == "on" && _TotalLevel > _LocalLevel)
            {
                Mode = UpdateMode.Level;
            }
            else if ((_IsSameFileInfoMapHash == false || existVersionInfoFileInfoMap == false) && _GlobalVersionCount > 0)
            {
                // For example, 3 pending versions with a changed map choose Direct even when the
                // download index is also behind, since Separate is checked later.
                Mode = UpdateMode.Direct;
            }
            else if (_IsSameFileInfoMapHash && existVersionInfoFileInfoMap && _Game.MultiVersionUpdateMode == 1 && (_GlobalVersionCount <= _Game.SequentialUpdateThreshold) && _GlobalVersionCount > 0)
            {
                Mode = UpdateMode.Sequential;
            }
            else if (_Game.DownloadIndex > _DownloadIndex)
            {
                Mode = UpdateMode.Separate;
            }
            else if (_NeedsLanguagePackageUpdate && _GlobalVersionCount == 0)
            {
                Mode = UpdateMode.LanguageUpdate;
            }
            else if (_RemoteGlobalVersion > 0)
            {
                Mode = UpdateMode.Direct;
            }
            else
            {
                Mode = UpdateMode.Skip;
            }

            return true;
        }
        #endregion
    }
}
