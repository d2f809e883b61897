/*
 * Decides whether a game install needs patching by comparing a hidden per-game VersionInfo ini
 * file with the game's remote metadata, then drives an IUS4Updater through its events to run
 * updates or file checks. UpdateGameAsync and FileCheckGameAsync create an updater, attach
 * handlers that turn its events into base-class status changes, progress, download sizes and
 * property-bag entries, and then call Start. NeedsUpdate reloads the shared version, level and
 * download-index fields through InitializeVersionInfos and compares them with the remote values.
 * Pause, resume and cancel are forwarded to whichever updater was created last.
 */
using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Helpers;
using GameUpdateService.Updaters;
using GameUpdateService.Updaters.SetupFileDownloader;
using GameUpdateService.Updaters.US4Updater;
using NCLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FileInfo = System.IO.FileInfo;

namespace GameUpdateService
{
    /// <summary>
    /// Windows updater whose local state lives in VersionInfo_{GameId}.ini under InstallPath; the
    /// version, level and index fields below are only valid after InitializeVersionInfos has run.
    /// </summary>
    public class US4GameUpdater : WindowsGameUpdater
    {
        private readonly string _RepositoryAddress;
        /// <summary>
        /// Remote minus local global version, so remote 12 and local 10 gives 2.
        /// </summary>
        private int _GlobalVersionCount;
        private int _LocalGlobalVersion;

        private const int DefaultUpdaterLevelKey = 1;

        private string _ServiceRegionId;

        private ISetupFileDownloader _SetupDownloader;
        private IUS4Updater _Updater;

        /// <summary>
        /// A positive ForceGV overrides the published version: ForceGV 0 with GlobalVersion 15
        /// gives 15, and ForceGV 9 gives 9 even though GlobalVersion is 15; with no game the value
        /// is 0.
        /// </summary>
        private int _RemoteGlobalVersion => Game == null ? 0 : Game.ForceGV <= 0 ? Game.GlobalVersion : Game.ForceGV;

        private int _TotalLevel;
        private int _LocalLevel;
        private int _DownloadIndex;

        public US4GameUpdater(Game game) : base(game)
        {
            _RepositoryAddress = Game.RepositoryUrl;
            IsLevelUpdatePossibleGameStatus = false;
        }

        /// <summary>
        /// Makes sure the ini exists and is hidden, then reloads all cached fields from it; returns
        /// false only when the file could not be created.
        /// </summary>
        protected bool UpdateVersionInfoFile(VersionInfoProperties versioninfo)
        {
            var filePath = Path.Combine(InstallPath, $"VersionInfo_{Game.GameId}.ini");
            FileInfo versionInfoFile = new FileInfo(filePath);
            if (!versionInfoFile.Exists)
                if (!DirectoryHelper.CreateDirectoryWithFile(filePath))
                    return false;

            // File.SetAttributes replaces the whole attribute set, so this runs even for an
            // existing file and leaves Hidden as its only attribute.
            File.SetAttributes(filePath, FileAttributes.Hidden);

            InitializeVersionInfos();
            // A LocalLevel of 0 (key missing) or 1 leaves CanStartGame as it was; this method
            // never sets it to false.
            if (_LocalLevel > 1) // base version == 1
                CanStartGame = true;

            return true;
        }

        /// <summary>
        /// The updater may still be null if no update or file check has started, hence the
        /// null-conditional call.
        /// </summary>
        public override async Task PauseCurrentActionAsync()
        {
            await base.PauseCurrentActionAsync();
            _Updater?.Stop();
        }

        public override async Task ResumeCurrentActionAsync()
        {
            await base.ResumeCurrentActionAsync();
            _Updater?.Resume();
        }

        /// <summary>
        /// Cancel uses the same Stop as pause; the UpdateStop handler tells them apart by whether
        /// SubStatus is Canceling.
        /// </summary>
        public override async Task CancelCurrentActionAsync()
        {
            await base.CancelCurrentActionAsync();
            _Updater?.Stop();
        }

        public override async Task UpdateGameAsync()
        {
            IsLevelUpdatePossibleGameStatus = false;
            IsPreparingWork = true;

            // NeedsUpdate is always awaited first because it also adjusts Status and CanStartGame;
            // the language flag is the property NeedsLanguagePackageUpdateAsync sets, not a fresh
            // check.
            if (!await NeedsUpdate() && !NeedsLanguagePackageUpdate)
            {
                TransitionFinishState();
            }
            else
            {
                // Unlike a file check, a normal update builds US4Updater directly rather than
                // through the factory.
                _Updater = new US4Updater();
                _Updater.Init(Game, InstallPath, GetLanguagePackageUpdateFileList());
                // All handlers are attached before Start so events raised as soon as it begins
                // still reach the base-class state.
                _Updater.UpdateStart += () =>
                {
                    PropertyBag.Clear();
                    IsPreparingWork = false;
                    OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.Preparing, true);
                };
                // FromVersion comes from the updater's own local reading, and ToVersion uses
                // Game.GlobalVersion, not the ForceGV-adjusted remote version.
                _Updater.UpdatePrepare += (totalDownloadSize) =>
                {
                    PropertyBag.UpdateMode = _Updater.Mode;
                    PropertyBag.FromVersion = _Updater.LocalGlobalVersion;
                    PropertyBag.ToVersion = Game.GlobalVersion;
                    PropertyBag.DownloadSize = totalDownloadSize;
                    OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.Checking, false);

                    // 총 다운로드 크기 지정한다.
                    DownloadTotalSize = totalDownloadSize;
                };
                _Updater.UpdateProgress += (progress, downloadSize) =>
                {
                    // Progress arriving after the updater was closed or reset to None is dropped
                    // so it cannot revive the UI state.
                    if (Status != UpdaterStatus.Closed && Status != UpdaterStatus.None)
                    {
                        OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.Transfering, false);
                        CurrentDownloadSize = downloadSize;
                        Progress = progress;
                    }
                };
                _Updater.RecoverCheck += () =>
                {
                    OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.FileChecking, true);
                };
                _Updater.RecoverCheckProgress += (progress, downloadSize) =>
                {
                    OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.FileChecking, false);

                    CurrentDownloadSize = downloadSize;
                    Progress = progress;
                };
                // Two status changes are raised so listeners see the Recover phase begin before
                // transfer; the progress indicator is hidden only while the game is already
                // playable during a level update.
                _Updater.RecoverStart += (totalDownloadSize) =>
                {
                    OnStatusChanged(UpdaterStatus.Recover, UpdaterSubStatus.None, false);
                    OnStatusChanged(UpdaterStatus.Recover, UpdaterSubStatus.Transfering, false);

                    DownloadTotalSize = totalDownloadSize;
                    if (IsLevelUpdatePossibleGameStatus)
                    {
                        ShowProgressIndicator = false;
                    }
                };
                _Updater.RecoverProgress += (progress, downloadSize) =>
                {
                    if (Status != UpdaterStatus.Closed && Status != UpdaterStatus.None)
                    {
                        // Recovery transfer is reported as Update/Transfering, so the UI shows
                        // recovery downloads as ordinary update progress.
                        OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.Transfering, false);

                        CurrentDownloadSize = downloadSize;
                        Progress = progress;
                    }
                };
                _Updater.RecoverEnd += () =>
                {
                    if (IsLevelUpdatePossibleGameStatus)
                    {
                        ShowProgressIndicator = true;
                    }
                };
                // Keeps the current Status and only switches the sub-status to Error, resetting
                // progress to 0.
                _Updater.UpdateError += updateErrorData =>
                {
                    IsPreparingWork = false;
                    OnErrorDataEvent(ErrorType.Normal, "UpdateGameError", updateErrorData.ErrorCode, updateErrorData.DetailErrorMsg, null, updateErrorData);
                    Progress = 0;
                    OnStatusChanged(Status, UpdaterSubStatus.Error, false);
                };
                _Updater.UpdateComplete += () =>
                {
                    InitializeUpdateCondition();
                    TransitionFinishState();
                };
                _Updater.UpdateStop += () =>
                {
                    IsPreparingWork = false;

                    // Only active sub-statuses become Pause and Canceling becomes Cancel; any
                    // other sub-status is left unchanged.
                    switch (SubStatus)
                    {
                        case UpdaterSubStatus.Preparing:
                        case UpdaterSubStatus.Checking:
                        case UpdaterSubStatus.Installing:
                        case UpdaterSubStatus.Transfering:
                        case UpdaterSubStatus.Wait:
                            OnStatusChanged(Status, UpdaterSubStatus.Pause, false);
                            break;
                        case UpdaterSubStatus.Canceling:
                            OnStatusChanged(Status, UpdaterSubStatus.Cancel, false);
                            break;
                    }
                };
                _Updater.UpdateStatusEvent += (status, subStatus) =>
                {
                    OnStatusChanged(status, subStatus, true);
                };
                // Params is an object array whose layout depends on What; every event is passed on
                // through OnCommonEvent whether or not a case matches.
                _Updater.UpdateCommonEvent += common =>
                {
                    switch (common.What)
                    {
                        case CommonParameterType.UsingLevelUpdaterPercentage:
                            // Index 0 is the visibility flag and index 1 the indicator position,
                            // converted so any numeric type is accepted.
                            ShowProgressIndicator = (bool)((object[])common.Params)[0];
                            ProgressIndicatorPosition = Convert.ToDouble(((object[])common.Params)[1]);
                            break;

                        case CommonParameterType.UpdatingPrepareProgress:
                            // An unboxing cast, so the boxed value must be exactly a float or this
                            // throws.
                            Progress = (float)((object[])common.Params)[0];
                            break;

                        case CommonParameterType.UpdaterSubStatus:
                            // Lets the game be started while the update continues and marks that
                            // state for the recovery handlers.
                            CanStartGame = true;
                            IsLevelUpdatePossibleGameStatus = true;
                            break;

                        default:
                            break;
                    }

                    OnCommonEvent(common);
                };

                _Updater.Start();
            }
        }

        /// <summary>
        /// Splits the game's language packs into the one matching the selected language and all
        /// others, turning forward slashes into backslashes, so "a/b.pak" becomes "a\b.pak";
        /// returns null when the game has no language pack entry, and that null is what Init
        /// receives.
        /// </summary>
        private LanguagePackageUpdateFiles GetLanguagePackageUpdateFileList()
        {
            var files = new LanguagePackageUpdateFiles();
            var languagePackageFiles = Game.MapInfo[GameInfoKind.LanguagePakInfo];
            if (languagePackageFiles != null)
            {
                foreach (var container in languagePackageFiles)
                {
                    // If more than one entry matched, the last one would overwrite IncludingFile.
                    if (container.Key == Game.SelectedLanguage.Code)
                    {
                        files.IncludingFile = new LanguagePackageFile()
                        {
                            Locale = container.Key,
                            FileName = container.Value.Replace("/", @"\")
                        };
                    }
                    else
                    {
                        files.ExcludingFiles.Add(new LanguagePackageFile()
                        {
                            Locale = container.Key,
                            FileName = container.Value.Replace("/", @"\")
                        });
                    }
                }
                return files;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an already completed task right after Start; completion, errors and progress
        /// arrive only through the handlers.
        /// </summary>
        public override Task FileCheckGameAsync()
        {
            IsPreparingWork = true;
            OnStatusChanged(UpdaterStatus.FileCheck, UpdaterSubStatus.None, false);
            PropertyBag.Clear();

            // File check always runs the factory's file-check updater.
            _Updater = US4UpdaterFactory.Creator(UpdateMode.FileCheck);
            _Updater.Init(Game, InstallPath, GetLanguagePackageUpdateFileList());
            _Updater.UpdateStart += () =>
            {
                IsPreparingWork = false;
                OnStatusChanged(UpdaterStatus.FileCheck, UpdaterSubStatus.Preparing, true);
            };
            _Updater.UpdatePrepare += (totalDownloadSize) =>
            {
                PropertyBag.UpdateMode = _Updater.Mode;
                PropertyBag.FromVersion = _Updater.LocalGlobalVersion;
                PropertyBag.ToVersion = Game.GlobalVersion;
                PropertyBag.DownloadSize = totalDownloadSize;

                DownloadTotalSize = totalDownloadSize;
                CurrentDownloadSize = 0;

                // A zero total means nothing needs downloading, so the Preparing status is not
                // raised again.
                if (totalDownloadSize != 0)
                {
                    OnStatusChanged(UpdaterStatus.FileCheck, UpdaterSubStatus.Preparing, false);
                }
            };
            _Updater.UpdateProgress += (progress, downloadSize) =>
            {
                CurrentDownloadSize = downloadSize;
                Progress = progress;
                // Transfers during a file check are reported as Recover rather than FileCheck.
                OnStatusChanged(UpdaterStatus.Recover, UpdaterSubStatus.Transfering, false);
            };
            _Updater.UpdateError += updateErrorData =>
            {
                // Resets the update condition before the error is reported, unlike the update
                // path's error handler.
                InitializeUpdateCondition();
                OnErrorDataEvent(ErrorType.Normal, "FileCheckGameError", updateErrorData.ErrorCode, updateErrorData.DetailErrorMsg, null, updateErrorData);
                OnStatusChanged(Status, UpdaterSubStatus.Error, false);
            };
            _Updater.UpdateComplete += () =>
            {
                InitializeUpdateCondition();
                TransitionFinishState();
            };
            _Updater.UpdateStop += () =>
            {
                IsPreparingWork = false;
                InitializeUpdateCondition();
                switch (SubStatus)
                {
                    case UpdaterSubStatus.Preparing:
                    case UpdaterSubStatus.Checking:
                    case UpdaterSubStatus.Installing:
                    case UpdaterSubStatus.Transfering:
                    case UpdaterSubStatus.Wait:
                        OnStatusChanged(Status, UpdaterSubStatus.Pause, false);
                        break;

                    case UpdaterSubStatus.Canceling:
                        OnStatusChanged(Status, UpdaterSubStatus.Cancel, false);
                        break;
                }

                return;
            };
            _Updater.UpdateStatusEvent += (status, subStatus) =>
            {
                OnStatusChanged(status, subStatus, false);
            };
            // Params holds the progress float at index 0, the total size double at index 1 and a
            // size increment at index 2; increments accumulate from the 0 set in UpdatePrepare, so
            // 10 then 20 gives 30.
            _Updater.UpdateCommonEvent += common =>
            {
                Progress = (float)((object[])common.Params)[0];
                if (DownloadTotalSize != (double)((object[])common.Params)[1])
                {
                    DownloadTotalSize = (double)((object[])common.Params)[1];
                }

                CurrentDownloadSize += (double)((object[])common.Params)[2];

                OnCommonEvent(common);
            };

            _Updater.Start();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Recursively builds "relativePath:length:hash" lines, so with InstallPath "C:\G" the file
        /// "C:\G\bin\a.dll" of 100 bytes becomes "\bin\a.dll:100:" followed by its hash; only files
        /// inside subdirectories are listed, not files directly in the starting directory.
        /// </summary>
        private void GetFileInfoFromInstallPath(string directory, ref List<string> fileInfos, string withoutString = null)
        {
            try
            {
                var directories = Directory.GetDirectories(directory);

                foreach (var dirEach in directories)
                {
                    if (!string.IsNullOrEmpty(withoutString))
                    {
                        // The exclusion is a substring test on the full path, and the recursive
                        // call omits withoutString, so it applies only to the first level of
                        // subdirectories.
                        if (dirEach.Contains(withoutString))
                        {
                            continue;
                        }
                    }

                    var files = Directory.GetFiles(dirEach);
                    foreach (var eachFile in files)
                    {
                        FileInfo fileInfo = new FileInfo(eachFile);
                        var line = $"{eachFile.Replace(InstallPath ?? "", "")}:{fileInfo.Length}:{FilePatchHelper.MakeFileHash(eachFile)}";
                        fileInfos.Add(line);
                    }

                    GetFileInfoFromInstallPath(dirEach, ref fileInfos);
                }
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows, so one unreadable directory aborts the whole
                // listing.
                Logger.Instance.Error(e);
                throw;
            }
        }

        /// <summary>
        /// An update is needed when the global versions differ, when level updates are on and the
        /// local level is behind the total, or when the remote download index is ahead; for example
        /// local and remote version 12, total level 5 and local level 3 still need an update.
        /// </summary>
        protected override Task<bool> NeedsUpdate()
        {
            bool needsUpdate = false;
            var filePath = Path.Combine(InstallPath, $"VersionInfo_{Game.GameId}.ini");
            FileInfo versionInfoFile = new FileInfo(filePath);
            // A missing ini is created first; if that fails the method reports no update instead
            // of throwing.
            if (!versionInfoFile.Exists)
                if (!UpdateVersionInfoFile(new VersionInfoProperties()))
                    return Task.FromResult(false);

            InitializeVersionInfos();
            if (_RemoteGlobalVersion != _LocalGlobalVersion)
                needsUpdate = true;

            // Level progress only counts when the level update attribute "use" is "on"; a missing
            // map entry or key compares null against "on" and skips this check.
            if (Game.MapAttribute[GameInfoKind.LevelUpdateInfo]?.FirstOrDefault(x => x.Key == "use").Value == "on")
            {
                if (_LocalLevel > -1 && _TotalLevel > _LocalLevel)
                    needsUpdate = true;
            }

            if (Game.DownloadIndex > _DownloadIndex)
                needsUpdate = true;

            if (needsUpdate)
            {
                // Moving Ready/None to None signals that the installed game is no longer ready.
                if (Status == UpdaterStatus.Ready && SubStatus == UpdaterSubStatus.None)
                {
                    OnStatusChanged(UpdaterStatus.None, SubStatus, false);
                }

                // Playing stays allowed only while an Update is already running, which covers play
                // during a level update.
                if (CanStartGame && Status != UpdaterStatus.Update)
                {
                    CanStartGame = false;
                }
            }
            else
            {
                // Re-raises the current status so listeners refresh, and allows the game to start.
                OnStatusChanged(Status, SubStatus, false);
                CanStartGame = true;
            }

            return Task.FromResult(needsUpdate);
        }

        /// <summary>
        /// Each key is read twice; an empty value becomes 0, and a value that is not a number makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private void InitializeVersionInfos()
        {
            var filePath = Path.Combine(InstallPath, $"VersionInfo_{Game.GameId}.ini");
            _LocalLevel = IniHelper.ReadIniFile("VersionInfo", "LocalLevel", filePath) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "LocalLevel", filePath));
            _LocalGlobalVersion = IniHelper.ReadIniFile("VersionInfo", "GlobalVersion", filePath) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "GlobalVersion", filePath));
            _GlobalVersionCount = _RemoteGlobalVersion - _LocalGlobalVersion;
            _DownloadIndex = IniHelper.ReadIniFile("VersionInfo", "DownloadIndex", filePath) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "DownloadIndex", filePath));
            // A missing level map entry or "total" key gives null, which Convert.ToInt32 turns
            // into 0.
            _TotalLevel = Convert.ToInt32(Game.MapAttribute[GameInfoKind.LevelUpdateInfo]?.FirstOrDefault(x => x.Key == "total").Value);
        }

        /// <summary>
        /// Runs synchronously; it only ever sets NeedsLanguagePackageUpdate to true, never back to
        /// false.
        /// </summary>
        public override bool NeedsLanguagePackageUpdateAsync()
        {
            if (_Updater?.Mode == UpdateMode.FileCheck) //파일체크 마지막 판별에는 패스
                return false;

            if (Game.MapInfo[GameInfoKind.LanguagePakInfo] == null)
                return false;

            var filePath = Path.Combine(InstallPath, $"VersionInfo_{Game.GameId}.ini");
            var localLanguage = IniHelper.ReadIniFile("VersionInfo", "LanguagePackage", filePath) == string.Empty ? null : IniHelper.ReadIniFile("VersionInfo", "LanguagePackage", filePath);

            // A missing LanguagePackage key counts as a change, so a fresh install always reports
            // that a language update is needed.
            if (localLanguage == null || Game.SelectedLanguage.Code != localLanguage)
            {
                OnStatusChanged(UpdaterStatus.Update, UpdaterSubStatus.None, false);
                return NeedsLanguagePackageUpdate = true;
            }
            else
            {
                return false;
            }
        }
    }
}
