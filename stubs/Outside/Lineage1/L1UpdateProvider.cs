// Stand-in for the entry point of the game's own patch module: only the members the update state machine calls.
using System;

namespace PRIRAVIO.Lineage1
{
	/// <summary>
	/// Start* and RestoreExecutableFiles run in the background and report through the registered
	/// callbacks: progress per item, then the finish callback, then the result callback. Stop*
	/// cancels the running work, which then finishes with <see cref="FinishInfo.FinishState.Cancel"/>.
	/// </summary>
	public class L1UpdateProvider
	{
		private readonly object _SyncRoot = new object();

		private string _WorkingPath = string.Empty;

		private ServerType _ServerType = ServerType.Live;

		private PackingVersion _PackingVersion = PackingVersion.v2;

		private Action<ProgressInfo> _DownloadProgress;

		private Action<ProgressInfo> _PackingProgress;

		private Action<FinishInfo> _FinishInfoCallback;

		private Action<ResultInfo> _ResultInfoCallback;

		private volatile bool _DownloadStopRequested;

		private volatile bool _PackingStopRequested;

		public L1UpdateProvider()
		{
		}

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

		public void SetServerType(ServerType serverType)
		{
			lock (_SyncRoot)
			{
				_ServerType = serverType;
			}
		}

		public void SetPackingVersion(PackingVersion packingVersion)
		{
			lock (_SyncRoot)
			{
				_PackingVersion = packingVersion;
			}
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

		public UpdateOverview GetUpdateOverview()
		{
			throw new NotImplementedException("The update overview is not implemented in this stand-in yet.");
		}

		public RecoveryOverview GetRecoveryOverview()
		{
			throw new NotImplementedException("The recovery overview is not implemented in this stand-in yet.");
		}

		public void StartDownload()
		{
			_DownloadStopRequested = false;
			throw new NotImplementedException("Downloading is not implemented in this stand-in yet.");
		}

		public void StopDownload()
		{
			_DownloadStopRequested = true;
		}

		public void StartPacking()
		{
			_PackingStopRequested = false;
			throw new NotImplementedException("Packing is not implemented in this stand-in yet.");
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
			throw new NotImplementedException("Restoring is not implemented in this stand-in yet.");
		}
	}
}
