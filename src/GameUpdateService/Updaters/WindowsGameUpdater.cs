/*
 * Drives installation of a Windows game through a chain of callbacks. CheckGame and
 * CheckUpdateAsync decide from the registry whether the game is installed and set the install
 * status when it is not. InstallGameAsync forces the install status and calls
 * DownloadInstallerFiles, which creates a downloader through SetupDownloaderFactory and maps its
 * events onto status changes. When the download completes, the status moves to install/install and
 * ExecuteGameInstaller launches the setup program, while a polling thread watches the registry
 * until the game appears. Every transition goes through OnStatusChanged, which records the
 * previous pair and raises StatusChanged. Derived classes supply NeedsUpdate, UpdateGameAsync and
 * FileCheckGameAsync.
 */
using System.ComponentModel;
using GameUpdateService.Updaters.Utils;
using GameUpdateService.Updaters.SetupFileDownloader;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Models.Update;
using NCLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.Consts;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Exceptions;
using GameUpdateService.Models;
using Log = NCLog.Logger;

namespace GameUpdateService.Updaters
{
    public abstract class WindowsGameUpdater : GameUpdaterBase
    {
        /// <summary>
        /// Delay in milliseconds awaited once before CheckUpdateAsync inspects the registry and
        /// twice during InstallGameAsync.
        /// </summary>
        public const int DelayTime = 100;

        //////////////////////////////////////////////////////////////////////////
        // Constant variables

        /// <summary>
        /// Path for use when executing the installer
        /// </summary>
        protected string InstallerExecutionFilePath = "setup.exe";

        ///////////////////////////////////////////////////////////////////////
        // System variables

        private Thread _CheckGameInstallThread;
        private Process _InstallerProcess;

        /// <summary>
        /// Set by DownloadInstallerFiles and cleared when the download completes; pause, resume and
        /// cancel use null-conditional calls, so they do nothing when no download exists.
        /// </summary>
        protected ISetupFileDownloader _SetupFileDownloader = null;

        protected WindowsGameUpdater(Game game)
        {
            // The Game setter throws on null. Status and SubStatus are assigned directly, so
            // construction raises no StatusChanged event.
            this.Game = game;
            this.Status = UpdaterStatus.None;
            this.SubStatus = UpdaterSubStatus.None;
        }

        /// <summary>
        /// Check whether the game needs an update
        /// </summary>
        /// <returns></returns>
        protected abstract Task<bool> NeedsUpdate();

        //////////////////////////////////////////////////////////////////////////
        // Thread and process

        /// <summary>
        /// Execute installer
        /// </summary>
        /// <param name="fullDownloadUrlList"> Setup file list</param>
        protected void ExecuteGameInstaller(IList<string> fullDownloadUrlList)
        {
            // The installer runs only in the install/install pair, which MoveNextSubStatus
            // produces from SetupFileMoved while Status is install.
            if (this.Status != UpdaterStatus.install ||
                this.SubStatus != UpdaterSubStatus.install ||
                fullDownloadUrlList == null ||
                string.IsNullOrEmpty(this.InstallerExecutionFilePath))
            {
                return;
            }

            // Path.Combine throws ArgumentNullException if DownloadPath is null.
            string filePath = Path.Combine(this.DownloadPath, this.InstallerExecutionFilePath);

            var installerType = GameInstallHelper.DetectInstallerType(filePath);
            if (installerType == InstallerType.None)
            {
                // An unrecognized installer type is reported as ErrorOccured and nothing is
                // launched.
                this.OnStatusChanged(this.Status, UpdaterSubStatus.ErrorOccured);
                return;
            }

            //launch the downloaded setup.exe
            ProcessStartInfo psi = null;

            // AppLanguage must be set before this point. The silent InstallShield case ignores
            // these arguments and passes only /s.
            string installArgs = GameInstallHelper.EvaluateInstallerArgs(this.Game.InstallArgs, this.InstallingPath, this.AppLanguage.LCID, this.Game.GameId);

            switch (installerType)
            {
                case InstallerType.InstallShieldSilent:
                    try
                    {
                        GameInstallHelper.EvaluateInstallPathForIss(filePath, this.InstallingPath);
                        psi = new ProcessStartInfo(filePath, "/s")
                        {
                            UseShellExecute = false
                        };
                    }
                    catch (Exception e)
                    {
                        // A failure while preparing the silent install is logged and flagged as
                        // ErrorOccured; psi stays null, so the method returns at the null check
                        // below.
                        Logger.Instance.Error(e);
                        this.OnStatusChanged(this.Status, UpdaterSubStatus.ErrorOccured);
                        psi = null;
                    }
                    break;

                case InstallerType.InstallShieldNormalOrNSIS:
                    psi = new ProcessStartInfo(filePath, installArgs)
                    {
                        UseShellExecute = false
                    };
                    break;

                case InstallerType.MSI:
                    // For example, filePath C:\dl\game.msi with args X gives /i "C:\dl\game.msi"
                    // X; the quotes keep a path with spaces as one argument.
                    var msi = string.Concat("/i \"", filePath, "\" ", installArgs);
                    psi = new ProcessStartInfo("msiexec.exe", msi) { };
                    break;

                case InstallerType.None:
                default:
                    break;
            }

            if (psi == null)
            {
                return;
            }

            // The flag is cleared before launch so the polling thread started below keeps looping.
            this._StopCheckInstallCompleteThread = false;

            // EnableRaisingEvents must be true, or the Exited handler is never called.
            this._InstallerProcess = new Process
            {
                StartInfo = psi,
                EnableRaisingEvents = true
            };

            this._InstallerProcess.Exited += InstallerProcessExited;
            this._InstallerProcess.ErrorDataReceived += InstallerProcess_ErrorDataReceived;

            try
            {
                // A Win32Exception from Start, such as a missing or blocked file, is reported with
                // code 12 and ErrorOccured; any other exception propagates to the caller.
                this.IsInstallerRunning = this._InstallerProcess.Start();
            }
            catch (Win32Exception e)
            {
                OnErrorDataEvent(ErrorType.SetupFileError, "SetupFileProcessStartError", 12, filePath, e);
                this.OnStatusChanged(this.Status, UpdaterSubStatus.ErrorOccured);
                return;
            }

            // The registry polling runs on its own thread, so this method returns while the
            // installer is still running.
            CheckGameInstallThreadFunc();
        }

        protected void OnErrorDataEvent(ErrorType type, string errorType, int errorCode, string errorMessage = null, Exception innerException = null, UpdateErrorData updateErrorData = null)
        {
            // Every error is stamped with the current activity id, created on first use, and the
            // game id; a null message becomes an empty string.
            var args = new ErrorData
            {
                Type = type,
                ExceptionInfo = innerException,
                ActivityId = this.CurrentActivityId,
                GameId = this.Game.GameId,
                ErrorType = errorType,
                ErrorCode = errorCode,
                ErrorDetailMsg = errorMessage ?? string.Empty,
                UpdateErrorData = updateErrorData
            };

            OnErrorDataEvent(args);
        }

        /// <summary>
        /// Event handler to handle installer errors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstallerProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The handler logs, disposes the process and forces install/ErrorOccured;
            // MoveNextSubStatus then sees ErrorOccured and calls ResetStatus, ending at None/None.
            Logger.Instance.Info(e.Data);
            DisposeInstallProcess();
            this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.ErrorOccured);
            MoveNextSubStatus();
        }

        /// <summary>
        /// Event handler to handle installer executions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstallerProcessExited(object sender, EventArgs e)
        {
            // Completion itself is signalled by the polling thread, not here; this handler only
            // deletes setup files when the game is found installed, or flags an error and resets
            // when it is not.
            Logger.Instance.Info("InstallerProcessExited");
            //check whether the game installed successfully or not
            if (CheckInstalled())
            {
                //check whether the option of 'Delete temporary files after installation' is set.  
                if (this.IsDeleteFilesAfterInstallation)
                {
                    // The deletion runs in the background as fire-and-forget, so this handler goes
                    // on to dispose the process without waiting.
                    Task.Run(() =>
                    {
                        foreach (var downloadUrl in this.FullDownloadUrlList)
                        {
                            // The local name comes from the last URL segment; for example, a URL
                            // ending in /setup.exe maps to DownloadPath\setup.exe.
                            string fileName = Path.GetFileName(downloadUrl);
                            if (string.IsNullOrEmpty(this.DownloadPath) || string.IsNullOrEmpty(fileName))
                            {
                                continue;
                            }

                            string setUpFile = Path.Combine(this.DownloadPath, fileName);
                            if (File.Exists(setUpFile) == false)
                            {
                                continue;
                            }

                            bool isError = false;
                            try
                            {
                                File.Delete(setUpFile);
                            }
                            catch (UnauthorizedAccessException accessExcepton)
                            {
                                isError = true;
                                Logger.Instance.Error(accessExcepton);
                            }
                            catch (IOException ioException)
                            {
                                isError = true;
                                Logger.Instance.Error(ioException);
                            }
                            finally
                            {
                                // Each failed deletion is reported with code 26, and the loop goes
                                // on to the next file.
                                if (isError)
                                {
                                    this.OnErrorDataEvent(ErrorType.SetupFileError, "SetupFileProcessDeleteError",
                                        26);
                                }
                            }
                        }
                    });                    
                }
            }
            else
            {
                this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.ErrorOccured);
                MoveNextSubStatus();
            }

            // Disposal also sets the stop flag, so if the registry has not shown the game yet, the
            // polling thread exits after its current sleep.
            DisposeInstallProcess();
            this.IsInstallerRunning = false;
        }

        /// <summary>
        /// Resource cleanup of installation process
        /// </summary>
        private void DisposeInstallProcess()
        {
            if (this._InstallerProcess != null)
            {
                // Handlers are removed before Dispose and the field is set to null, so calling
                // this method a second time does nothing to the process.
                this._InstallerProcess.Exited -= InstallerProcessExited;
                this._InstallerProcess.ErrorDataReceived -= InstallerProcess_ErrorDataReceived;
                this._InstallerProcess.Dispose();
                this._InstallerProcess = null;
            }

            this._StopCheckInstallCompleteThread = true;
            // The thread reference is dropped without joining; the thread itself stops on the flag
            // set above.
            this._CheckGameInstallThread = null;
        }

        /// <summary>
        /// Update status when the update starts
        /// </summary>
        /// <param name="status"> Updater status</param>
        /// <param name="subStatus"> Updater sub status</param>
        /// <param name="isForce"> Prototype forced update</param>
        protected virtual void OnStatusChanged(UpdaterStatus status, UpdaterSubStatus subStatus,
            bool isForce = false)
        {
            // A request is dropped only when it equals the recorded previous pair, not the current
            // one; for example, with previous None/None and current install/None, a request for
            // None/None is dropped, while a repeated install/None goes through and sets the
            // previous pair to install/None.
            if (this.PreStatus == status && this.PreSubStatus == subStatus && !isForce)
            {
                return;
            }
            Logger.Instance.Debug($"GameId [{this.Game.GameId}] [({this.PreStatus} {this.PreSubStatus})] -> [({status}) ({subStatus})]");

            // A forced change skips that check and resets the previous pair to None, so the event
            // reports None as the previous state.
            if (isForce)
            {
                this.PreStatus = UpdaterStatus.None;
                this.PreSubStatus = UpdaterSubStatus.None;
            }
            else
            {
                this.PreStatus = this.Status;
                this.PreSubStatus = this.SubStatus;
            }

            this.Status = status;
            this.SubStatus = subStatus;

            var args = new StatusChangedArgs
            {
                ActivityId = this.CurrentActivityId,
                GameId = this.Game.GameId,
                Status = this.Status,
                SubStatus = this.SubStatus,
                PreviousStatus = this.PreStatus,
                PreviousSubStatus = this.PreSubStatus,
                Properties = this.PropertyBag.ToDictionary()
            };

            this.OnStatusChanged(args);
        }

        /// <summary>
        /// Check game installation
        /// </summary>
        /// <returns></returns>
        public override bool CheckInstalled()
        {
            // The lookup starts under the game id and region root; the out path it fills becomes
            // InstallPath, which is written through to Game.
            string registryPath = string.Empty;

            try
            {
                if (RegistryHelper.ExistsRegistry(this.Game.GameId,
                    this.Game.ServiceRegion.RegistryRoot, out registryPath) == false)
                {
                    if (Game.AlternativeRegistrySubKeys != null &&
                        Game.AlternativeRegistrySubKeys.Count > 0)
                    {
                        foreach (var key in Game.AlternativeRegistrySubKeys)
                        {
                            // Each alternative key is split into a parent path and a leaf name;
                            // for example, A\B\C is looked up as C under A\B.
                            var parentKey = Path.GetDirectoryName(key);
                            if (RegistryHelper.ExistsRegistry(Path.GetFileName(key),
                                parentKey, out registryPath) == false)
                            {
                                continue;
                            }

                            Log.Instance.Info("Found AlternativeRegistrySubKey - " + key);

                            // The first alternative key found is written under the game id; if
                            // that write fails, the method returns false without trying the
                            // remaining keys.
                            if (RegistryHelper.CreateInstalledGameToRegistry(this.Game.GameId,
                                this.Game.ServiceRegion.RegistryRoot, registryPath) == false)
                            {
                                Log.Instance.Info("Writing Registry failed - " + this.Game.GameId);
                                return false;
                            }

                            this.InstallPath = registryPath;
                            return true;
                        }
                    }

                    return false;
                }

                this.InstallPath = registryPath;
                return true;
            }
            catch (Exception e)
            {
                // Any exception is reported as RegistryInvalidAccessException and the method
                // returns false; registryPath may still be empty if the failure came before the
                // lookup filled it.
                var exception = new GameUpdaterException(this, e, "RegisteredGamePath " + registryPath);
                OnErrorDataEvent(ErrorType.NCLauncher, ErrorId.RegistryInvalidAccessException.ToString(), (int)ErrorId.RegistryInvalidAccessException, nameof(CheckInstalled), exception);
            }

            return false;
        }

        /// <summary>
        /// Shared with the polling thread: ExecuteGameInstaller clears it before launch, and
        /// DisposeInstallProcess sets it to end the loop.
        /// </summary>
        bool _StopCheckInstallCompleteThread;

        /// <summary>
        /// Thread function to check the completion of game installation
        /// </summary>
        private void CheckGameInstallThreadFunc()
        {
            _CheckGameInstallThread = new Thread(() =>
              {
                  while (true)
                  {
                      // The registry is checked before the stop flag, so a game that appears
                      // installed completes even if a stop was already requested; otherwise the
                      // check repeats every 2 seconds.
                      if (CheckInstalled())
                      {
                          CompleteGameInstallation();
                          return;
                      }
                      if (_StopCheckInstallCompleteThread)
                          break;

                      Thread.Sleep(2000);
                  }
              });

            _CheckGameInstallThread.Start();
        }

        /// <summary>
        /// Complete game installation
        /// </summary>
        private void CompleteGameInstallation()
        {
            // Runs on the polling thread. It keeps the current status, moves the sub-status to
            // InstallationComplete and then raises GameInstallCompleted.
            this.Progress = 0;

            this.OnStatusChanged(this.Status, UpdaterSubStatus.InstallationComplete);
            this.IsInstallerRunning = false;

            OnGameInstallCompleted(this.Game);
        }

        /// <summary>
        /// Move to the next task
        /// </summary>
        public override void MoveNextSubStatus()
        {
            // Idle and completed updaters have no next step, so nothing changes and no event is
            // raised.
            if (this.Status == UpdaterStatus.None || this.Status == UpdaterStatus.completed)
            {
                return;
            }

            int subIntValue = (int)this.SubStatus;

            switch (this.SubStatus)
            {
                case UpdaterSubStatus.SetupFileReady:
                case UpdaterSubStatus.Canceling:
                case UpdaterSubStatus.ErrorOccured:
                    // SetupFileReady, Canceling and ErrorOccured all end the current work by
                    // resetting to None/None.
                    this.ResetStatus();
                    return;
                    
                case UpdaterSubStatus.Error:
                    return;

                case UpdaterSubStatus.None:
                case UpdaterSubStatus.Ready:
                case UpdaterSubStatus.UpdateStarted:
                case UpdaterSubStatus.Downloading:
                    // This relies on the enum's numeric order: each of these four values advances
                    // to the value numerically one above it.
                    subIntValue++;
                    this.SubStatus = (UpdaterSubStatus)subIntValue;
                    break;

                case UpdaterSubStatus.SetupFileMoved:
                    // After the setup file is moved, an update ends at UpdateComplete, and
                    // anything else moves to the install sub-status that ExecuteGameInstaller
                    // requires.
                    this.SubStatus = (this.Status == UpdaterStatus.update ? UpdaterSubStatus.UpdateComplete : UpdaterSubStatus.install);
                    break;

                case UpdaterSubStatus.install:
                    this.SubStatus = UpdaterSubStatus.InstallationComplete;

                    switch (this.Status)
                    {
                        case UpdaterStatus.install:
                            this.Status = UpdaterStatus.update;
                            break;

                        case UpdaterStatus.update:
                            this.Status = UpdaterStatus.completed;
                            break;

                        case UpdaterStatus.fileRecovery:
                        case UpdaterStatus.fileValidation:
                            this.Status = UpdaterStatus.None;
                            break;

                        default:
                            // For any other status the method returns here with SubStatus already
                            // set to InstallationComplete and no StatusChanged raised.
                            return;
                    }
                    break;
            }

            // Status and SubStatus were assigned above, so OnStatusChanged copies these new values
            // into the previous pair, and the event reports the same pair as both previous and
            // current; sub-statuses not listed in the switch are re-sent unchanged.
            this.OnStatusChanged(this.Status, this.SubStatus);
        }

        /// <summary>
        /// Reset status
        /// </summary>
        public override void ResetStatus()
        {   
            // The change is forced so the deduplication in OnStatusChanged cannot drop it.
            this.OnStatusChanged(UpdaterStatus.None, UpdaterSubStatus.None, true);
            this.Progress = 0;
        }

        /// <summary>
        /// Check game update and installation status
        /// </summary>
        public override void CheckGame()
        {
            // Runs only while idle; it reports None/None, then install/None when the registry
            // shows the game is missing.
            if (this.Status != UpdaterStatus.None)
            {
                return;
            }
            this.OnStatusChanged(UpdaterStatus.None, UpdaterSubStatus.None);

            if (CheckInstalled() == false)
            {
                this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.None);
            }
        }

        /// <summary>
        /// Check update status
        /// </summary>
        /// <returns></returns>
        public override async Task<GameUpdateStatus> CheckUpdateAsync()
        {
            // While a local package is being installed, the check reports Busy without touching
            // the registry.
            if (this.Status == UpdaterStatus.InstallingLocalPackage)
            {
                return GameUpdateStatus.Busy;
            }

            await Task.Delay(DelayTime);

            var executeButtonType = GameUpdateStatus.Install;

            if (CheckInstalled())
            {
                executeButtonType = GameUpdateStatus.Play;

                // NeedsUpdate is always awaited first; the language package flag only matters when
                // NeedsUpdate returns false.
                if (await NeedsUpdate() || this.NeedsLanguagePackageUpdate)
                {
                    executeButtonType = GameUpdateStatus.Update;
                }
            }
            else
            {
                // When the game is missing, the status moves to install/None before Install is
                // returned.
                this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.None);
                return GameUpdateStatus.Install;
            }

            return executeButtonType;
        }

        /// <summary>
        /// Pause current operation
        /// </summary>
        /// <returns></returns>
        public override Task PauseCurrentActionAsync()
        {
            this.IsPreparingWork = true;
            this.ShowProgressIndicator = false;
            // Pausing calls Stop on the downloader, not Pause, and hides the progress indicator.
            _SetupFileDownloader?.Stop();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Resume current operation
        /// </summary>
        /// <returns></returns>
        public override Task ResumeCurrentActionAsync()
        {
            this.IsPreparingWork = true;
            // Resume is sent to the same downloader instance that Pause stopped.
            _SetupFileDownloader?.Resume();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Pause current operation
        /// </summary>
        /// <returns></returns>
        public override async Task StandbyGameAsync()
        {
            if (this.Status != UpdaterStatus.None)
            {
                // Active work is paused first; IsPreparingWork, which pausing set to true, is then
                // cleared.
                await PauseCurrentActionAsync();
                IsPreparingWork = false;
            }

            this.Progress = 0;

            // ignore flow control
            OnStatusChanged(UpdaterStatus.InstallingLocalPackage, this.SubStatus, true);
        }

        /// <summary>
        /// Cancel current operation
        /// </summary>
        /// <returns></returns>
        public override Task CancelCurrentActionAsync()
        {
            this.Progress = 0;
            // The status moves to None/Canceling before the downloader is stopped.
            this.OnStatusChanged(UpdaterStatus.None, UpdaterSubStatus.Canceling);
            
            _SetupFileDownloader?.Stop();

            ShowProgressIndicator = false;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Change state when game installation is completed 
        /// </summary>
        protected void TransitionFinishState()
        {
            // Two events are raised in order: InstallationComplete under the current status, then
            // completed/None, with CanStartGame already true before the second.
            this.ShowProgressIndicator = false;
            this.OnStatusChanged(this.Status, UpdaterSubStatus.InstallationComplete);
            this.CanStartGame = true;
            this.OnStatusChanged(UpdaterStatus.completed, UpdaterSubStatus.None);
        }

        /// <summary>
        /// Start game installation
        /// </summary>
        /// <returns></returns>
        public override async Task InstallGameAsync()
        {
            await Task.Delay(DelayTime);

            // Assigning the total raises ProgressChanged unless the value is unchanged.
            this.DownloadTotalSize = this.FileSizeBeforeInstallation;
            // The status must be install before DownloadInstallerFiles runs, because that method
            // returns immediately for any other status; forcing the change also bypasses
            // deduplication.
            this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.None, true);

            await Task.Delay(DelayTime);

            DownloadInstallerFiles();
        }

        /// <summary>
        /// Stat game work
        /// </summary>
        /// <param name="todoStatus"></param>
        /// <returns></returns>
        public override async Task RunGameWorkAsync(UpdaterStatus todoStatus)
        {
            // The retry panel is hidden before dispatch, so even an unsupported status, which then
            // throws ArgumentOutOfRangeException, still hides it.
            OnCommonEvent(new CommonEventArgs
            {
                What = CommonParameterType.HideRetryPanel
            });

            switch (todoStatus)
            {
                case UpdaterStatus.install:
                    await InstallGameAsync();
                    break;
                case UpdaterStatus.update:
                    await UpdateGameAsync();
                    break;
                case UpdaterStatus.fileValidation:
                    await FileCheckGameAsync();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(todoStatus), todoStatus, null);
            }
        }

        /// <summary>
        /// Download installer
        /// </summary>
        protected virtual void DownloadInstallerFiles()
        {
            if (this.Status != UpdaterStatus.install)
            {
                return;
            }

            var setupFilePath = Gaffeine.Controls.Helpers.FileHelper.GetInstallerTypeFileName(this.FullDownloadUrlList);
            // A URL list with no recognizable installer is reported as ErrorOccured, and no
            // downloader is created.
            if (setupFilePath == null)
            {
                this.OnStatusChanged(this.Status, UpdaterSubStatus.ErrorOccured);
                return;
            }

            this.InstallerExecutionFilePath = Path.GetFileName(setupFilePath);

            // A fresh downloader is created on each call; its handlers are attached after Init but
            // before Start, so every event raised from Start reaches them.
            _SetupFileDownloader = SetupDownloaderFactory.Creator(Game);
            _SetupFileDownloader.Init(FullDownloadUrlList, DownloadPath);

            _SetupFileDownloader.InstallStart += () =>
            {
                this.OnStatusChanged(UpdaterStatus.install, UpdaterSubStatus.Ready);
            };

            _SetupFileDownloader.InstallPrepare += (downloadSize) =>
            {
                // The downloader's size becomes the total before the status moves to Prepare.
                DownloadTotalSize = downloadSize;
                OnStatusChanged(this.Status, UpdaterSubStatus.Prepare);
            };

            _SetupFileDownloader.InstallStop += () =>
            {
                // A stop is forced to Error; MoveNextSubStatus leaves Error unchanged, so the
                // updater stays there until it is reset or restarted.
                OnStatusChanged(this.Status, UpdaterSubStatus.Error, true);
            };
            _SetupFileDownloader.InstallProgress += (progress, downloadSize) =>
            {
                // Each report sets CurrentDownloadSize, which raises ProgressChanged, then
                // Progress, which converts the integer progress to float.
                this.CurrentDownloadSize = downloadSize;
                Progress = progress;
            };

            _SetupFileDownloader.InstallError += (updateErrorData) =>
            {
                // The code here has already been passed through the HRESULT conversion in
                // SetupDownloaderBase.OnInstallError, which also stopped the download.
                OnErrorDataEvent(ErrorType.SetupFileError, "SetupFileDownloaderError", updateErrorData.ErrorCode, updateErrorData.DetailErrorMsg ,null, updateErrorData);
                Progress = 0;
                OnStatusChanged(this.Status, UpdaterSubStatus.ErrorOccured);
            };
            _SetupFileDownloader.InstallComplete += () =>
            {
                // Clearing the field first keeps later pause or cancel calls from reaching the
                // finished downloader; SetupFileMoved then advances to install/install, which
                // ExecuteGameInstaller requires before it launches the installer.
                _SetupFileDownloader = null;
                OnStatusChanged(this.Status, UpdaterSubStatus.SetupFileMoved);
                MoveNextSubStatus();
                ExecuteGameInstaller(this.FullDownloadUrlList);
            };
            _SetupFileDownloader.Start();
        }

        protected void InitializeUpdateCondition()
        {
            // Clears the preparing flag, the progress value and the language package flag, so a
            // new update check starts without them.
            this.IsPreparingWork = false;
            this.Progress = 0;
            this.NeedsLanguagePackageUpdate = false;
        }
    }
}
