/*
 * Runs a separate update cycle. It downloads and unpacks the version's patch file info map, then
 * selects the leading pieces of the core and separate files up to the game's download index. Each
 * selected piece is downloaded into the version's patch folder. Files already on disk with a
 * matching size and hash are counted toward progress and skipped, and every destination must
 * resolve inside the patch folder. On completion the game's download index is written to the
 * version info file.
 */
using Gaffeine.Data;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Helpers;
using NCLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GameUpdateService.Updaters.US4Updater.US4UpdateMode
{
    internal class US4SeparateUpdate : US4UpdateModeBase
    {
        protected override async Task StartUpdateAsync()
        {
            await base.StartUpdateAsync();
        }

        /// <summary>
        /// No work follows the cycle in this mode, so it reports success.
        /// </summary>
        protected override async Task<bool> AfterUpdateCycleAsync()
        {
            return true;
        }

        /// <summary>
        /// The steps depend on each other in this order: the map file must be on disk before the
        /// patch info is parsed, and the update list must exist before its sizes are summed and its
        /// files downloaded.
        /// </summary>
        internal override async Task<bool> ExecuteUpdateCycleAsync()
        {
            int version = (int)_Game.VersionInfoForward.ForwardVersion;
            // With install path C:\Game and version 7 this gives C:\Game\$Patch$\7\, the same
            // folder that ParseFileInfoMapAsync fills.
            string downlodPatchPath = string.Format("{0}\\$Patch$\\{1}\\", _InstallPath, version);

            if (!await ParseFileInfoMapAsync(version))
            {
                return false;
            }

            if (!await Task.Run(() => MakePatchInfoAsync(version, _CancellationTokenSource.Token)))
            {
                return false;
            }

            // Sum of the download sizes over every level list; OnUpdatePrepare receives it before
            // downloading, and OnProgress divides by it.
            _DownloadTotalSize = _PatchInfo.UpdateInfoMap.Values.SelectMany(x => x).Sum(z => z.DownloadFileSize);
            OnUpdatePrepare(_DownloadTotalSize);

            if (!await DownloadUpdateFilesAsync(downlodPatchPath))
            {
                return false;
            }

            return true;
        }

        protected override async Task<bool> MakePatchInfoAsync(int versionIndex, CancellationToken token)
        {
            bool result = true;

            // Same path that ParseFileInfoMapAsync decompressed the map to.
            string patchFileName = string.Format("{0}\\$Patch$\\{1}\\PatchFileInfo_{2}_{3}.dat", _InstallPath, versionIndex, _Game.GameId, versionIndex);

            // Replaces any earlier patch info, treating the given version as the new global
            // version and the one before it as the old one.
            _PatchInfo = new UpdateInfo()
            {
                OldGlobalVersion = versionIndex - 1,
                NewGlobalVersion = versionIndex,
                NewPatchInfoMap = new PatchInfoMap()
            };

            if (_PatchInfo.NewPatchInfoMap.ParseInfoMap(patchFileName) != FileInfoMapError.None)
            {
                return false;
            }

            // The list is built synchronously on another task, and its outcome reaches the caller
            // through the captured result.
            await Task.Factory.StartNew(() =>
            {
                result = MakeUpdatePatchFileList(_PatchInfo, token);
            });

            return result;
        }

        /// <summary>
        /// Fills the default level list with the first DownloadIndex pieces of the update, in map
        /// order; it logs and returns false on cancellation or any exception.
        /// </summary>
        private bool MakeUpdatePatchFileList(UpdateInfo patchInfo, CancellationToken token)
        {
            try
            {
                int fileIndex = 0;
                int downloadIndex = _Game.DownloadIndex;

                // With a download index of zero or less, no entry is added and the method still
                // returns true.
                if (downloadIndex > 0)
                {
                    // Only core and separate files take part; other update types are ignored.
                    List<KeyValuePair<string, PatchInfo>> updateFiles = patchInfo.NewPatchInfoMap.GetList().FindAll(x => x.Value.UpdateType == UpdateFileLevel.Core
                                                                                                                   || x.Value.UpdateType == UpdateFileLevel.Separate);

                    List<PatchInfo> sortedUpdateFiles = new List<PatchInfo>();

                    foreach (KeyValuePair<string, PatchInfo> updateFile in updateFiles)
                    {
                        // During a language package update, files named in the excluding list are
                        // left out, which moves the later pieces forward in the order.
                        if (!_NeedsLanguagePackageUpdate || _LanguagePackageUpdateFiles is null || !_LanguagePackageUpdateFiles.ExcludingFiles.Exists(updateFile.Value.FileName))
                        {
                            // A file split into more than one piece contributes its child pieces
                            // in order instead of itself: file A in three pieces followed by
                            // single file B gives A1, A2, A3, B, and a download index of 2 selects
                            // A1 and A2.
                            if (updateFile.Value.FileSeparatedCount > 1)
                            {
                                foreach (var childFile in updateFile.Value.ChildFileList)
                                {
                                    sortedUpdateFiles.Add(childFile);
                                }
                            }
                            else
                            {
                                sortedUpdateFiles.Add(updateFile.Value);
                            }
                        }
                    }

                    // A download index larger than the number of pieces makes the indexer throw,
                    // which the general handler logs before stopping the update.
                    while (fileIndex < downloadIndex)
                    {
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                        PatchInfo updateData = sortedUpdateFiles[fileIndex];

                        if (!patchInfo.UpdateInfoMap.ContainsKey(DefaultUpdaterLevelKey))
                        {
                            patchInfo.UpdateInfoMap.Add(DefaultUpdaterLevelKey, new List<UpdateFileInfo>());
                        }

                        UpdateFileInfo updateFileInfo = new UpdateFileInfo(null, updateData, UpdateFileType.Default, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                        patchInfo.UpdateInfoMap[DefaultUpdaterLevelKey].Add(updateFileInfo);
                        fileIndex++;
                    }
                }
            }
            catch (OperationCanceledException oce)
            {
                // Cancellation only reports a stop, while other failures stop the update.
                Logger.Instance.Error(oce);
                OnUpdateStop();
                return false;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                Stop();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads the default level entries one at a time into the Patch subfolder. It returns
        /// false on the first failed download, on cancellation or on any exception, and an
        /// exception also raises an update error.
        /// </summary>
        protected override async Task<bool> DownloadUpdateFilesAsync(string localPatchFolderPath)
        {
            try
            {
                if (null != _PatchInfo)
                {
                    foreach (UpdateFileInfo fileInfo in _PatchInfo.UpdateInfoMap[DefaultUpdaterLevelKey])
                    {
                        if (_CancellationTokenSource.Token.IsCancellationRequested)
                        {
                            _CancellationTokenSource.Token.ThrowIfCancellationRequested();
                        }

                        string localSeparateFolder = localPatchFolderPath + "Patch\\";
                        string localSeparateFile = localSeparateFolder + fileInfo.DestinationFilePath;

                        // A destination path that resolves outside the Patch subfolder aborts the
                        // whole download with an error instead of writing there.
                        if (!IsInsideFolder(localSeparateFolder, localSeparateFile))
                        {
                            throw new InvalidDataException("Patch file path is outside the patch folder: " + fileInfo.DestinationFilePath);
                        }

                        if (File.Exists(localSeparateFile))
                        {
                            System.IO.FileInfo localFileInfo = new System.IO.FileInfo(localSeparateFile);
                            // A file already present with the expected length and hash is not
                            // fetched again, but its length still counts toward progress so the
                            // percentage can reach 100.
                            if (localFileInfo.Length == fileInfo.FileSize && FilePatchHelper.EqualsFileHash(localSeparateFile, fileInfo.FileHash))
                            {
                                OnProgress(localFileInfo.Length);
                                continue;
                            }
                        }

                        // Each received chunk size is added to progress through OnProgress.
                        if (!await DownloadByHttpWebRequester(_CancellationTokenSource.Token, localSeparateFile, fileInfo.DownloadUrl, (long downloadSize) => { OnProgress(downloadSize); }, true))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (OperationCanceledException oce)
            {
                Logger.Instance.Error(oce);
                return false;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                OnUpdateError(new UpdateErrorData
                {
                    ErrorException = e,
                    ErrorCode = 18,
                    DetailErrorMsg = "SU"
                });
                return false;
            }
        }

        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            // Both paths are made absolute, so relative segments such as .. are resolved before
            // comparing.
            string basePath = Path.GetFullPath(folderPath);
            // The trailing separator keeps a sibling folder from matching: base C:\P\Patch\ is not
            // a prefix of C:\P\Patch2\a.dat, though C:\P\Patch would be.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        protected override void OnProgress(long downloadSize)
        {
            // The running total is updated atomically so concurrent callbacks cannot lose
            // additions.
            Interlocked.Add(ref _CurrentDownloadSize, downloadSize);

            // Downloaded percentage, truncated: 250 of 1000 bytes gives 25, and a zero total gives
            // 0 instead of dividing by zero.
            int progress = _DownloadTotalSize == 0 ? 0 : (int)Math.Truncate((double)_CurrentDownloadSize / (double)_DownloadTotalSize * 100);
            OnUpdateProgress(progress, _CurrentDownloadSize);
        }

        protected override void OnUpdateComplete()
        {
            // The game's download index becomes the local one and is written to the version info
            // file before the base completion handling runs.
            _DownloadIndex = _Game.DownloadIndex;
            UpdateVersionInfoFile(new VersionInfoProperties
            {
                DownloadIndex = _DownloadIndex.ToString()
            });

            base.OnUpdateComplete();
        }

        /// <summary>
        /// Downloads the zipped patch file info map for the version into the local patch folder and
        /// unpacks it next to the zip; it returns false only when the download fails.
        /// </summary>
        protected override async Task<bool> ParseFileInfoMapAsync(int version)
        {
            string remotePatchFileURL = string.Format("http://{0}/{1}/{2}/Patch/", _RepositoryAddress, _Game.GameId, version);
            string localPatchFolderPath = string.Format("{0}\\$Patch$\\{1}\\", _InstallPath, version);
            string zipPatchInfoMapURL = string.Format("{0}PatchFileInfo_{1}_{2}.dat.zip", remotePatchFileURL, _Game.GameId, version);
            string remotePatchInfoMapName = string.Format("{0}PatchFileInfo_{1}_{2}.dat", localPatchFolderPath, _Game.GameId, version);

            if (!await DownloadMapFileAsync(zipPatchInfoMapURL, remotePatchInfoMapName + ".zip"))
            {
                return false;
            }

            // An existing map file is set to normal attributes first so the decompression can
            // overwrite it.
            if (File.Exists(remotePatchInfoMapName))
            {
                File.SetAttributes(remotePatchInfoMapName, FileAttributes.Normal);
            }

            await Task.Run(() => { DeCompressFiles(remotePatchInfoMapName + ".zip", remotePatchInfoMapName, true); });
            File.SetAttributes(remotePatchInfoMapName, FileAttributes.Hidden);
            return true;
        }
    }
}
