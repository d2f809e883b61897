// Stand-in for the entry point of the game's own patch module: only the members the update state machine calls.
// It works on the files it finds under the working path (the game folder):
// - <working>\patch\<rel> are the files the server offers. StartDownload "downloads" each one whose copy at
//   <working>\<rel> is missing or differs by copying it there; StartPacking "packs" each one whose copy is
//   in place by adding <rel> to <working>\packed.txt and deleting it from patch.
// - <working>\backup\<rel> holds the game's executable files. RestoreExecutableFiles copies back each one
//   whose copy at <working>\<rel> is missing or differs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRAVIO.Lineage1
{
    /// <summary>
    /// Start* and RestoreExecutableFiles run in the background and report through the registered
    /// callbacks: progress per item, then the finish callback, then the result callback. Stop*
    /// cancels the running work, which then finishes with <see cref="FinishInfo.FinishState.Cancel"/>.
    /// </summary>
    public class L1UpdateProvider
    {
        private const string PatchFolder = "patch";

        private const string BackupFolder = "backup";

        private const string PackedListFile = "packed.txt";

        private readonly object _SyncRoot = new object();

        private string _WorkingPath = string.Empty;

        private Action<ProgressInfo> _DownloadProgress;

        private Action<ProgressInfo> _PackingProgress;

        private Action<FinishInfo> _FinishInfoCallback;

        private Action<ResultInfo> _ResultInfoCallback;

        private volatile bool _DownloadStopRequested;

        private volatile bool _PackingStopRequested;

        public string GetWorkingPath()
        {
            lock (_SyncRoot)
            {
                return _WorkingPath;
            }
        }

        public void SetWorkingPath(string path)
        {
            lock (_SyncRoot)
            {
                _WorkingPath = path ?? string.Empty;
            }
        }

        /// <summary>
        /// The update server the module talks to; the stand-in talks to none.
        /// </summary>
        public void SetServerType(ServerType serverType)
        {
        }

        /// <summary>
        /// The layout of the packed game data; the stand-in packs into a list.
        /// </summary>
        public void SetPackingVersion(PackingVersion packingVersion)
        {
        }

        /// <summary>
        /// Progress of StartDownload and of RestoreExecutableFiles.
        /// </summary>
        public void SetDownloadProgress(Action<ProgressInfo> callback)
        {
            lock (_SyncRoot)
            {
                _DownloadProgress = callback;
            }
        }

        public void SetPackingProgress(Action<ProgressInfo> callback)
        {
            lock (_SyncRoot)
            {
                _PackingProgress = callback;
            }
        }

        public void SetFinishInfoCallback(Action<FinishInfo> callback)
        {
            lock (_SyncRoot)
            {
                _FinishInfoCallback = callback;
            }
        }

        public void SetResultInfoCallback(Action<ResultInfo> callback)
        {
            lock (_SyncRoot)
            {
                _ResultInfoCallback = callback;
            }
        }

        /// <summary>
        /// Every file waiting in patch still has to be packed, downloaded or not.
        /// </summary>
        public UpdateOverview GetUpdateOverview()
        {
            var downloadCount = GetDownloadItems().Count;
            return new UpdateOverview
            {
                DownloadFileCount = downloadCount,
                PackingFileCount = downloadCount + GetPackingItems().Count
            };
        }

        public RecoveryOverview GetRecoveryOverview()
        {
            return new RecoveryOverview { RecoveryFileCount = GetRecoveryItems().Count };
        }

        public void StartDownload()
        {
            _DownloadStopRequested = false;
            var workingPath = GetWorkingPath();
            RunInBackground(GetDownloadItems(), _DownloadProgress, () => _DownloadStopRequested,
                rel => CopyFile(Path.Combine(workingPath, PatchFolder, rel), Path.Combine(workingPath, rel)));
        }

        public void StopDownload()
        {
            _DownloadStopRequested = true;
        }

        public void StartPacking()
        {
            _PackingStopRequested = false;
            var workingPath = GetWorkingPath();
            RunInBackground(GetPackingItems(), _PackingProgress, () => _PackingStopRequested, rel =>
            {
                File.AppendAllText(Path.Combine(workingPath, PackedListFile), rel + Environment.NewLine);
                File.Delete(Path.Combine(workingPath, PatchFolder, rel));
            });
        }

        public void StopPacking()
        {
            _PackingStopRequested = true;
        }

        /// <summary>
        /// Restores the game's executable files; reports through the download progress callback.
        /// </summary>
        public void RestoreExecutableFiles()
        {
            _DownloadStopRequested = false;
            var workingPath = GetWorkingPath();
            RunInBackground(GetRecoveryItems(), _DownloadProgress, () => _DownloadStopRequested,
                rel => CopyFile(Path.Combine(workingPath, BackupFolder, rel), Path.Combine(workingPath, rel)));
        }

        /// <summary>
        /// Reports the number of items done (0 first, then after each item), stopping at the first
        /// stop request or file error; then the finish and the result of this run.
        /// </summary>
        private void RunInBackground(IList<string> items, Action<ProgressInfo> progress, Func<bool> stopRequested,
            Action<string> work)
        {
            Action<FinishInfo> finish;
            Action<ResultInfo> result;
            lock (_SyncRoot)
            {
                finish = _FinishInfoCallback;
                result = _ResultInfoCallback;
            }

            Task.Run(() =>
            {
                var state = FinishInfo.FinishState.Success;
                var errors = new List<ExceptionInfo>();
                progress?.Invoke(new ProgressInfo { currentOrderInTotalItems = 0, totalOrderInTotalItems = items.Count });
                for (var i = 0; i < items.Count; i++)
                {
                    if (stopRequested())
                    {
                        state = FinishInfo.FinishState.Cancel;
                        break;
                    }

                    try
                    {
                        work(items[i]);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        state = FinishInfo.FinishState.Error;
                        errors.Add(new ExceptionInfo(ExceptionCode.FileAccess, items[i] + ": " + e.Message));
                        break;
                    }

                    progress?.Invoke(new ProgressInfo { currentOrderInTotalItems = i + 1, totalOrderInTotalItems = items.Count });
                }

                finish?.Invoke(new FinishInfo(state));
                result?.Invoke(new ResultInfo(errors));
            });
        }

        /// <summary>
        /// Patch files whose copy in the working path is missing or differs.
        /// </summary>
        private List<string> GetDownloadItems()
        {
            return GetChangedFiles(PatchFolder, true);
        }

        /// <summary>
        /// Patch files already in place in the working path.
        /// </summary>
        private List<string> GetPackingItems()
        {
            return GetChangedFiles(PatchFolder, false);
        }

        private List<string> GetRecoveryItems()
        {
            return GetChangedFiles(BackupFolder, true);
        }

        /// <summary>
        /// Paths relative to the folder of its files whose copy in the working path differs (or, with
        /// changed false, is the same).
        /// </summary>
        private List<string> GetChangedFiles(string folder, bool changed)
        {
            var workingPath = GetWorkingPath();
            var source = Path.Combine(workingPath, folder);
            if (!Directory.Exists(source))
            {
                return new List<string>();
            }

            return Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Select(x => x.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                .Where(x => changed != IsSameFile(Path.Combine(source, x), Path.Combine(workingPath, x)))
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
        }

        private static bool IsSameFile(string source, string target)
        {
            return File.Exists(target) && File.ReadAllBytes(source).SequenceEqual(File.ReadAllBytes(target));
        }

        private static void CopyFile(string source, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }
    }
}
