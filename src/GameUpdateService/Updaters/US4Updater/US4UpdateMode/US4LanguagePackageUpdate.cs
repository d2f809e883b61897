/*
 * Builds the list of files to patch for a language package update. It loads the version's patch
 * file info, then runs a fixed number of worker tasks that drain a shared queue of the new file
 * info map's entries. Each worker keeps only files that pass the language package filter and are
 * not already up to date. It reports preparation progress and files each kept file under its file
 * level in the update info map. Cancellation and other exceptions are logged and turned into a
 * false result.
 */
using Gaffeine.Data;
using Gaffeine.Data.Models.Update;
using NCLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;

namespace GameUpdateService.Updaters.US4Updater.US4UpdateMode
{
    internal class US4LanguagePackageUpdate : US4DirectUpdate
    {
        /// <summary>
        /// Returns false when the patch file info for the version cannot be loaded, and otherwise
        /// the result of building the patch file list; exceptions, including cancellation, are
        /// logged and also yield false.
        /// </summary>
        protected override async Task<bool> MakePatchInfoAsync(int versionIndex, CancellationToken token)
        {
            if (!LoadPatchFileInfo(versionIndex))
            {
                return false;                
            }

            try
            {
                return await MakeUpdatePatchFileList(_PatchInfo, token);
            }
            catch (OperationCanceledException oce)
            {
                Logger.Instance.Error(oce);
                return false;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        protected async Task<bool> MakeUpdatePatchFileList(UpdateInfo patchInfo, CancellationToken token)
        {
            // One slot per worker task; all of them are awaited together once the loop has started
            // every worker.
            Task[] updateTask = new Task[MAX_MAKE_UPDATE_LIST_TASK_SIZE];
            var newFileInfoList = patchInfo.NewFileInfoMap.GetList();
            try
            {
                if (null == newFileInfoList)
                {
                    return false;
                }

                // Total byte size of every new file, sent unchanged with each preparation event as
                // the overall size.
                long checkTotalSize = newFileInfoList.Sum(x => x.Value.FileSize);
                // Shared by all workers, so each file entry is taken by only one of them.
                ConcurrentQueue<KeyValuePair<string, FileInfo>> fileInfoQueue = new ConcurrentQueue<KeyValuePair<string, FileInfo>>(newFileInfoList);
                // Guards creation of a file level's list so two workers cannot both add the same
                // key.
                object lockObject = new object();

                for (int i = 0; i < MAX_MAKE_UPDATE_LIST_TASK_SIZE; i++)
                {
                    updateTask[i] = Task.Run(() =>
                    {
                        while (0 < fileInfoQueue.Count)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            // The queue can empty between the count check and this call when
                            // another worker takes the last entry; this worker then stops.
                            if (!fileInfoQueue.TryDequeue(out KeyValuePair<string, FileInfo> fileInfoPair))
                            {
                                break;
                            }

                            FileInfo fileInfo = fileInfoPair.Value;

                            // Without a pending language package update, or without a package file
                            // set, every file passes; otherwise only files whose name contains the
                            // including file name are processed and the rest are dropped.
                            if (!_NeedsLanguagePackageUpdate || _LanguagePackageUpdateFiles is null || (_LanguagePackageUpdateFiles.IncludingFile.FileName is not null && fileInfo.FileName.Contains(_LanguagePackageUpdateFiles.IncludingFile.FileName)))
                            {
                                // File level 0 is filed under key 1, so files with level 0 and
                                // level 1 share one list, while level 3 stays 3.
                                int fileLevel = fileInfo.FileLevel == 0 ? 1 : fileInfo.FileLevel;
                                bool isPatchRequired = true;

                                // A file with no matching entry in the new patch info map raises
                                // an update error carrying its name.
                                if (patchInfo.NewPatchInfoMap.Find(fileInfo.FileName, out PatchInfo newPatchInfo) != FileInfoMapError.None)
                                {
                                    OnUpdateError(new UpdateErrorData
                                    {
                                        ErrorCode = (int)UpdateErrorCode.Patch_OutOfDiskCapacity,
                                        DetailErrorMsg = "MF_" + fileInfo.FileName
                                    });

                                    token.ThrowIfCancellationRequested();
                                }

                                // Share of files already taken from the queue, scaled to the
                                // preparation range: with 200 files and 50 still queued, 150 / 200
                                // = 0.75 times PreparationPercentage, truncated before it is sent.
                                double tempPreparationPercentage = Convert.ToDouble(newFileInfoList.Count - fileInfoQueue.Count) / Convert.ToDouble(newFileInfoList.Count) * PreparationPercentage;

                                OnUpdateCommonEvent(new CommonEventArgs()
                                {
                                    What = CommonParameterType.Preparation,
                                    Params = new object[]{(float)Math.Truncate(tempPreparationPercentage), (double)checkTotalSize, (double)fileInfo.FileSize}
                                }); //updateProgress, totalFileSize, currentFileSize

                                // A file that is already current is not queued for patching; its
                                // patch info is reported as an equal file instead.
                                if (IsUpToDate(fileInfo))
                                {
                                    isPatchRequired = false;
                                    OnEqualFileDetected(newPatchInfo);
                                }

                                if (isPatchRequired)
                                {
                                    lock (lockObject)
                                    {
                                        if (!patchInfo.UpdateInfoMap.ContainsKey(fileLevel))
                                        {
                                            patchInfo.UpdateInfoMap.Add(fileLevel, new System.Collections.Generic.List<UpdateFileInfo>());
                                        }
                                    }
                                    UpdateFileInfo updateFileInfo = new UpdateFileInfo(fileInfo, newPatchInfo, UpdateFileType.Default, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                                    patchInfo.UpdateInfoMap[fileLevel].Add(updateFileInfo);
                                }
                            }
                        }
                    });
                }
            }
            catch (OperationCanceledException oce)
            {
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

            // Returns true only after every worker has finished draining the queue.
            await Task.WhenAll(updateTask);
            return true;
        }
    }
}
