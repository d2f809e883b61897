// Stand-in for the grid download SDK's static API: only the members the setup file downloader calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Kamuse
{
    /// <summary>
    /// Result of <see cref="GridDownload.Initailize"/>.
    /// </summary>
    public enum eGDX_RESULT
    {
        E_GDX_OK = 0,
        E_GDX_ALREADY_INITIALIZE = 1,
        E_GDX_INITIALIZE_FAILED = 2,
    }

    public struct ST_GDX_ENGINE_UPDATE_INITIALIZE
    {
    }

    public struct ST_GDX_ENGINE_UPDATE_PROGRESS
    {
    }

    public struct ST_GDX_DOWNLOAD_DATA
    {
    }

    public struct ST_GDX_DOWNLOAD_DATA_PROGRESS
    {
    }

    public struct ST_GDX_JOB_INITIALIZE
    {
        /// <summary>
        /// Bytes the whole job will download.
        /// </summary>
        public ulong TotalSize;
    }

    public struct ST_GDX_JOB_PROGRESSEX
    {
        /// <summary>
        /// Bytes received so far for the job.
        /// </summary>
        public ulong FileRecvSize;

        /// <summary>
        /// Job progress, 0 to 100.
        /// </summary>
        public int Percent;
    }

    public struct ST_GDX_JOB_COMPLETE
    {
    }

    public struct ST_GDX_JOB_FILE_COMPLETE
    {
    }

    public struct ST_GDX_JOB_ERROR
    {
        public int ErrorType;

        public string DetailInfo;
    }

    /// <summary>
    /// An event with no data.
    /// </summary>
    public delegate void GdxEvent();

    /// <summary>
    /// A job event with no data beyond the job id.
    /// </summary>
    public delegate void GdxJobEvent(int job);

    /// <summary>
    /// A job event with data.
    /// </summary>
    public delegate void GdxJobRefEvent<T>(int job, ref T data) where T : struct;

    /// <summary>
    /// An event with data, not tied to a job.
    /// </summary>
    public delegate void GdxRefEvent<T>(ref T data) where T : struct;

    /// <summary>
    /// Reports a size in bytes.
    /// </summary>
    public delegate void GdxSizeEvent(long size);

    /// <summary>
    /// All calls and events are static. Events are raised for every job; handlers filter by job id
    /// where they care. Jobs and size checks run on their own threads and download over HTTP.
    /// </summary>
    public static class GridDownload
    {
        private sealed class Job
        {
            public readonly List<(string Url, string DownloadDir, string FileName, long Size)> Files =
                new List<(string, string, string, long)>();

            public bool AskResume;

            public bool ForceResume;

            public bool StopRequested;
        }

        private static readonly object _SyncRoot = new object();

        private static readonly Dictionary<int, Job> _Jobs = new Dictionary<int, Job>();

        private static readonly List<string> _SizeCheckUrls = new List<string>();

        private static bool _Initialized;

        /// <summary>
        /// Job ids start at 1; 0 means "no job".
        /// </summary>
        private static int _LastJobId;

        public static event GdxRefEvent<ST_GDX_ENGINE_UPDATE_INITIALIZE> OnEngineUpdateInitialized;

        public static event GdxEvent OnEngineUpdateCompleted;

        public static event GdxRefEvent<ST_GDX_ENGINE_UPDATE_PROGRESS> OnEngineUpdateProgress;

        public static event GdxEvent OnEngineUpdateCreateDirFailed;

        public static event GdxEvent OnEngineUpdateFailed;

        public static event GdxRefEvent<ST_GDX_DOWNLOAD_DATA_PROGRESS> OnDataDownloadProgress;

        public static event GdxRefEvent<ST_GDX_DOWNLOAD_DATA> OnDataDownloadCompleted;

        public static event GdxEvent OnDataDownloadFailed;

        public static event GdxSizeEvent OnFileSizeCheckCompleted;

        public static event GdxEvent OnFileSizeCheckFailed;

        public static event GdxJobRefEvent<ST_GDX_JOB_INITIALIZE> OnJobInitialized;

        public static event GdxJobRefEvent<ST_GDX_JOB_PROGRESSEX> OnJobProgress;

        public static event GdxJobRefEvent<ST_GDX_JOB_COMPLETE> OnJobCompleted;

        public static event GdxJobRefEvent<ST_GDX_JOB_FILE_COMPLETE> OnJobFileCompleted;

        public static event GdxJobRefEvent<ST_GDX_JOB_ERROR> OnJobError;

        public static event GdxJobEvent OnJobRequestResume;

        /// <summary>
        /// The first call gives E_GDX_OK, every later one E_GDX_ALREADY_INITIALIZE.
        /// </summary>
        public static eGDX_RESULT Initailize()
        {
            lock (_SyncRoot)
            {
                if (_Initialized)
                {
                    return eGDX_RESULT.E_GDX_ALREADY_INITIALIZE;
                }

                _Initialized = true;
                return eGDX_RESULT.E_GDX_OK;
            }
        }

        /// <summary>
        /// Names the SDK's configuration; the stand-in needs none.
        /// </summary>
        public static void SetConfig(string configName)
        {
        }

        /// <summary>
        /// Creates an empty job and returns its id (never 0) through <paramref name="job"/>.
        /// </summary>
        public static void CreateJob(ref int job, string jobName, string accountName)
        {
            lock (_SyncRoot)
            {
                var id = ++_LastJobId;
                _Jobs[id] = new Job();
                job = id;
            }
        }

        public static void DestroyJob(int job)
        {
            lock (_SyncRoot)
            {
                _Jobs.Remove(job);
            }
        }

        /// <summary>
        /// Adds one file to the job: it is downloaded from <paramref name="url"/> to
        /// <paramref name="fileName"/> in <paramref name="downloadDir"/>. A size of -1 means unknown.
        /// </summary>
        public static void AddFile(int job, string url, string downloadDir, string fileName, long size)
        {
            lock (_SyncRoot)
            {
                GetJob(job).Files.Add((url, downloadDir, fileName, size));
            }
        }

        /// <summary>
        /// Marks the job to ask before resuming a download left unfinished (OnJobRequestResume).
        /// </summary>
        public static void SetResumeAsk(int job)
        {
            lock (_SyncRoot)
            {
                GetJob(job).AskResume = true;
            }
        }

        /// <summary>
        /// The answer to OnJobRequestResume.
        /// </summary>
        public static void SetResume(int job, bool forceResume, bool noticeResumeRequest)
        {
            lock (_SyncRoot)
            {
                if (_Jobs.TryGetValue(job, out var entry))
                {
                    entry.ForceResume = forceResume;
                }
            }
        }

        /// <summary>
        /// Downloads the job's files on a thread of its own: OnJobInitialized with the total size,
        /// OnJobProgress as bytes arrive, OnJobFileCompleted per file, then OnJobCompleted; a failure
        /// raises OnJobError instead. A file left partly downloaded is continued from its length when
        /// the job asks (OnJobRequestResume) and SetResume forces the resume; otherwise it starts over.
        /// </summary>
        public static void StartJob(int job)
        {
            Job entry;
            lock (_SyncRoot)
            {
                entry = GetJob(job);
                entry.StopRequested = false;
            }

            new Thread(() => RunJob(job, entry)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops the job's transfer. Stopping a job that does not run (or id 0) does nothing.
        /// </summary>
        public static void StopStop(int job)
        {
            lock (_SyncRoot)
            {
                if (_Jobs.TryGetValue(job, out var entry))
                {
                    entry.StopRequested = true;
                }
            }
        }

        public static void AddFileSizeCheck(string url)
        {
            lock (_SyncRoot)
            {
                _SizeCheckUrls.Add(url);
            }
        }

        /// <summary>
        /// Asks the server the size of every URL added by AddFileSizeCheck, on a thread of its own,
        /// then raises OnFileSizeCheckCompleted with their sum, or OnFileSizeCheckFailed.
        /// </summary>
        public static void StartFileSizeCheck()
        {
            List<string> urls;
            lock (_SyncRoot)
            {
                urls = new List<string>(_SizeCheckUrls);
                _SizeCheckUrls.Clear();
            }

            new Thread(() =>
            {
                long total;
                try
                {
                    total = urls.Sum(GetRemoteSize);
                }
                catch (Exception)
                {
                    OnFileSizeCheckFailed?.Invoke();
                    return;
                }

                OnFileSizeCheckCompleted?.Invoke(total);
            }) { IsBackground = true }.Start();
        }

        private static void RunJob(int job, Job entry)
        {
            var files = entry.Files.ToList();
            try
            {
                var sizes = files.Select(file => file.Size >= 0 ? file.Size : GetRemoteSize(file.Url)).ToList();
                long total = sizes.Sum();
                var initialize = new ST_GDX_JOB_INITIALIZE { TotalSize = (ulong)total };
                OnJobInitialized?.Invoke(job, ref initialize);

                var partial = files.Where((file, i) => LocalLength(file.DownloadDir, file.FileName) is long length && length > 0 && length < sizes[i]);
                if (entry.AskResume && partial.Any())
                {
                    OnJobRequestResume?.Invoke(job);
                }

                long received = 0;
                for (int i = 0; i < files.Count; i++)
                {
                    Directory.CreateDirectory(files[i].DownloadDir);
                    var path = Path.Combine(files[i].DownloadDir, files[i].FileName);
                    long offset = LocalLength(files[i].DownloadDir, files[i].FileName) ?? 0;
                    if (offset > sizes[i] || (offset < sizes[i] && !entry.ForceResume))
                    {
                        offset = 0;
                    }

                    received += offset;
                    if (offset < sizes[i] && !Download(job, entry, files[i].Url, path, offset, total, ref received))
                    {
                        return;
                    }

                    var fileComplete = new ST_GDX_JOB_FILE_COMPLETE();
                    OnJobFileCompleted?.Invoke(job, ref fileComplete);
                }

                var complete = new ST_GDX_JOB_COMPLETE();
                OnJobCompleted?.Invoke(job, ref complete);
            }
            catch (Exception e)
            {
                var error = new ST_GDX_JOB_ERROR
                {
                    ErrorType = (e as WebException)?.Response is HttpWebResponse response ? (int)response.StatusCode : -1,
                    DetailInfo = e.Message
                };
                OnJobError?.Invoke(job, ref error);
            }
        }

        /// <summary>
        /// Writes the URL's bytes from <paramref name="offset"/> on into the file; false when the job
        /// was stopped on the way (no event then: the caller of StopStop reports the stop).
        /// </summary>
        private static bool Download(int job, Job entry, string url, string path, long offset, long total, ref long received)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (offset > 0)
            {
                request.AddRange(offset);
            }

            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = new FileStream(path, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                var buffer = new byte[16384];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (entry.StopRequested)
                    {
                        return false;
                    }

                    output.Write(buffer, 0, read);
                    received += read;
                    var progress = new ST_GDX_JOB_PROGRESSEX
                    {
                        FileRecvSize = (ulong)received,
                        Percent = total == 0 ? 100 : (int)(received * 100 / total)
                    };
                    OnJobProgress?.Invoke(job, ref progress);
                }
            }

            return true;
        }

        private static long GetRemoteSize(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            using (var response = request.GetResponse())
            {
                return response.ContentLength;
            }
        }

        private static long? LocalLength(string downloadDir, string fileName)
        {
            var file = new FileInfo(Path.Combine(downloadDir, fileName));
            return file.Exists ? file.Length : (long?)null;
        }

        private static Job GetJob(int job)
        {
            if (!_Jobs.TryGetValue(job, out var entry))
            {
                throw new ArgumentException($"No job with id {job}.", nameof(job));
            }

            return entry;
        }
    }
}
