/*
 * Updates an installed game one global version at a time, from the local version up to the remote
 * one, then checks installed files and repairs them. For each version step a derived class parses
 * the file maps and builds an UpdateInfo into _PatchInfo, and the steps are queued with their
 * download sizes summed. Each queued step is downloaded by three parallel workers, decompressed,
 * and applied as a whole-file move or as a delta decoded against a hash-checked original. Files
 * that fail fall back to a full-file recovery list. The cancellation source, _PatchInfo and the
 * two download counters are shared by every stage, so _PatchInfo must hold the step being applied.
 */
using GameUpdateService.Helpers;
using Gaffeine.Controls;
using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Update;
using NCLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FileInfo = Gaffeine.Data.Models.Update.FileInfo;

namespace GameUpdateService.Updaters.US4Updater.US4UpdateMode
{
    abstract class US4UpdateModeBase : US4UpdateBase
    {
        /// <summary>
        /// Holds the old and new file maps for the version step being prepared; LoadPatchFileInfo
        /// copies both maps into the UpdateInfo it builds.
        /// </summary>
        protected class FileInfoData
        {
            public FileInfoMap OldFileInfoMap { get; private set; }
            public FileInfoMap NewFileInfoMap { get; private set; }

            /// <summary>
            /// An empty or null path leaves that map empty and still counts as success. If the old
            /// map fails to parse, the method returns false before NewFileInfoMap is replaced, so
            /// the new map keeps its earlier value, or null on a fresh instance.
            /// </summary>
            public async Task<bool> ReadFileInfoMap(string oldFileInfoPath, string newFileInfoPath)
            {
                OldFileInfoMap = new FileInfoMap();
                if (!string.IsNullOrEmpty(oldFileInfoPath) && OldFileInfoMap.ParseInfoMap(oldFileInfoPath) != FileInfoMapError.None)
                {
                    return false;
                }

                NewFileInfoMap = new FileInfoMap();
                if (!string.IsNullOrEmpty(newFileInfoPath) && NewFileInfoMap.ParseInfoMap(newFileInfoPath) != FileInfoMapError.None)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The three shares add up to 100: 10 for preparation, 80 for downloading and 10 for the
        /// recovery check, and progress reports are built from them in that order.
        /// </summary>
        protected int RecoverCheckingPercentage
        {
            get; set;
        } = 10;

        protected int UpdateTotalPercentage
        {
            get; set;
        } = 80;

        protected int PreparationPercentage
        {
            get; set;
        } = 10;

        protected const uint MAX_MAKE_UPDATE_LIST_TASK_SIZE = 1;
        /// <summary>
        /// Number of worker tasks ParallelDownload starts; they all drain one shared queue.
        /// </summary>
        protected const uint MAX_DOWNLAD_TASK_SIZE = 3;

        protected const int DUE_TIME = 100;

        protected const int DefaultConnectionLimit = 4;

        /// <summary>
        /// Set from the game's repository URL in Init and stored in every full-file recovery entry.
        /// </summary>
        protected string _RepositoryAddress;

        protected FileInfoData _FileInfoData;

        /// <summary>
        /// Replaced with a new source at the start of every run; Stop and Pause cancel whichever
        /// source is current, and every download and loop in this class checks its token.
        /// </summary>
        protected CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// The version step being worked on. The download loop reassigns it before applying each
        /// step, and DecompressAndPatchAsync, AddRecoveryList and the repair pass all read it, so
        /// it must point at the step whose files are being patched.
        /// </summary>
        protected UpdateInfo _PatchInfo = null;
        /// <summary>
        /// Cleared after a repair pass succeeds.
        /// </summary>
        protected bool _NeedsRepair;

        /// <summary>
        /// Receives the target version. Once it returns true, ExecuteUpdateCycleAsync queues
        /// whatever _PatchInfo holds, so the implementation's result for the step is read from that
        /// field.
        /// </summary>
        protected abstract Task<bool> MakePatchInfoAsync(int versionIndex, CancellationToken token);

        /// <summary>
        /// Receives the version being updated from; it runs before MakePatchInfoAsync in every
        /// step, and a false result ends the cycle.
        /// </summary>
        protected abstract Task<bool> ParseFileInfoMapAsync(int oldGlobalVersion);

        /// <summary>
        /// Key in UpdateInfoMap under which Removed entries are stored and later read back for
        /// deletion.
        /// </summary>
        protected const int DefaultUpdaterLevelKey = 1;

        /// <summary>
        /// Shared by update and recovery progress; reset at the start of each run and again when
        /// recovery downloads begin, so each phase reports against its own total.
        /// </summary>
        protected long _CurrentDownloadSize = 0;
        protected long _DownloadTotalSize = 0;

        /// <summary>
        /// The repository address is stored before the base initialisation runs.
        /// </summary>
        public override void Init(GameInfo game, string installPath, LanguagePackageUpdateFiles exclusionList)
        {
            _RepositoryAddress = game.RepositoryUrl;

            base.Init(game, installPath, exclusionList);
        }

        public override void Start()
        {
            // The returned task is not awaited; StartUpdateAsync handles its own exceptions and
            // reports the outcome through the update events.
            StartUpdateAsync();
        }

        public override void Stop()
        {
            _CancellationTokenSource?.Cancel();
        }

        public override void Pause()
        {
            // Pausing only cancels the current run, the same as Stop; no position is kept.
            _CancellationTokenSource?.Cancel();
        }

        public override void Resume()
        {
            // Resume starts a complete new run. Archives already downloaded are kept on disk, and
            // ParallelDownload skips any whose size and hash still match, so finished work is not
            // fetched again.
            StartUpdateAsync();
        }

        /// <summary>
        /// Gives each run a fresh token source and zeroed counters, then runs the update cycle and
        /// the after-cycle step in order. A false result from either raises OnUpdateStop; success
        /// of both raises OnUpdateComplete. Any exception cancels the run and is reported as error
        /// 18.
        /// </summary>
        protected virtual async Task StartUpdateAsync()
        {
            Logger.Instance.Debug("StartUpdateAsync");

            _CancellationTokenSource = new CancellationTokenSource();
            _CurrentDownloadSize = 0;
            _DownloadTotalSize = 0;

            OnUpdateStart();

            try
            {
                if (!await ExecuteUpdateCycleAsync())
                {
                    OnUpdateStop();
                    return;
                }

                if (!await AfterUpdateCycleAsync())
                {
                    OnUpdateStop();
                    return;
                }

                OnUpdateComplete();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                Stop();
                // A thread aborted as its process ends is no failure of the update.
                if (!(ex is ThreadAbortException))
                {
                    OnUpdateError(new UpdateErrorData { ErrorException = ex, ErrorCode = 18, DetailErrorMsg = "UC" });
                }
            }
        }

        /// <summary>
        /// The default after-cycle step is the repair pass, run against whatever _PatchInfo holds
        /// when the cycle ends.
        /// </summary>
        protected virtual async Task<bool> AfterUpdateCycleAsync()
        {
            return await ExecuteRepairProcess();
        }

        /// <summary>
        /// Builds the UpdateInfo for one step from the maps in _FileInfoData, so ReadFileInfoMap
        /// must have run first. For versionIndex 7 it reads
        /// $Patch$\7\PatchFileInfo_&lt;id&gt;_7.dat under the install path and records 6 as the old
        /// version. It returns false if that file does not parse.
        /// </summary>
        protected bool LoadPatchFileInfo(int versionIndex)
        {
            string downloadPath = $"{_InstallPath}\\$Patch$\\{versionIndex}\\PatchFileInfo_{_Game.GameId}_{versionIndex}.dat";
            _PatchInfo = new UpdateInfo
            {
                OldGlobalVersion = versionIndex - 1,
                NewGlobalVersion = versionIndex,
                OldFileInfoMap = _FileInfoData.OldFileInfoMap,
                NewFileInfoMap = _FileInfoData.NewFileInfoMap,
                NewPatchInfoMap = new PatchInfoMap()
            };

            if (_PatchInfo.NewPatchInfoMap.ParseInfoMap(downloadPath) != FileInfoMapError.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs in two passes. The first pass prepares every version step and sums the download
        /// sizes, so the total is known before any file is fetched. The second pass downloads and
        /// applies each queued step in order. A false result at any stage ends the cycle without
        /// applying later steps.
        /// </summary>
        internal virtual async Task<bool> ExecuteUpdateCycleAsync()
        {
            List<UpdateInfo> updatePatchList = new List<UpdateInfo>();
            _DownloadTotalSize = 0;
            _FileInfoData = new FileInfoData();
            for (int i = 0; i < _GlobalVersionCount; i++)
            {
                // With LocalGlobalVersion 5 and _GlobalVersionCount 2, the steps are 5 to 6 and 6
                // to 7.
                int oldGlobalVersion = LocalGlobalVersion + i;
                int remoteVersion = oldGlobalVersion + 1;
                string localFileInfoPath = Path.Combine(_InstallPath, $"FileInfoMap_{_Game.GameId}.dat");

                Logger.Instance.Debug($"oldGlobalVersion : {oldGlobalVersion}, remoteVersion : {remoteVersion}");

                OnUpdatePrepare(0);
                if (!await ParseFileInfoMapAsync(oldGlobalVersion))
                {
                    return false;
                }

                // The local map file is created if missing, because the next line sets its
                // attributes and would fail on a missing file.
                if (!File.Exists(localFileInfoPath))
                {
                    if (!DirectoryHelper.CreateDirectoryWithFile(localFileInfoPath))
                    {
                        OnUpdateError(new UpdateErrorData { ErrorCode = 19, DetailErrorMsg = "CD_" + localFileInfoPath });
                        return false;
                    }
                }

                File.SetAttributes(localFileInfoPath, FileAttributes.Hidden);

                if (!await MakePatchInfoAsync(remoteVersion, _CancellationTokenSource.Token))
                {
                    return false;
                }

                // Every pass through the loop either returns false or adds a step, so the list is
                // empty only when _GlobalVersionCount is zero or less.
                updatePatchList.Add(_PatchInfo);
                CalcTotalDownloadSize();
            }

            Logger.Instance.Info($"ExecuteUpdateCycleAsync OnUpdatePrepare {_DownloadTotalSize}");
            OnUpdatePrepare(_DownloadTotalSize);

            if (updatePatchList.Count == 0)
            {
                // The list can only be empty when no step ran, so the total is still zero here,
                // and OnProgress reports just the preparation share.
                OnProgress((long)(_DownloadTotalSize * 0.9));
                if (!await ExecuteRepairProcess())
                {
                    return false;
                }
                // With no version steps, the repair pass runs against the _PatchInfo already held,
                // and the local map is then overwritten with the remote version's downloaded map.
                await Task.Run(() => RemoveUpdateFiles());
                CopyFileInfoMap(_RemoteGlobalVersion);
            }
            else
            {
                // Each step becomes _PatchInfo before it is downloaded, because
                // DecompressAndPatchAsync and AddRecoveryList read the maps from that field.
                foreach (var updatePatch in updatePatchList)
                {
                    _PatchInfo = updatePatch;
                    var newGlobalVersion = updatePatch.NewGlobalVersion;

                    string localPatchFolderPath = $@"{_InstallPath}\$Patch$\{newGlobalVersion}\";
                    if (!await DownloadUpdateFilesAsync(localPatchFolderPath))
                    {
                        return false;
                    }

                    // A cancelled run can return from the downloads without an exception, so this
                    // check stops the step before any file is deleted or any version is recorded.
                    if (_CancellationTokenSource.IsCancellationRequested)
                    {
                        return false;
                    }

                    await Task.Run(() => RemoveUpdateFiles());

                    // Intermediate steps record their map and version at once, so an interrupted
                    // run restarts from the last finished step. The step that reaches the remote
                    // version is not recorded in this loop.
                    if (updatePatch.NewGlobalVersion != _RemoteGlobalVersion)
                    {
                        CopyFileInfoMap(newGlobalVersion);

                        VersionInfoProperties infoProperty = new VersionInfoProperties();
                        infoProperty.GlobalVersion = updatePatch.NewGlobalVersion.ToString();
                        infoProperty.DownloadIndex = _Game.DownloadIndex.ToString();

                        UpdateVersionInfoFile(infoProperty);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Overwrites the installed map with the one downloaded for the given version; for version
        /// 7 the source is $Patch$\7\FileInfoMap_&lt;id&gt;_7.dat. File.Copy throws if the source
        /// file is missing.
        /// </summary>
        protected void CopyFileInfoMap(int globalVersion)
        {
            string downlodPatchPath = $@"{_InstallPath}\$Patch$\{globalVersion}\";
            string downloadedNewFileInfoPath = $"{downlodPatchPath}FileInfoMap_{_Game.GameId}_{globalVersion}.dat";
            string localFileInfoPath = Path.Combine(_InstallPath, $"FileInfoMap_{_Game.GameId}.dat");

            File.Copy(downloadedNewFileInfoPath, localFileInfoPath, true);
        }

        /// <summary>
        /// Flattens the lists under every level key and adds their sizes to the running total,
        /// which therefore grows across all version steps.
        /// </summary>
        protected virtual void CalcTotalDownloadSize()
        {
            var updateInfo = _PatchInfo.UpdateInfoMap.Values.SelectMany(x => x).ToList();

            _DownloadTotalSize += updateInfo.Sum(z => z.DownloadFileSize);
        }

        /// <summary>
        /// Deletes the installed copies of the current step's Removed entries. Only level key 1 is
        /// read, because MakeRemovedPatchInfo stores them there. Paths resolving outside the
        /// install folder are logged and skipped, and files already gone are ignored.
        /// </summary>
        private void RemoveUpdateFiles()
        {
            if (_PatchInfo != null)
            {
                List<UpdateFileInfo> removeInfoList = _PatchInfo.UpdateInfoMap[DefaultUpdaterLevelKey].FindAll(x => x.UpdateFileType == UpdateFileType.Removed);
                foreach (UpdateFileInfo updateInfo in removeInfoList)
                {
                    var filePath = _InstallPath + "\\" + updateInfo.FileName;
                    if (!IsInsideFolder(_InstallPath, filePath))
                    {
                        Logger.Instance.Error($"File Delete skipped, outside install folder : {filePath}");
                        continue;
                    }
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        Logger.Instance.Debug($"File Delete : {filePath}");
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute, so segments such as ".." are resolved before comparing.
        /// The root gets a trailing separator, so a base of C:\Game does not match C:\GameX\a.dat.
        /// The comparison ignores case. An empty base means the current directory, and a path that
        /// cannot be resolved counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected async Task<bool> DownloadMapFileAsync(string fileInfoUrl, string downloadPath)
        {
            // Fetches a map file with no progress callback, using the current run's token.
            return await DownloadByHttpWebRequester(_CancellationTokenSource.Token, downloadPath, fileInfoUrl, null, false);
        }

        /// <summary>
        /// Any failure is logged, reported as error 19 with the input path, and returned as false,
        /// so callers only need to check the result.
        /// </summary>
        protected bool DeCompressFiles(string inputFile, string outputFile, bool isDelete = true)
        {
            try
            {
                Logger.Instance.Debug($"DeCompressFiles : {outputFile}");
                FilePatchHelper.DeCompressFiles(inputFile, outputFile);
                System.IO.FileInfo info = new System.IO.FileInfo(inputFile);
                if (isDelete && info.Exists)
                {
                    info.Delete();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnUpdateError(new UpdateErrorData { ErrorException = ex, ErrorCode = 19, DetailErrorMsg = "DC_" + inputFile });
                return false;
            }
        }


        /// <summary>
        /// A null patch info or old map adds nothing. An exception while walking the list is logged
        /// and not rethrown, so entries added before it stay in the list.
        /// </summary>
        protected void MakeRemovedPatchInfo(UpdateInfo patchInfo)
        {
            FileInfoMap oldFileInfoMap = patchInfo?.OldFileInfoMap;
            if (oldFileInfoMap == null)
            {
                return;
            }

            var list = oldFileInfoMap.GetList();
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    KeyValuePair<string, FileInfo> changedInfo = list[i];
                    FileInfo fileInfo;
                    // Files that are in the old map but not the new one become Removed entries
                    // under level key 1, which RemoveUpdateFiles later deletes.
                    if (patchInfo.NewFileInfoMap.Find(changedInfo.Key, out fileInfo) == FileInfoMapError.NullValueError)
                    {
                        // only File type
                        UpdateFileInfo updateFileInfo = new UpdateFileInfo(changedInfo.Value);
                        updateFileInfo.UpdateFileType = UpdateFileType.Removed;
                        patchInfo.UpdateInfoMap[DefaultUpdaterLevelKey].Add(updateFileInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Drops the first path segment and the last extension, then removes every ".dlt" and
        /// ".zip". For example, "a\b\c.txt.dlt" becomes "b\c.txt". A name with no backslash only
        /// loses ".zip", so "x.zip" becomes "x". Any exception, such as a null name, gives null.
        /// </summary>
        protected string SplitNameForDeltaAndZipFile(string fileName)
        {
            try
            {
                var item = fileName.Split('\\');
                if (item.Length < 2)
                {
                    if (item[0].Contains(".zip"))
                    {
                        return fileName.Replace(".zip", "");
                    }
                    else
                    {
                        return fileName;
                    }
                }

                // Rebuilds the last segment from every dot-separated part except the last. A
                // segment with no dot becomes empty, so "a\b\c" becomes "b\" with a trailing
                // separator.
                var fileNameItems = item[item.Length - 1].Split('.');
                string fName = string.Empty;
                if (fileNameItems.Length > 1)
                {
                    fName += fileNameItems[0];
                    for (int j = 1; j < fileNameItems.Length - 1; j++)
                    {
                        fName = fName + "." + fileNameItems[j];
                    }
                }

                item[item.Length - 1] = fName;

                string result = string.Empty;

                // The rebuilt path starts at item[1], so the first segment is always dropped.
                if (item.Length > 1)
                {
                    result = item[1];
                    for (int k = 2; k < item.Length; k++)
                    {
                        result = result + "\\" + item[k];
                    }
                }

                result = result.Replace(".dlt", "")
                               .Replace(".zip", "");

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Three workers take entries from one concurrent queue until it is empty. Each worker
        /// handles an entry's child files in order, so the parts of one split archive are processed
        /// in sequence by a single worker. A worker that sees cancellation throws and stops. A
        /// download that fails also throws once the error has cancelled the run.
        /// </summary>
        protected async Task ParallelDownload(string localPatchFolderPath, List<UpdateFileInfo> updateList)
        {
            ConcurrentQueue<UpdateFileInfo> updatequeue = new ConcurrentQueue<UpdateFileInfo>(updateList);
            Task[] tasks = new Task[MAX_DOWNLAD_TASK_SIZE];
            async Task DownloadTask()
            {
                // The count check can pass for several workers at once, so a failed TryDequeue
                // also ends the loop.
                while (updatequeue.Count > 0)
                {
                    UpdateFileInfo updateInfo;
                    if (!updatequeue.TryDequeue(out updateInfo))
                    {
                        break;
                    }

                    // A single-part entry is added to its own child list so the loop below handles
                    // it like a split part. The entry's list is changed in place.
                    if (updateInfo.CompressedCount == 1)
                    {
                        updateInfo.ChildFileList.Add(updateInfo);
                    }

                    foreach (var item in updateInfo.ChildFileList)
                    {
                        if (_CancellationTokenSource.Token.IsCancellationRequested)
                        {
                            _CancellationTokenSource.Token.ThrowIfCancellationRequested();
                        }

                        string destinationLocalPatchFilePath = localPatchFolderPath + "Patch\\" + item.DestinationFilePath;
                        Logger.Instance.Debug("ParallelDownload destinationLocalPatchFilePath " + destinationLocalPatchFilePath);
                        // A destination outside the patch folder is reported as error 18 and
                        // skipped; the other files continue.
                        if (!IsInsideFolder(localPatchFolderPath, destinationLocalPatchFilePath))
                        {
                            OnUpdateError(new UpdateErrorData { ErrorCode = 18, DetailErrorMsg = "PD_" + destinationLocalPatchFilePath });
                            continue;
                        }
                        bool isDownload = true;

                        // A file already on disk with the expected size and hash is counted toward
                        // progress as if it had been downloaded, then patched without fetching it
                        // again.
                        if (File.Exists(destinationLocalPatchFilePath) &&
                            new System.IO.FileInfo(destinationLocalPatchFilePath).Length == item.DownloadFileSize &&
                            FilePatchHelper.EqualsFileHash(destinationLocalPatchFilePath, item.DownloadFileHash))
                        {
                            OnProgress(item.DownloadFileSize);
                            await DecompressAndPatchAsync(localPatchFolderPath, updateList, item);
                            isDownload = false;
                        }

                        if (isDownload)
                        {
                            if (!await DownloadByHttpWebRequester(
                                _CancellationTokenSource.Token,
                                destinationLocalPatchFilePath,
                                item.DownloadUrl,
                                downloadSize => { OnProgress(downloadSize); },
                                true))
                            {
                                // A failed download has raised the error, which stops (cancels) the
                                // run, so this throws and the file is not decompressed.
                                _CancellationTokenSource.Token.ThrowIfCancellationRequested();
                            }
                            await DecompressAndPatchAsync(localPatchFolderPath, updateList, item);
                        }
                    }
                }
            }

            try
            {
                // The catches here only see exceptions thrown while the workers are being started.
                // Exceptions inside a worker come out of the await on WhenAll and reach the
                // caller.
                for (var i = 0; i < MAX_DOWNLAD_TASK_SIZE; i++)
                {
                    tasks[i] = Task.Run(DownloadTask);
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.Instance.Error(ex);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                OnUpdateError(new UpdateErrorData { ErrorException = ex, ErrorCode = 18, DetailErrorMsg = "PD" });
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Adds atomically, because the download workers call this at the same time. Progress is
        /// the preparation share plus the downloaded fraction of the 80 percent share: 500 of 1000
        /// bytes gives 10 + 40 = 50. A zero total reports only the preparation share.
        /// </summary>
        protected virtual void OnProgress(long downloadSize)
        {
            Interlocked.Add(ref _CurrentDownloadSize, downloadSize);
            var downloadProgress = PreparationPercentage + (_DownloadTotalSize == 0 ? 0 : (int)Math.Truncate((double)_CurrentDownloadSize / _DownloadTotalSize * UpdateTotalPercentage));

            OnUpdateProgress(downloadProgress, _CurrentDownloadSize);
        }

        /// <summary>
        /// A file counts as current only if it exists and both its length and its hash match the
        /// map entry.
        /// </summary>
        protected virtual bool IsUpToDate(FileInfo fInfo)
        {
            string fileFullPath = Path.Combine(_InstallPath ?? "", fInfo.FileName);
            if (!File.Exists(fileFullPath))
            {
                return false;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(fileFullPath);
            if (fi.Length == fInfo.FileSize && FilePatchHelper.EqualsFileHash(fileFullPath, fInfo.FileHash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decompresses one downloaded file into the step's Patch folder and applies it. Changed
        /// files are delta-decoded against the installed original, and other types replace the
        /// installed file whole. When the original does not match the old hash, or the decoded
        /// result does not match the new hash, the file is added to the recovery list. Errors are
        /// reported through OnUpdateError and do not stop the other files.
        /// </summary>
        protected async Task DecompressAndPatchAsync(string localPatchFolderPath, List<UpdateFileInfo> updateInfo, UpdateFileInfo changedInfo)
        {
            string RemoveExtensionDLT(string path) => path.Replace(".dlt", "");

            // check compressed file of split zip
            bool IsCompressedSplit() => changedInfo.CompressedCount > 1 && changedInfo.ChildFileList.All(x => x.DestinationFilePath.Contains(".z"));
            string downlodPatchPath = localPatchFolderPath + "Patch\\" + changedInfo.DestinationFilePath;  //unit full path

            // For a destination of "d\x.dat.dlt.zip", the extension is ".zip", the decompressed
            // output is Patch\d\x.dat.dlt, and deltaPatchFilePath is Patch\d\x.dat. Replace strips
            // every occurrence of the extension, not only the last one.
            string fileExt = Path.GetExtension(changedInfo.DestinationFilePath);
            string updateFileNameWithoutExtension = changedInfo.DestinationFilePath.Replace(fileExt ?? "", "");
            string outputPatchFilePath = localPatchFolderPath + "Patch\\" + updateFileNameWithoutExtension; //unit : relative full path without ext
            string decompressInputFileName = downlodPatchPath;
            string deltaPatchFilePath = RemoveExtensionDLT(outputPatchFilePath); // relative full path
            string originalLocalFilePath = Path.Combine(_InstallPath ?? "", changedInfo.FileName); //orignial file full path

            // All four paths must resolve inside their folders, or error 24 is reported and
            // nothing is written.
            if (!IsInsideFolder(_InstallPath, originalLocalFilePath)
                || !IsInsideFolder(localPatchFolderPath, downlodPatchPath)
                || !IsInsideFolder(localPatchFolderPath, outputPatchFilePath)
                || !IsInsideFolder(localPatchFolderPath, deltaPatchFilePath))
            {
                OnUpdateError(new UpdateErrorData { ErrorCode = 24, DetailErrorMsg = "DD_" + originalLocalFilePath });
                return;
            }

            if (IsCompressedSplit())
            {
                // For a part named "x.dat.dlt.z03", the extension ".z03" has 2 digits and gives
                // index 3. Earlier parts return at once, and only the last part, whose index
                // equals CompressedCount, joins and decompresses the whole set.
                int digitCount = fileExt.Length - 2;
                int index = Convert.ToInt32(changedInfo.DestinationFilePath.Substring(changedInfo.DestinationFilePath.Length - digitCount, digitCount));

                //if last split zip file, we use last file for decompressed. because decompressed function merges files automatically.
                if (index != changedInfo.CompressedCount)
                {
                    return;
                }

                // The first list entry whose destination contains the shared base name supplies
                // the ordered part list. The array is sized by that entry's CompressedCount.
                List<UpdateFileInfo> resultFiles = updateInfo.FindAll(x => x.DestinationFilePath.Contains(updateFileNameWithoutExtension));
                if (resultFiles.Count == 0)
                {
                    OnUpdateError(new UpdateErrorData { ErrorCode = 11, DetailErrorMsg = "DR" });
                    return;
                }

                string[] inputFiles = new string[resultFiles[0].CompressedCount];

                for (int i = 0; i < resultFiles[0].ChildFileList.Count; i++)
                {
                    inputFiles[i] = localPatchFolderPath + "Patch\\" + resultFiles[0].ChildFileList[i].DestinationFilePath;
                }

                string concatenateZipFileName = outputPatchFilePath + ".zip";

                await Task.Run(() => FileHelper.ConcatenateFiles(concatenateZipFileName, inputFiles));
                decompressInputFileName = concatenateZipFileName;
            }

            // isDelete is false, so the downloaded archive stays on disk. A later pass then finds
            // it with a matching hash and can skip the download. A failed decompression has raised
            // the error, and the installed file is left as it is.
            if (!await Task.Run(() => DeCompressFiles(decompressInputFileName, outputPatchFilePath, false)))
            {
                return;
            }

            // For Changed files, the decompressed delta at deltaDecodedFilePath is decoded against
            // the original into deltaPatchFilePath. That output is hash-checked against the new
            // version before it replaces the installed file.
            if (changedInfo.UpdateFileType == UpdateFileType.Changed)
            {
                Logger.Instance.Debug("UpdateFileType.Changed");
                var deltaDecodedFilePath = localPatchFolderPath + "Patch\\" + changedInfo.DestinationFilePath.Replace(fileExt, "");
                FileInfo oldFileVersionInfo;
                // An old-map lookup failure is reported as error 11 and leaves the installed file
                // as it is.
                var findResult = _PatchInfo.OldFileInfoMap.Find(changedInfo.FileName, out oldFileVersionInfo);
                if (findResult != FileInfoMapError.None)
                {
                    OnUpdateError(new UpdateErrorData { ErrorCode = 11, DetailErrorMsg = "DO_" + changedInfo.FileName });
                }
                else if (File.Exists(originalLocalFilePath) && FilePatchHelper.EqualsFileHash(originalLocalFilePath, oldFileVersionInfo.FileHash))
                {
                    try
                    {
                        Logger.Instance.Debug("VcDiffHelper Decode : " + deltaPatchFilePath);
                        VcDiffHelper.vcdiff_error error = VcDiffHelper.Decode(originalLocalFilePath, deltaDecodedFilePath, deltaPatchFilePath);
                        // A non-zero decoder result is reported as error 20 with the result value,
                        // and the file is not replaced.
                        if (error != 0)
                        {
                            OnUpdateError(new UpdateErrorData { ErrorCode = 20, DetailErrorMsg = $"VD_{originalLocalFilePath} {error}" });
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        OnUpdateError(new UpdateErrorData { ErrorException = e, ErrorCode = 20, DetailErrorMsg = $"VD_" + originalLocalFilePath });
                        return;
                    }

                    try
                    {
                        Logger.Instance.Debug("File.Delete " + deltaDecodedFilePath);
                        File.Delete(deltaDecodedFilePath);
                        // The delta is deleted first, so a hash mismatch leaves only the decoded
                        // output behind. The mismatched file then goes to the recovery list.
                        if (FilePatchHelper.EqualsFileHash(deltaPatchFilePath, changedInfo.FileHash))
                        {
                            FileReplace(deltaPatchFilePath, originalLocalFilePath);
                        }
                        else
                        {
                            AddRecoveryList(changedInfo, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        OnUpdateError(new UpdateErrorData { ErrorException = ex, ErrorCode = 24, DetailErrorMsg = "DD_" + originalLocalFilePath });
                    }

                }
                else
                {
                    // An original that is missing or does not match the old hash cannot take the
                    // delta, so the file is queued for a full download instead.
                    AddRecoveryList(changedInfo, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                }
            }
            else
            {
                // Added and other non-delta files are moved into place after their target folder
                // is created.
                Logger.Instance.Debug("Not UpdateFileType.Changed");
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(originalLocalFilePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(originalLocalFilePath));
                    }
                    FileReplace(outputPatchFilePath, originalLocalFilePath);
                }
                catch (Exception ex)
                {
                    OnUpdateError(new UpdateErrorData { ErrorException = ex, ErrorCode = 24, DetailErrorMsg = "DD_" + originalLocalFilePath });
                }
            }
        }

        /// <summary>
        /// Marks the failed entry CorruptedInRepeat and queues a full-file entry built from the new
        /// file map and patch map, keyed by file name. If either lookup fails, nothing is queued
        /// and false is returned; the callers here ignore the result.
        /// </summary>
        private bool AddRecoveryList(UpdateFileInfo changedInfo, string address, string gameId, int newGlobalVersion)
        {
            changedInfo.UpdateFileType = UpdateFileType.CorruptedInRepeat;
            FileInfo newFileInfo;
            PatchInfo newPatchInfo;

            var newFileInfoResult = _PatchInfo.NewFileInfoMap.Find(changedInfo.FileName, out newFileInfo);
            var newPatchInfoResult = _PatchInfo.NewPatchInfoMap.Find(changedInfo.FileName, out newPatchInfo);
            if (newFileInfoResult == FileInfoMapError.None && newPatchInfoResult == FileInfoMapError.None)
            {
                // full file download
                UpdateFileInfo recoveryInfo = new UpdateFileInfo(newFileInfo, newPatchInfo, UpdateFileType.Null, address, gameId, newGlobalVersion);
                _PatchInfo.AddRecoverList(newFileInfo.FileName, recoveryInfo);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Normal attributes are set before deleting, so a read-only or hidden file at the
        /// destination can be removed. Exceptions are logged and rethrown to the caller's own error
        /// handling.
        /// </summary>
        private void FileReplace(string src, string dest)
        {
            try
            {
                Logger.Instance.Debug("File.Replace " + dest);
                if (File.Exists(dest))
                {
                    File.SetAttributes(dest, FileAttributes.Normal);
                    File.Delete(dest);
                }
                File.Move(src, dest);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Levels are downloaded one after another, with each level's list running in parallel.
        /// Cancellation and any other exception are logged and turned into false, without raising
        /// an update error here.
        /// </summary>
        protected virtual async Task<bool> DownloadUpdateFilesAsync(string localPatchFolderPath)
        {
            try
            {
                if (_PatchInfo != null)
                {
                    foreach (var item in _PatchInfo.UpdateInfoMap)
                    {
                        await ParallelDownload(localPatchFolderPath, item.Value);
                    }
                }

                return true;
            }
            catch (OperationCanceledException ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
            catch (AggregateException ae)
            {
                foreach (var ex in ae.InnerExceptions)
                {
                    Logger.Instance.Error(ex);
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Fails when no patch info is loaded. Otherwise it builds the recovery list, replaces the
        /// download total with its size, and downloads into the remote version's patch folder.
        /// Cancellation raises OnUpdateStop and returns false; other exceptions reach the caller.
        /// _NeedsRepair is cleared only when the method reaches its end.
        /// </summary>
        protected async Task<bool> ExecuteRepairProcess()
        {
            if (_PatchInfo == null)
            {
                return false;
            }

            OnRecoverCheckEvent();

            try
            {
                await Task.Run(() => MakeRepairPatchInfo(_PatchInfo));

                var totalSize = _PatchInfo.GetRecoverList().Sum(z => z.DownloadFileSize);
                // The total now counts recovery only, so the recovery progress uses this figure
                // and not the update total.
                _DownloadTotalSize = totalSize;

                if (_DownloadTotalSize > 0)
                {
                    OnRecoverStartEvent(_DownloadTotalSize);
                    _CurrentDownloadSize = 0;
                    string localPatchFolderPath = $@"{_InstallPath}\$Patch$\{_RemoteGlobalVersion}\";

                    if (!await RecoverFilesAsync(localPatchFolderPath))
                    {
                        return false;
                    }
                    OnRecoverEndEvent();
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.Instance.Error(ex);
                OnUpdateStop();
                return false;
            }

            _NeedsRepair = false;
            return true;
        }

        /// <summary>
        /// Checks the new map's entries with FileLevel below 2 against the install folder,
        /// comparing existence and length only, not the hash. Each missing or wrong-sized file that
        /// has a patch-map entry is queued for a full download. Exceptions, including cancellation,
        /// are logged and rethrown.
        /// </summary>
        private void MakeRepairPatchInfo(UpdateInfo patchInfo)
        {
            var changedList = patchInfo.NewFileInfoMap.GetList();

            changedList = changedList.FindAll(x => x.Value.FileLevel < 2);
            if (changedList == null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < changedList.Count; i++)
                {
                    if (_CancellationTokenSource.IsCancellationRequested)
                    {
                        _CancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }

                    if (RecoverCheckingPercentage != 0)
                    {
                        // Reports inside the final 10 percent: after 5 of 10 files, 10 + 80 + 5 =
                        // 95.
                        var progress = PreparationPercentage + UpdateTotalPercentage + (int)((double)(i + 1) / changedList.Count * RecoverCheckingPercentage);
                        OnRecoverCheckProgressEvent(progress, 0);
                    }
                    KeyValuePair<string, FileInfo> item = changedList[i];
                    bool needsRecovery = false;

                    // Files excluded for a pending language package update are neither checked nor
                    // repaired.
                    if (_NeedsLanguagePackageUpdate && _LanguagePackageUpdateFiles != null &&
                        _LanguagePackageUpdateFiles.ExcludingFiles.Exists(item.Value.FileName))
                    {
                        continue;
                    }

                    if (!File.Exists(_InstallPath + "\\" + item.Value.FileName))
                    {
                        needsRecovery = true;
                    }
                    else
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(_InstallPath + "\\" + item.Value.FileName);
                        if (fi.Length != item.Value.FileSize)
                        {
                            needsRecovery = true;
                        }
                    }

                    PatchInfo tempPatchInfo;
                    if (needsRecovery
                        && _PatchInfo.NewPatchInfoMap.Find(item.Value.FileName, out tempPatchInfo) == FileInfoMapError.None)
                    {
                        var repairInfo = new UpdateFileInfo(item.Value, tempPatchInfo,
                            UpdateFileType.Null, _RepositoryAddress, _Game.GameId, _PatchInfo.NewGlobalVersion);
                        patchInfo.AddRecoverList(item.Key, repairInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Entries with child parts are expanded into their parts, then every file is downloaded
        /// and applied one at a time. Cancellation or a failed download returns false. Paths
        /// outside the patch folder are reported and skipped.
        /// </summary>
        private async Task<bool> RecoverFilesAsync(string downlodPatchPath)
        {
            Logger.Instance.Debug("RecoverFilesAsync");
            if (_PatchInfo != null)
            {
                List<UpdateFileInfo> updateFiles = new List<UpdateFileInfo>();
                List<UpdateFileInfo> recoveryPatchFiles = _PatchInfo.GetRecoverList();
                foreach (var item in recoveryPatchFiles)
                {
                    // Add child list to rescue list
                    if (item.ChildFileList != null && item.ChildFileList.Count > 0)
                    {
                        updateFiles.AddRange(item.ChildFileList);
                    }
                    else
                    {
                        updateFiles.Add(item);
                    }
                }

                foreach (var updateFileInfo in updateFiles)
                {
                    if (_CancellationTokenSource.IsCancellationRequested)
                    {
                        return false;
                    }

                    string recoverFilePath = downlodPatchPath + "Patch\\" + updateFileInfo.DestinationFilePath;
                    if (!IsInsideFolder(downlodPatchPath, recoverFilePath))
                    {
                        OnUpdateError(new UpdateErrorData { ErrorCode = 18, DetailErrorMsg = "PD_" + recoverFilePath });
                        continue;
                    }

                    if (!await DownloadByHttpWebRequester(
                        _CancellationTokenSource.Token,
                        recoverFilePath,
                        updateFileInfo.DownloadUrl,
                        downloadSize =>
                        {
                            // Files are handled one at a time here, so a plain addition is enough.
                            // Progress runs from 0 to 100 over the recovery total: 500 of 2000
                            // bytes gives 25.
                            _CurrentDownloadSize += downloadSize;
                            var recoverDownloadProgress = (int)Math.Truncate((double)_CurrentDownloadSize / _DownloadTotalSize * 100);
                            OnRecoverProgressEvent(recoverDownloadProgress, _CurrentDownloadSize);
                        },
                        true))
                    {
                        return false;
                    }

                    // The recovery list is passed as the lookup list, so the last part of a split
                    // archive finds its sibling parts among the recovery entries.
                    await DecompressAndPatchAsync(downlodPatchPath, recoveryPatchFiles, updateFileInfo);
                }
            }
            return true;
        }
    }
}
