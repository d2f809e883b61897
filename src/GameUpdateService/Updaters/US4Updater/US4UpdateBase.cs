/*
 * Holds the state and events shared by US4 updaters: install path, game info, the language-package
 * exclusion list, and the levels and version numbers cached from the per-game VersionInfo ini.
 * Init stores the game and path and loads the cached values. UpdateVersionInfoFile writes only the
 * keys it is given and then reloads every cached value, so after any write the fields match the
 * file. Each On... method raises its event only when a handler is attached, and OnUpdateError
 * calls Stop before raising UpdateError.
 */
namespace GameUpdateService.Updaters.US4Updater
{
    using Gaffeine.Controls.Helpers;
    using Gaffeine.Data;
    using Gaffeine.Data.Consts;
    using Gaffeine.Data.Enums;
    using Gaffeine.Data.Models;
    using Gaffeine.Data.Models.Update;
    using GameUpdateService.Helpers;
    using GameUpdateService.Updaters.Abstraction;
    using GameUpdateService.Updaters.US4Updater.US4UpdateMode;
    using NCLog;
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class US4UpdateBase : IUS4Updater
    {
        #region Fields

        protected string _InstallPath = null;
        protected GameInfo _Game = null;
        /// <summary>
        /// Number of update levels, taken from the game's LevelUpdateInfo "total" entry and reset
        /// on every reload.
        /// </summary>
        protected int _TotalLevel = 0;
        /// <summary>
        /// True whenever Init received an exclusion list.
        /// </summary>
        protected bool _NeedsLanguagePackageUpdate = false;
        protected LanguagePackageUpdateFiles _LanguagePackageUpdateFiles = null;

        /// <summary>
        /// Remote minus local global version, recomputed on every reload; the sequential updater
        /// uses it to split preparation progress per version.
        /// </summary>
        protected int _GlobalVersionCount = 0;
        protected int _DownloadIndex;
        /// <summary>
        /// Installed level from the ini, 0 when absent; the reload after each ini write keeps it
        /// current.
        /// </summary>
        protected int _LocalLevel;

        #endregion Fields

        #region Events

        public event GameUpdaterBase.UpdateStartDelegate UpdateStart;

        public event GameUpdaterBase.UpdateProgressDelegate UpdateProgress;

        public event GameUpdaterBase.UpdateErrorDelegate UpdateError;

        public event GameUpdaterBase.UpdatePrepareDelegate UpdatePrepare;

        public event GameUpdaterBase.UpdateStopDelegate UpdateStop;

        public event GameUpdaterBase.UpdateCompleteDelegate UpdateComplete;

        public event GameUpdaterBase.RecoverCheckDelegate RecoverCheck;

        public event GameUpdaterBase.RecoverCheckProgressDelegate RecoverCheckProgress;

        public event GameUpdaterBase.RecoverStartDelegate RecoverStart;

        public event GameUpdaterBase.RecoverProgressDelegate RecoverProgress;

        public event GameUpdaterBase.RecoverEndDelegate RecoverEnd;

        public event GameUpdaterBase.UpdateStatusEventDelegate UpdateStatusEvent;

        public event GameUpdaterBase.UpdateCommonEventDelegate UpdateCommonEvent;

        #endregion Events

        #region Properties

        /// <summary>
        /// A positive ForceGV overrides GlobalVersion: ForceGV 0 with GlobalVersion 15 gives 15,
        /// and ForceGV 13 gives 13. With no game the result is 0.
        /// </summary>
        protected int _RemoteGlobalVersion
        {
            get
            {
                if (_Game == null)
                {
                    return 0;
                }

                return (_Game.ForceGV <= 0) ? _Game.GlobalVersion : _Game.ForceGV;
            }
        }

        public UpdateMode Mode { get; protected set; } = UpdateMode.US4;

        public int LocalGlobalVersion { get; protected set; }

        #endregion Properties

        #region Methods

        protected virtual void OnUpdateStart()
        {
            UpdateStart?.Invoke();
        }

        protected virtual void OnUpdateProgress(int progress, long currentDownloadSize)
        {
            UpdateProgress?.Invoke(progress, currentDownloadSize);
        }

        protected virtual void OnUpdateError(UpdateErrorData errorData)
        {
            // Stop runs before any listener hears of the error.
            Stop();

            if (errorData.ErrorException != null)
            {
                var winError = 0;
                var hr = Marshal.GetHRForException(errorData.ErrorException);
                var win32ErrorCode = hr & 0xFFFF;

                //Win32 Error를 Result코드로 변환
                Win32ErrorConverter.ConvertWin32ErrorToUpdateError(win32ErrorCode, ref winError);
            }

            UpdateError?.Invoke(errorData);
        }

        protected virtual void OnUpdatePrepare(long downloadSize)
        {
            UpdatePrepare?.Invoke(downloadSize);
        }

        protected virtual void OnUpdateStop()
        {
            UpdateStop?.Invoke();
        }

        protected virtual void OnUpdateComplete()
        {
            UpdateComplete?.Invoke();
        }

        protected virtual void OnUpdateStatusEvent(UpdaterStatus status, UpdaterSubStatus subStatus)
        {
            UpdateStatusEvent?.Invoke(status, subStatus);
        }

        protected virtual void OnUpdateCommonEvent(CommonEventArgs common)
        {
            UpdateCommonEvent?.Invoke(common);
        }

        protected virtual void OnRecoverStartEvent(long downloadSize)
        {
            RecoverStart?.Invoke(downloadSize);
        }

        protected virtual void OnRecoverProgressEvent(int progress, long currentDownloadSize)
        {
            RecoverProgress?.Invoke(progress, currentDownloadSize);
        }

        protected virtual void OnRecoverEndEvent()
        {
            RecoverEnd?.Invoke();
        }

        protected virtual void OnRecoverCheckEvent()
        {
            RecoverCheck?.Invoke();
        }

        protected virtual void OnRecoverCheckProgressEvent(int progress, long currentDownloadSize)
        {
            RecoverCheckProgress?.Invoke(progress, currentDownloadSize);
        }

        /// <summary>
        /// _Game and _InstallPath must be set before InitializeVersionInfos, which reads the ini
        /// under the install path; a non-null exclusion list turns on the language-package skip.
        /// </summary>
        public virtual void Init(GameInfo game, string installPath, LanguagePackageUpdateFiles exclusionList = null)
        {
            _Game = game;
            _InstallPath = installPath;
            _NeedsLanguagePackageUpdate = exclusionList != null;
            _LanguagePackageUpdateFiles = exclusionList;

            InitializeVersionInfos();
        }

        protected void InitializeVersionInfos()
        {
            var localLevelFile = System.IO.Path.Combine(_InstallPath, $"VersionInfo_{_Game.GameId}.ini"); //현재 단계
            // Each value comes from the VersionInfo section; an empty read gives 0, and a
            // non-numeric one makes Convert.ToInt32 throw.
            _LocalLevel = IniHelper.ReadIniFile("VersionInfo", "LocalLevel", localLevelFile) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "LocalLevel", localLevelFile));
            this.LocalGlobalVersion = IniHelper.ReadIniFile("VersionInfo", "GlobalVersion", localLevelFile) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "GlobalVersion", localLevelFile));
            // Example: remote 14 and local 10 leave 4 versions to apply; a local version at or
            // above the remote one gives 0 or less.
            _GlobalVersionCount = _RemoteGlobalVersion - LocalGlobalVersion;
            _DownloadIndex = IniHelper.ReadIniFile("VersionInfo", "DownloadIndex", localLevelFile) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "DownloadIndex", localLevelFile));

            // The null-conditional keeps a null LevelUpdateInfo list from throwing, and the
            // resulting null converts to 0.
            _TotalLevel = Convert.ToInt32(_Game.MapAttribute[GameInfoKind.LevelUpdateInfo]?.FirstOrDefault(x => x.Key == "total").Value);
        }

        /// <summary>
        /// Creates a new requester for each call, attaches the optional progress callback, and
        /// returns true once the download completes. Cancellation returns false without an error
        /// event; any other exception is reported as DownloadFileError with the URL and stops the
        /// updater.
        /// </summary>
        protected async Task<bool> DownloadByHttpWebRequester(CancellationToken token, string destinationPath, string url, HttpWebRequester.DownloadProgressDelegate callback, bool isSend = true)
        {
            try
            {
                HttpWebRequester httpWebRequester = new HttpWebRequester();

                if (callback != null)
                {
                    httpWebRequester.DownloadProgressChanged += callback;
                }

                Logger.Instance.Debug($"{nameof(this.DownloadByHttpWebRequester)} : {url}");
                await httpWebRequester.DownloadFileByHttpWebRequest(token, destinationPath, url, isSend);
                return true;
            }
            catch (OperationCanceledException oce)
            {
                Logger.Instance.Error(oce);
                return false;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
                OnUpdateError(new UpdateErrorData() { ErrorException = exception, ErrorCode = (int)NCUpdaterError.DownloadFileError, DetailErrorMsg = $"DR_{url}" });
                return false;
            }
        }

        /// <summary>
        /// Creates the ini if it is missing and writes only the non-empty properties, so callers
        /// pass just the keys they change. Returns false only when the missing file cannot be
        /// created.
        /// </summary>
        protected bool UpdateVersionInfoFile(VersionInfoProperties versioninfo)
        {
            string versionInfoFile = System.IO.Path.Combine(_InstallPath, "VersionInfo_" + _Game.GameId + ".ini");
            System.IO.FileInfo versionInfoFileInfo = new System.IO.FileInfo(versionInfoFile);

            if (versionInfoFileInfo.Exists == false)
            {
                if (DirectoryHelper.CreateDirectoryWithFile(versionInfoFile) == false)
                {
                    return false;
                }
            }

            // File.SetAttributes replaces the file's other attributes with Hidden on every call.
            File.SetAttributes(versionInfoFile, FileAttributes.Hidden);

            if (string.IsNullOrEmpty(versioninfo.GlobalVersion) == false)
            {
                IniHelper.WriteIniFile(versioninfo.VersionInfo, "GlobalVersion", versioninfo.GlobalVersion, versionInfoFile);
            }

            if (string.IsNullOrEmpty(versioninfo.DownloadIndex) == false)
            {
                IniHelper.WriteIniFile(versioninfo.VersionInfo, "DownloadIndex", versioninfo.DownloadIndex, versionInfoFile);
            }

            if (string.IsNullOrEmpty(versioninfo.DownloadLevel) == false)
            {
                IniHelper.WriteIniFile(versioninfo.VersionInfo, "DownloadLevel", versioninfo.DownloadLevel, versionInfoFile);
            }

            if (string.IsNullOrEmpty(versioninfo.LocalLevel) == false)
            {
                IniHelper.WriteIniFile(versioninfo.VersionInfo, "LocalLevel", versioninfo.LocalLevel, versionInfoFile);
            }

            if (string.IsNullOrEmpty(versioninfo.LanguagePackage) == false)
            {
                IniHelper.WriteIniFile(versioninfo.VersionInfo, "LanguagePackage", versioninfo.LanguagePackage, versionInfoFile);
            }

            // Refreshes _LocalLevel, LocalGlobalVersion, _GlobalVersionCount, _DownloadIndex and
            // _TotalLevel; the level updater relies on this to see each newly recorded level.
            InitializeVersionInfos();
            return true;
        }

        public abstract void Start();

        /// <summary>
        /// Besides external callers, OnUpdateError and the error handlers in derived classes call
        /// Stop.
        /// </summary>
        public abstract void Stop();

        public abstract void Pause();

        public abstract void Resume();
        #endregion Methods
    }
}
