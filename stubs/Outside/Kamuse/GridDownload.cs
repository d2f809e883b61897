// Stand-in for the grid download SDK's static API: only the members the setup file downloader calls.
using System;
using System.Collections.Generic;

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
		/// <summary>Bytes the whole job will download.</summary>
		public ulong TotalSize;
	}

	public struct ST_GDX_JOB_PROGRESSEX
	{
		/// <summary>Bytes received so far for the job.</summary>
		public ulong FileRecvSize;

		/// <summary>Job progress, 0 to 100.</summary>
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

	/// <summary>An event with no data.</summary>
	public delegate void GdxEvent();

	/// <summary>A job event with no data beyond the job id.</summary>
	public delegate void GdxJobEvent(int job);

	/// <summary>A job event with data.</summary>
	public delegate void GdxJobRefEvent<T>(int job, ref T data) where T : struct;

	/// <summary>An event with data, not tied to a job.</summary>
	public delegate void GdxRefEvent<T>(ref T data) where T : struct;

	/// <summary>Reports a size in bytes.</summary>
	public delegate void GdxSizeEvent(long size);

	/// <summary>
	/// All calls and events are static. Events are raised for every job; handlers filter by job id
	/// where they care.
	/// </summary>
	public static class GridDownload
	{
		private sealed class Job
		{
			public readonly List<(string Url, string DownloadDir, string FileName, long Size)> Files =
				new List<(string, string, string, long)>();

			public string Name;

			public string AccountName;

			public bool AskResume;

			public bool ForceResume;

			public bool NoticeResumeRequest;

			public bool StopRequested;
		}

		private static readonly object SyncRoot = new object();

		private static readonly Dictionary<int, Job> Jobs = new Dictionary<int, Job>();

		private static readonly List<string> SizeCheckUrls = new List<string>();

		private static bool _Initialized;

		private static string _ConfigName;

		/// <summary>Job ids start at 1; 0 means "no job".</summary>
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
			lock (SyncRoot)
			{
				if (_Initialized)
				{
					return eGDX_RESULT.E_GDX_ALREADY_INITIALIZE;
				}

				_Initialized = true;
				return eGDX_RESULT.E_GDX_OK;
			}
		}

		public static void SetConfig(string configName)
		{
			lock (SyncRoot)
			{
				_ConfigName = configName;
			}
		}

		/// <summary>
		/// Creates an empty job and returns its id (never 0) through <paramref name="job"/>.
		/// </summary>
		public static void CreateJob(ref int job, string jobName, string accountName)
		{
			lock (SyncRoot)
			{
				var id = ++_LastJobId;
				Jobs[id] = new Job { Name = jobName, AccountName = accountName };
				job = id;
			}
		}

		public static void DestroyJob(int job)
		{
			lock (SyncRoot)
			{
				Jobs.Remove(job);
			}
		}

		/// <summary>
		/// Adds one file to the job: it is downloaded from <paramref name="url"/> to
		/// <paramref name="fileName"/> in <paramref name="downloadDir"/>. A size of -1 means unknown.
		/// </summary>
		public static void AddFile(int job, string url, string downloadDir, string fileName, long size)
		{
			lock (SyncRoot)
			{
				GetJob(job).Files.Add((url, downloadDir, fileName, size));
			}
		}

		/// <summary>
		/// Marks the job to ask before resuming a download left unfinished (OnJobRequestResume).
		/// </summary>
		public static void SetResumeAsk(int job)
		{
			lock (SyncRoot)
			{
				GetJob(job).AskResume = true;
			}
		}

		/// <summary>
		/// The answer to OnJobRequestResume.
		/// </summary>
		public static void SetResume(int job, bool forceResume, bool noticeResumeRequest)
		{
			lock (SyncRoot)
			{
				if (Jobs.TryGetValue(job, out var entry))
				{
					entry.ForceResume = forceResume;
					entry.NoticeResumeRequest = noticeResumeRequest;
				}
			}
		}

		public static void StartJob(int job)
		{
			throw new NotImplementedException("Downloading a job is not implemented in this stand-in yet.");
		}

		/// <summary>
		/// Stops the job's transfer. Stopping a job that does not run (or id 0) does nothing.
		/// </summary>
		public static void StopStop(int job)
		{
			lock (SyncRoot)
			{
				if (Jobs.TryGetValue(job, out var entry))
				{
					entry.StopRequested = true;
				}
			}
		}

		public static void AddFileSizeCheck(string url)
		{
			lock (SyncRoot)
			{
				SizeCheckUrls.Add(url);
			}
		}

		public static void StartFileSizeCheck()
		{
			throw new NotImplementedException("The file size check is not implemented in this stand-in yet.");
		}

		private static Job GetJob(int job)
		{
			if (!Jobs.TryGetValue(job, out var entry))
			{
				throw new ArgumentException($"No job with id {job}.", nameof(job));
			}

			return entry;
		}
	}
}
