/*
 * Updates a game one global version at a time. For a step from an old version to the next,
 * ParseFileInfoMapAsync downloads and unpacks the old and new file info maps and the patch info
 * map into a $Patch$ subfolder and loads both file maps. MakePatchInfoAsync then turns the patch
 * entries into download items. Plain entries become whole-file downloads and HalfOfGarlic entries
 * become changed-file downloads through a matching .dlt entry, all under DefaultUpdaterLevelKey.
 * Preparation progress is split evenly across the global versions still to apply, and completion
 * records the new version, resets DownloadIndex and deletes $Patch$.
 */
namespace GameUpdateService.Updaters.US4Updater
{
    using Gaffeine.Controls.Helpers;
    using Gaffeine.Data;
    using Gaffeine.Data.Enums;
    using Gaffeine.Data.Models;
    using Gaffeine.Data.Models.Update;
    using GameUpdateService.Helpers;
    using GameUpdateService.Updaters.Abstraction;
    using GameUpdateService.Updaters.US4Updater.US4UpdateMode;
    using NCLog;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    internal class US4SequentialUpdate : US4UpdateModeBase
    {
        #region Methods

        protected override async Task StartUpdateAsync()
        {
            await base.StartUpdateAsync();
        }

        /// <summary>
        /// Loads the patch file info for the version index, then builds the removed and update
        /// lists on a thread-pool task; a captured local carries the result out of the lambda.
        /// </summary>
        protected override async Task<bool> MakePatchInfoAsync(int versionIndex, CancellationToken token)
        {
            bool result = true;

            if (!LoadPatchFileInfo(versionIndex))
            {
                return false;
            }

            // StartNew runs a synchronous lambda here, so awaiting it waits until both builders
            // have finished and result is set before it is returned.
            await Task.Factory.StartNew(() =>
            {
                MakeRemovedPatchInfo(_PatchInfo);
                result = MakeUpdatePatchFileList(_PatchInfo, token);
            });

            return result;
        }

        /// <summary>
        /// Walks every entry of the new patch map, raising a progress event and, unless the entry
        /// is skipped, adding one UpdateFileInfo for it. A needed map entry that is missing reports
        /// an error and returns false. Cancellation or any exception stops the update.
        /// </summary>
        private bool MakeUpdatePatchFileList(UpdateInfo patchInfo, CancellationToken token)
        {
            try
            {
                // count is 1 only when this patch is the version directly after the local one;
                // only then are up-to-date files dropped.
                var count = patchInfo.NewGlobalVersion - LocalGlobalVersion;
                var patchInfoMap = patchInfo?.NewPatchInfoMap;

                if (patchInfoMap == null)
                {
                    return false;
                }

                var i = 0;
                var patchInfoMapList = patchInfoMap.GetList();
                var progressPortion = 1.0 / this._GlobalVersionCount; // 전체 패치 진행률 중 1개 글로벌 버전 추가 시 나타나는 비중
                // Example: local 10 and remote 14 give _GlobalVersionCount 4 and a portion of
                // 0.25. For the patch to 12, 4 − (14 − 12 + 1) = 1 version is done, so previous
                // progress is 0.25 × PreparationPercentage.
                var previousVersionProgress = (double)(_GlobalVersionCount - (_RemoteGlobalVersion - patchInfo.NewGlobalVersion + 1)) / this._GlobalVersionCount * PreparationPercentage; // 이전 에피소드의 진행 비율

                while (i < patchInfoMapList.Count)
                {
                    if (token.IsCancellationRequested)
                    {
                        // The exception reaches the OperationCanceledException handler below,
                        // which raises UpdateStop and returns false.
                        token.ThrowIfCancellationRequested();
                    }

                    PatchInfo pInfo = patchInfoMapList[i].Value;
                    // Adds this version's share for the entries done so far. Continuing the
                    // example with 200 entries and i = 99, (100 / 200) × PreparationPercentage ×
                    // 0.25 is added, for 0.375 × PreparationPercentage overall.
                    var currentVersionProgress = (Convert.ToDouble(i) + 1) / Convert.ToDouble(patchInfoMapList.Count) * PreparationPercentage * progressPortion + previousVersionProgress;

                    // Files excluded by the language package list are skipped before the progress
                    // event, so they add neither progress nor download items.
                    if (_NeedsLanguagePackageUpdate && _LanguagePackageUpdateFiles != null &&
                        _LanguagePackageUpdateFiles.ExcludingFiles.Exists(pInfo.FileName))
                    {
                        i++;
                        continue;
                    }

                    // Progress is truncated to a whole number and sent as a float.
                    OnUpdateCommonEvent(new CommonEventArgs { What = CommonParameterType.UpdatingPrepareProgress, Params = new object[] { (float)Math.Truncate(currentVersionProgress) } });

                    // Plain entries are whole files fetched directly; entries of any type other
                    // than the two handled here produce no item.
                    if (pInfo.UpdateType == UpdateFileLevel.Plain)
                    {
                        //업데이트를 추가한다.
                        var key = patchInfoMapList[i].Key;

                        // Every patch entry needs a file info entry; a missing one reports
                        // MakePatchInfoError and abandons the list.
                        if (patchInfo.NewFileInfoMap.Find(key, out var fileInfo) != FileInfoMapError.None)
                        {
                            OnUpdateError(new UpdateErrorData() { ErrorCode = (int)NCUpdaterError.MakePatchInfoError, DetailErrorMsg = $"MS_{key}" });
                            return false;
                        }

                        // 현재 버전과 바로 직전 글로벌 버전이 같고, 최우선 패치 와 같은 파일들은 제거한다.
                        if (count == 1 && IsUpToDate(fileInfo))
                        {
                            i++;
                            continue;
                        }

                        UpdateFileInfo uFileInfo = new UpdateFileInfo(fileInfo, pInfo, UpdateFileType.Direct, _RepositoryAddress, _Game.GameId, this._PatchInfo.NewGlobalVersion);
                        // Every item goes into the single DefaultUpdaterLevelKey bucket.
                        patchInfo.UpdateInfoMap[DefaultUpdaterLevelKey].Add(uFileInfo);
                    }
                    else if (pInfo.UpdateType == UpdateFileLevel.HalfOfGarlic)
                    {
                        // HalfOfGarlic entries download through a delta entry stored under the
                        // same key with .dlt appended, and that entry must exist in the same patch
                        // map.
                        var pInfoKey = patchInfoMapList[i].Key + ".dlt";

                        if (patchInfoMap.Find(pInfoKey, out var newPInfo) != FileInfoMapError.None)
                        {
                            OnUpdateError(new UpdateErrorData() { ErrorCode = (int)NCUpdaterError.MakePatchInfoError, DetailErrorMsg = $"MF2_{pInfoKey}" });
                            return false;
                        }

                        var fInfoKey = patchInfoMapList[i].Key;

                        if (patchInfo.NewFileInfoMap.Find(fInfoKey, out var fileInfo) != FileInfoMapError.None)
                        {
                            OnUpdateError(new UpdateErrorData() { ErrorCode = (int)NCUpdaterError.MakePatchInfoError, DetailErrorMsg = $"MF3_{fInfoKey}" });
                            return false;
                        }

                        // 현재 버전과 바로 직전 글로벌 버전이 같고, 최우선 패치 와 같은 파일들은 제거한다.
                        if (count == 1 && IsUpToDate(fileInfo))
                        {
                            i++;
                            continue;
                        }

                        // The item pairs the file's target info with the delta patch entry and is
                        // marked Changed instead of Direct.
                        UpdateFileInfo uFileInfo = new UpdateFileInfo(fileInfo, newPInfo, UpdateFileType.Changed, _RepositoryAddress, _Game.GameId, this._PatchInfo.NewGlobalVersion);
                        patchInfo.UpdateInfoMap[DefaultUpdaterLevelKey].Add(uFileInfo);
                    }

                    i++;
                }
            }
            catch (OperationCanceledException oce)
            {
                Logger.Instance.Error(oce);
                // Cancellation raises UpdateStop, while other exceptions call Stop without an
                // error event; both return false.
                OnUpdateStop();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                Stop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the URLs and local paths for the step from oldGlobalVersion to the next version,
        /// then fetches three zipped maps in order, returning false on a failed download or on
        /// cancellation between steps. Example: from 11, the old map comes from
        /// .../11/Patch/FileInfoMap_{GameId}_11.dat.zip, and the new map and patch info come from
        /// .../12/Patch/.
        /// </summary>
        protected override async Task<bool> ParseFileInfoMapAsync(int oldGlobalVersion)
        {
            var newglobalVersion = oldGlobalVersion + 1;

            var previousPatchUrl = $"http://{_RepositoryAddress}/{_Game.GameId}/{oldGlobalVersion}/Patch/";
            var patchUrl = $"http://{_RepositoryAddress}/{_Game.GameId}/{newglobalVersion}/Patch/";

            // Previous
            var remoteFileInfoMapUrl = $"{previousPatchUrl}FileInfoMap_{_Game.GameId}_{oldGlobalVersion}.dat.zip";

            // Latest
            var newFileUrl = $"{patchUrl}FileInfoMap_{_Game.GameId}_{newglobalVersion}.dat.zip";

            // All three files go in the folder for the new version, so version 11's old map is
            // stored beside version 12's files.
            var remotePatchFolderName = $"{_InstallPath}\\$Patch$\\{newglobalVersion}\\";
            var remoteOldFileInfoMapName = $"{remotePatchFolderName}FileInfoMap_{_Game.GameId}_{oldGlobalVersion}.dat";
            var remoteFileInfoMapName = $"{remotePatchFolderName}FileInfoMap_{_Game.GameId}_{newglobalVersion}.dat";

            var patchUrlName = $"{patchUrl}PatchFileInfo_{_Game.GameId}_{newglobalVersion}.dat.zip";
            var remotePatchInfoMapName = $"{remotePatchFolderName}PatchFileInfo_{_Game.GameId}_{newglobalVersion}.dat";

            // Step 1. download previous file info map.
            if (!await DownloadMapFileAsync(remoteFileInfoMapUrl, $"{remoteOldFileInfoMapName}.zip"))
            {
                return false;
            }

            // A copy left hidden by an earlier run is reset to Normal before the archive is
            // unpacked over it, and the unpacked file is hidden again afterwards; the next two
            // maps follow the same pattern.
            if (File.Exists(remoteOldFileInfoMapName))
            {
                File.SetAttributes(remoteOldFileInfoMapName, FileAttributes.Normal);
            }

            await Task.Run(() =>
            {
                this.DeCompressFiles($"{remoteOldFileInfoMapName}.zip", $"{remoteOldFileInfoMapName}", true);
            });

            File.SetAttributes(remoteOldFileInfoMapName, FileAttributes.Hidden);

            if (this._CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            // Step 2. download latest file info map.
            if (!await DownloadMapFileAsync(newFileUrl, $"{remoteFileInfoMapName}.zip"))
            {
                return false;
            }

            if (File.Exists(remoteFileInfoMapName))
            {
                File.SetAttributes(remoteFileInfoMapName, FileAttributes.Normal);
            }

            await Task.Run(() =>
            {
                this.DeCompressFiles($"{remoteFileInfoMapName}.zip", $"{remoteFileInfoMapName}", true);
            });

            File.SetAttributes(remoteFileInfoMapName, FileAttributes.Hidden);

            if (this._CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            // Step 3. download patch info map
            if (!await DownloadMapFileAsync(patchUrlName, $"{remotePatchInfoMapName}.zip"))
            {
                return false;
            }

            if (File.Exists(remotePatchInfoMapName))
            {
                File.SetAttributes(remotePatchInfoMapName, FileAttributes.Normal);
            }

            await Task.Run(() =>
            {
                this.DeCompressFiles($"{remotePatchInfoMapName}.zip", $"{remotePatchInfoMapName}", true);
            });

            File.SetAttributes(remotePatchInfoMapName, FileAttributes.Hidden);

            if (this._CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            // Only the two file info maps are read here. A read failure reports
            // ReadFileInfoMapError, which also stops the updater.
            if (await _FileInfoData.ReadFileInfoMap(remoteOldFileInfoMapName, remoteFileInfoMapName) == false)
            {
                OnUpdateError(new UpdateErrorData() { ErrorCode = (int)NCUpdaterError.ReadFileInfoMapError, DetailErrorMsg = $"ER_{remoteFileInfoMapName}" });
                return false;
            }

            return true;
        }

        protected override void OnUpdateComplete()
        {
            // Copies the file info map for the remote version and records that version as
            // installed, with DownloadIndex back at 0, before the $Patch$ tree is removed.
            CopyFileInfoMap(_RemoteGlobalVersion);
            UpdateVersionInfoFile(new VersionInfoProperties { GlobalVersion = _RemoteGlobalVersion.ToString(), DownloadIndex = "0" });
            DirectoryHelper.DeleteDirectory(_InstallPath + "\\$Patch$");

            base.OnUpdateComplete();
        }

        #endregion Methods
    }
}
