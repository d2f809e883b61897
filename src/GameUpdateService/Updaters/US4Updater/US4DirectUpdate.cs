/*
 * Runs one update cycle that moves the install up by a single global version. StartUpdateAsync
 * sets one version step and sets the local version to one below the remote version before handing
 * over to the base class. ParseFileInfoMapAsync downloads and unzips the FileInfoMap and
 * PatchFileInfo files for the next version into a $Patch$ folder, then loads the FileInfoMap.
 * MakeUpdatePatchFileList compares every listed file using a fixed pool of workers that share one
 * queue, and it groups the files that need updating by level in UpdateInfoMap. On completion the
 * file map is copied, the version info file is rewritten, and $Patch$ is deleted.
 */
using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Updaters.US4Updater.US4UpdateMode;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace GameUpdateService.Updaters.US4Updater
{
    internal class US4DirectUpdate : US4UpdateModeBase
    {
        protected override async Task StartUpdateAsync()
        {
            // Only one version step is processed per run.
            _GlobalVersionCount = 1;

            // LocalGlobalVersion = 8282
            // RemoteGlobalVersion = 8283
            // 원격 버전 정보에선 로컬 버전으로 증가함
            LocalGlobalVersion = _RemoteGlobalVersion - 1;
            await base.StartUpdateAsync();
        }
        protected override async Task<bool> MakePatchInfoAsync(int versionIndex, CancellationToken token)
        {
            // If the patch info for this version cannot be loaded, no file list is built.
            if (LoadPatchFileInfo(versionIndex) == false)
            {
                return false;
            }

            try
            {
                return await MakeUpdatePatchFileList(_PatchInfo, token);
            }
            catch (OperationCanceledException e)
            {
                NCLog.Logger.Instance.Error(e);
                return false;
            }
            catch (Exception e)
            {
                NCLog.Logger.Instance.Error(e);
                return false;
            }
        }
        protected async Task<bool> MakeUpdatePatchFileList(UpdateInfo patchInfo, CancellationToken token)
        {
            // A fixed number of worker tasks drain one shared queue, so each file is examined by
            // exactly one worker.
            Task[] pTasks = new Task[MAX_MAKE_UPDATE_LIST_TASK_SIZE];

            var newFileInfoList = patchInfo.NewFileInfoMap.GetList();
            try
            {
                // A null file list returns false without raising an error event.
                if (newFileInfoList == null) return false;
                // This byte total is used only as a parameter of the progress event.
                long checkTotalSize = newFileInfoList.Sum((x) => x.Value.FileSize);

                ConcurrentQueue<KeyValuePair<string, FileInfo>> fileInfoQueue = new ConcurrentQueue<KeyValuePair<string, FileInfo>>(newFileInfoList);
                Object locker = new object();
                for (var index = 0; index < MAX_MAKE_UPDATE_LIST_TASK_SIZE; index++)
                {
                    pTasks[index] = Task.Run(() =>
                    {
                        // Count can drop to zero between this check and TryDequeue when another
                        // worker takes the last item, so a failed dequeue ends the worker.
                        while (0 < fileInfoQueue.Count)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            if (fileInfoQueue.TryDequeue(out var fileInfoKeyValue) == false)
                            {
                                break;
                            }

                            FileInfo fileInfo = fileInfoKeyValue.Value;
                            if (_NeedsLanguagePackageUpdate)
                            {
                                // Files excluded by the language package are skipped, but they
                                // still count as processed in the progress ratio.
                                if (_LanguagePackageUpdateFiles?.ExcludingFiles.Exists(fileInfo.FileName) == true)
                                    continue;
                            }

                            // Level 0 is grouped with level 1, so UpdateInfoMap never has a key of
                            // 0.
                            var compareLevel = fileInfo.FileLevel == 0 ? 1 : fileInfo.FileLevel;
                            bool addpatchList = true;
                            // A file with no patch entry raises an error event. The worker then
                            // stops only if the token has already been cancelled.
                            if (patchInfo.NewPatchInfoMap.Find(fileInfo.FileName, out var newPatchInfo) != FileInfoMapError.None)
                            {
                                OnUpdateError(new UpdateErrorData()
                                {
                                    ErrorCode = (int)UpdateErrorCode.Patch_OutOfDiskCapacity,
                                    DetailErrorMsg = $"MF_{fileInfo.FileName}"
                                });

                                token.ThrowIfCancellationRequested();
                            }

                            // The count of dequeued items is scaled to PreparationPercentage. For
                            // example, 100 files with 40 left and a preparation share of 30 gives
                            // 60/100 × 30 = 18.
                            double fileCheckProgress = (Convert.ToDouble(newFileInfoList.Count - fileInfoQueue.Count) / Convert.ToDouble(newFileInfoList.Count)) * PreparationPercentage;
                            OnUpdateCommonEvent(new Gaffeine.Data.CommonEventArgs()
                            {
                                What = CommonParameterType.MakePatch_PatchFileProgress,
                                Params = new object[]
                                {
                                    (float)Math.Truncate(fileCheckProgress), (double)checkTotalSize, (double)fileInfo.FileSize
                                }
                            });

                            // An up-to-date file is left out of the list, and subclasses are told
                            // through OnEqualFileDetected.
                            if (IsUpToDate(fileInfo))
                            {
                                addpatchList = false;
                                OnEqualFileDetected(newPatchInfo);
                            }

                            if (addpatchList)
                            {
                                // The lock covers only the creation of a level's list, so two
                                // workers cannot both add the same key.
                                lock (locker)
                                {
                                    if (patchInfo.UpdateInfoMap.ContainsKey(compareLevel) == false)
                                    {
                                        patchInfo.UpdateInfoMap.Add(compareLevel, new List<UpdateFileInfo>());
                                    }
                                }

                                var updateFileInfo = new UpdateFileInfo(fileInfo, newPatchInfo, UpdateFileType.Default, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                                patchInfo.UpdateInfoMap[compareLevel].Add(updateFileInfo);
                            }
                        }
                    });
                }
            }
            catch (OperationCanceledException e)
            {
                NCLog.Logger.Instance.Error(e);
                OnUpdateStop();
                return false;
            }
            catch (Exception e)
            {
                NCLog.Logger.Instance.Error(e);
                Stop();
                return false;
            }

            // The method returns true only after every worker has drained the queue.
            await Task.WhenAll(pTasks);

            return true;
        }
        /// <summary>
        /// This hook lets subclasses act on files that need no update, and here it does nothing.
        /// </summary>
        protected virtual void OnEqualFileDetected(PatchInfo patchInfo)
        {
            // Do Nothing...
        }
        protected override async Task<bool> ParseFileInfoMapAsync(int oldGlobalVersion)
        {
            // Maps are fetched for the version after oldGlobalVersion. For example, 41 fetches the
            // files for 42 into "$Patch$\42\".
            int remoteVersion = oldGlobalVersion + 1;

            // FileInfoMap, PatchFileInfo
            string fileInfoUrl = string.Format("http://{0}/{1}/{2}/Patch/", _RepositoryAddress, _Game.GameId, remoteVersion);
            string remoteFileInfoMap = $"{fileInfoUrl}FileInfoMap_{_Game.GameId}_{remoteVersion}.dat.zip";
            string localFileInfoMapFileDir = $"{_InstallPath}\\$Patch$\\{remoteVersion}\\";
            string remoteFileInfoMapName = $"{localFileInfoMapFileDir}FileInfoMap_{_Game.GameId}_{remoteVersion}.dat";


            string patchUrl = $"{fileInfoUrl}PatchFileInfo_{_Game.GameId}_{remoteVersion}.dat.zip";
            string remotePatchInfoMapName = $"{localFileInfoMapFileDir}PatchFileInfo_{_Game.GameId}_{remoteVersion}.dat";

            // Download FileInfoMap
            if (await DownloadMapFileAsync(remoteFileInfoMap, $"{remoteFileInfoMapName}.zip") == false)
            {
                return false;
            }

            // The attribute is reset to Normal so the extracted file can replace a copy that an
            // earlier run left hidden. After extraction it is hidden again.
            if (System.IO.File.Exists(remoteFileInfoMapName))
            {
                System.IO.File.SetAttributes(remoteFileInfoMapName, System.IO.FileAttributes.Normal);
            }
            await Task.Run(() =>
            {
                DeCompressFiles($"{remoteFileInfoMapName}.zip", remoteFileInfoMapName, true);
            });
            
            System.IO.File.SetAttributes(remoteFileInfoMapName, System.IO.FileAttributes.Hidden);

            // Cancellation is checked between the two downloads and returns false without raising
            // an event.
            if (_CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            if (await DownloadMapFileAsync(patchUrl, $"{remotePatchInfoMapName}.zip") == false)
            {
                return false;
            }

            if (System.IO.File.Exists(remotePatchInfoMapName))
            {
                System.IO.File.SetAttributes(remotePatchInfoMapName, System.IO.FileAttributes.Normal);
            }
            await Task.Run(() =>
            {
                DeCompressFiles($"{remotePatchInfoMapName}.zip", remotePatchInfoMapName, true);
            });

            System.IO.File.SetAttributes(remotePatchInfoMapName, System.IO.FileAttributes.Hidden);
            

            if (_CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            // Only the FileInfoMap is parsed here, and the PatchFileInfo is left extracted on
            // disk. A parse failure is reported as a damaged server file.
            if (await _FileInfoData.ReadFileInfoMap("", remoteFileInfoMapName) == false)
            {
                OnUpdateError(new UpdateErrorData()
                {
                    ErrorCode = (int)UpdateErrorCode.Patch_DamagedServerFile,
                    DetailErrorMsg = $"ER_{remoteFileInfoMapName}"
                });
                return false;
            }

            return true;
        }

        protected override void OnUpdateComplete()
        {
            // The map copy and the version file update run before the $Patch$ folder that holds
            // the downloaded maps is deleted.
            CopyFileInfoMap(_RemoteGlobalVersion);

            VersionInfoProperties versionProperties = new VersionInfoProperties()
            {
                GlobalVersion = _RemoteGlobalVersion.ToString(),
                DownloadIndex = "0",    // do not use US4 updater
                LanguagePackage = _LanguagePackageUpdateFiles?.IncludingFile.Locale == null ? string.Empty : _LanguagePackageUpdateFiles?.IncludingFile.Locale,
            };

            UpdateVersionInfoFile(versionProperties);
            DirectoryHelper.DeleteDirectory($"{_InstallPath}\\$Patch$");
            base.OnUpdateComplete();
        }
    }
}
