/*
 * Runs a level-staged update on top of the direct updater. The installed level comes from the
 * per-game VersionInfo ini, files at or below that level count as up to date, and pending files
 * download one level at a time in ascending level order. CalcTotalDownloadSize fills the total and
 * first-level byte counts that DownloadUpdateFilesAsync turns into the percentage it reports
 * before downloading. Each finished level is written back through UpdateVersionInfoFile, which
 * also reloads _LocalLevel, so later iterations and later runs see the new level. On completion
 * both stored levels are set to the total level.
 */
namespace GameUpdateService.Updaters.US4Updater
{
    using Gaffeine.Controls.Helpers;
    using Gaffeine.Data;
    using Gaffeine.Data.Enums;
    using Gaffeine.Data.Models.Update;
    using GameUpdateService.Helpers;
    using GameUpdateService.Updaters.Abstraction;
    using NCLog;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    internal class US4LevelUpdate : US4DirectUpdate
    {
        #region Fields

        /// <summary>
        /// 최우선 패치 사이즈
        /// </summary>
        private long _FirstLevelSize;

        #endregion Fields

        #region Methods

        protected override async Task StartUpdateAsync()
        {
            var localLevelFile = System.IO.Path.Combine(_InstallPath, $"VersionInfo_{_Game.GameId}.ini"); //현재 단계
            // Rereads the level here instead of using the value cached at Init; an empty read
            // means no level yet (0), while a non-numeric value makes Convert.ToInt32 throw.
            _LocalLevel = IniHelper.ReadIniFile("VersionInfo", "LocalLevel", localLevelFile) == string.Empty ? 0 : Convert.ToInt32(IniHelper.ReadIniFile("VersionInfo", "LocalLevel", localLevelFile));
            RecoverCheckingPercentage = 0;

            await base.StartUpdateAsync();
        }

        /// <summary>
        /// Always reports success, with no extra work after an update cycle.
        /// </summary>
        protected override async Task<bool> AfterUpdateCycleAsync()
        {
            return true;
        }

        /// <summary>
        /// Adds each file's patch size to _DownloadTotalSize and, for level-1 files, also to
        /// _FirstLevelSize; a file with no NewPatchInfoMap entry adds to neither. Example: patches
        /// of 300 (level 1), 500 (level 2) and 200 (level 1) give a first-level size of 500 and add
        /// 1000 to the total.
        /// </summary>
        protected override void CalcTotalDownloadSize()
        {
            var fileInfoMapList = _PatchInfo.NewFileInfoMap.GetList();

            _FirstLevelSize = 0;

            foreach (var fInfo in fileInfoMapList)
            {
                //패치 파일을 찾는다.
                if (_PatchInfo.NewPatchInfoMap.Find(fInfo.Key, out var pInfo) == FileInfoMapError.None)
                {
                    _DownloadTotalSize += pInfo.FileSize;

                    if (fInfo.Value.FileLevel == 1) //fileInfoMap의 Level이 1일 경우 FirstLevelSize에 add
                    {
                        _FirstLevelSize += pInfo.FileSize;
                    }
                }
            }
        }

        /// <summary>
        /// 업데이트해야 할 파일과 리모트에 있는 파일을 비교
        /// </summary>
        protected override void OnEqualFileDetected(PatchInfo patchInfo)
        {
            // A file that already matches still counts as downloaded, so skipping it moves
            // progress forward against _DownloadTotalSize.
            _CurrentDownloadSize += patchInfo.FileSize;
        }

        /// <summary>
        /// Example: with _LocalLevel 2, files of level 1 or 2 return true without any comparison,
        /// while a level-3 file goes to the base check.
        /// </summary>
        protected override bool IsUpToDate(FileInfo fInfo)
        {
            // 로컬 레벨은 항상 파일 레벨보다 같거나 커야하며, 단계에 포함된 데이터는 바이패스처리 한다.
            if (_LocalLevel >= fInfo.FileLevel)
            {
                return true;
            }

            return base.IsUpToDate(fInfo);
        }

        protected override async Task<bool> DownloadUpdateFilesAsync(string localPatchFolderPath)
        {
            try
            {
                // No patch information means there is nothing to download, which counts as
                // success.
                if (_PatchInfo == null)
                {
                    return true;
                }

                // Keys are levels, so ascending order downloads lower levels before higher ones.
                var patchlist = _PatchInfo.UpdateInfoMap.OrderBy(x => x.Key);

                // A zero total would divide by zero below, so the event carries false and 0
                // instead of a ratio.
                if (_DownloadTotalSize == 0)
                {
                    OnUpdateCommonEvent(new CommonEventArgs { GameId = _Game.GameId, What = CommonParameterType.UsingLevelUpdaterPercentage, Params = new object[] { false, 0 } });
                }
                else
                {
                    // Level 1's share of the total, scaled to 80 and truncated: a first-level size
                    // of 500 out of 2000 gives 0.25 × 80 = 20.
                    var rate = (Convert.ToDouble(_FirstLevelSize) / Convert.ToDouble(_DownloadTotalSize) * 80d);
                    OnUpdateCommonEvent(new CommonEventArgs { GameId = _Game.GameId, What = CommonParameterType.UsingLevelUpdaterPercentage, Params = new object[] { true, Math.Truncate(rate) } });
                }

                foreach (var updateInfo in patchlist)
                {
                    if (_CancellationTokenSource.IsCancellationRequested)
                    {
                        return false;
                    }

                    //update 파일이 없으면 넘어간다.
                    if (updateInfo.Value.Any() == false)
                    {
                        continue;
                    }

                    //단계가 바뀌었을때만 VerionInfo를 갱신한다.
                    if (updateInfo.Key != _LocalLevel)
                    {
                        // A failed ini write ends the whole download with false.
                        if (UpdateVersionInfoFile(new VersionInfoProperties { DownloadLevel = updateInfo.Key.ToString() }) == false)
                        {
                            return false;
                        }
                    }

                    // Past level 1, or once more bytes than the level-1 size have been received,
                    // the file info map for the remote global version is copied and a sub-status
                    // event raised; this repeats on every level that qualifies.
                    if (updateInfo.Key > 1 || _CurrentDownloadSize > _FirstLevelSize)
                    {
                        // 단계가 바뀌거나 퍼스트 사이즈 이상 받았을때 버전파일 갱신
                        CopyFileInfoMap(_RemoteGlobalVersion);
                        OnUpdateCommonEvent(new CommonEventArgs { What = CommonParameterType.UpdaterSubStatus });
                    }

                    // 로컬레벨이 total을 넘어서기 전에는 단계만 갱신하고 파일을 받지 않는다.
                    if (_LocalLevel >= _TotalLevel || updateInfo.Key > _LocalLevel)
                    {
                        await this.ParallelDownload(localPatchFolderPath, updateInfo.Value);

                        // #1 처음 받는 단계가 1일 경우 Repair를 검사한다. & 실행 중에 Total Size 변경됨
                        // #2 복원 검사는 1레벨일때 시작할때만 해야하기 때문에 시작시 LocalLevel이 0일때 1단계만 검사
                        try
                        {
                            // Runs only for level 1 when no level was recorded (_LocalLevel 0), so
                            // the repair pass happens once, before level 1 is written.
                            if (updateInfo.Key == 1 && _LocalLevel == 0)
                            {
                                // The sizes are saved before the repair and restored after it, so
                                // progress keeps the download totals rather than whatever the
                                // repair leaves in them.
                                var currentSize = _CurrentDownloadSize;
                                var totalSize = _DownloadTotalSize;

                                if (await this.ExecuteRepairProcess() == false)
                                {
                                    return false;
                                }

                                // 한번 복원 작업을 진행하면 현재 받을 파일 수가 늘어난다.
                                this._DownloadTotalSize = totalSize;
                                this._CurrentDownloadSize = currentSize;
                                // Re-announces the restored total to UpdatePrepare listeners.
                                this.OnUpdatePrepare(this._DownloadTotalSize);
                                this.OnUpdateCommonEvent(
                                    new CommonEventArgs { What = CommonParameterType.UpdaterSubStatus });
                                Logger.Instance.Debug($"TOTAL : {this._DownloadTotalSize}, FIRST : {this._FirstLevelSize}");
                            }

                            if (_CancellationTokenSource.IsCancellationRequested)
                            {
                                return false;
                            }

                            // Records the finished level; UpdateVersionInfoFile then rereads the
                            // ini, so _LocalLevel equals this key for the remaining iterations.
                            if (UpdateVersionInfoFile(new VersionInfoProperties { LocalLevel = updateInfo.Key.ToString() }) == false)
                            {
                                return false;
                            }
                        }
                        catch (OperationCanceledException oce)
                        {
                            // Cancellation inside the level step returns false without an error
                            // event.
                            Logger.Instance.Error(oce);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Error(ex);
                            // Any other failure in the repair or level-record step is reported as
                            // BackupFileCheckError, and OnUpdateError calls Stop first.
                            OnUpdateError(new UpdateErrorData() { ErrorException = ex, ErrorCode = (int)NCUpdaterError.BackupFileCheckError, DetailErrorMsg = NCUpdaterError.BackupFileCheckError.ToString() });
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Logger.Instance.Error(operationCanceledException);
                return false;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
                // Failures outside the level step, including those from ParallelDownload, are
                // reported as DownloadFileError with detail "DU".
                OnUpdateError(new UpdateErrorData() { ErrorException = exception, ErrorCode = (int)NCUpdaterError.DownloadFileError, DetailErrorMsg = "DU" });
                return false;
            }
        }

        protected override void OnUpdateComplete()
        {
            // Writes the total level to both keys, marking every level installed and downloaded,
            // before the base completion runs.
            UpdateVersionInfoFile(new VersionInfoProperties
            {
                LocalLevel = _TotalLevel.ToString(),
                DownloadLevel = _TotalLevel.ToString(),
            });

            base.OnUpdateComplete();
        }

        #endregion Methods
    }
}
