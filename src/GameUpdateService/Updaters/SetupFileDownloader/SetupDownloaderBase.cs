/*
 * Base class for the setup-file downloaders: derived classes implement Init, Start, Stop, Pause
 * and Resume, then report progress by calling the protected On* helpers, which raise events typed
 * with the delegates declared in GameUpdaterBase. WindowsGameUpdater subscribes to these events
 * and turns them into updater status changes. On the error path the download is stopped first, and
 * the error code may be replaced by one derived from the exception's HRESULT.
 */
using Gaffeine.Data.Consts;
using Gaffeine.Data.Models.Update;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GameUpdateService.Updaters.SetupFileDownloader
{
    abstract class SetupDownloaderBase : ISetupFileDownloader
    {
        protected IList<string> _FullDownloadUrlList;

        protected long CurrentDownloadSize { get; set; }
        protected long DownloadTotalSize { get; set; }

        protected string _DownloadPath;

        public abstract void Init(IList<string> fileList, string downloadPath);
        public abstract void Start();
        public abstract void Stop();
        public abstract void Pause();        
        public abstract void Resume();

        public event GameUpdaterBase.UpdateStartDelegate InstallStart;
        public event GameUpdaterBase.UpdateProgressDelegate InstallProgress;
        public event GameUpdaterBase.UpdateErrorDelegate InstallError;
        public event GameUpdaterBase.UpdatePrepareDelegate InstallPrepare;
        public event GameUpdaterBase.UpdateStopDelegate InstallStop;
        public event GameUpdaterBase.UpdateCompleteDelegate InstallComplete;

        protected virtual void OnInstallStart()
        {
            // The byte counter is cleared before InstallStart is raised, so subscribers and later
            // progress reports start from zero.
            CurrentDownloadSize = 0;
            InstallStart?.Invoke();
        }

        protected virtual void OnInstallProgress(int progress, long currentDownloadSize)
        {
            InstallProgress?.Invoke(progress, currentDownloadSize);
        }

        protected virtual void OnInstallError(UpdateErrorData errorData)
        {
            // Stop runs before the error is translated and raised, so subscribers are notified
            // only after the download has been halted; errorData must not be null.
            Stop();

            if (errorData.ErrorException != null)
            {
                int errorCode = errorData.ErrorCode;
                var hr = Marshal.GetHRForException(errorData.ErrorException);
                // Keeps the low 16 bits of the HRESULT, where a Win32-derived HRESULT carries its
                // Win32 code; for example, 0x80070005 masked with 0xFFFF gives 5.
                var winErrorCode = hr & ((1 << 16) - 1);

                // The original code is passed by ref, so if the converter leaves it untouched, the
                // downloader's own error code is kept.
                Win32ErrorConverter.ConvertWin32ErrorToUpdateError(winErrorCode, ref errorCode);
                errorData.ErrorCode = errorCode;
            } 
            InstallError?.Invoke(errorData);
        }

        protected virtual void OnInstallPrepare(long downloadSize)
        {
            InstallPrepare?.Invoke(downloadSize);
        }

        protected virtual void OnInstallStop()
        {
            InstallStop?.Invoke();
        }

        protected virtual void OnInstallComplete()
        {
            InstallComplete?.Invoke();
        }
    }
}
