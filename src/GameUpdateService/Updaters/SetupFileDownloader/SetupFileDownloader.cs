/*
 * Downloads a list of setup files over HTTP into one folder and reports everything through the
 * base class's install events. Start and Resume each create a fresh cancellation source and run
 * the download loop on a background task, and Stop and Pause cancel that source. The loop first
 * asks for the remote size of every URL and sums the sizes to get the denominator for progress. A
 * local file whose length already matches its remote size is counted as done and skipped. Each
 * remaining file is downloaded in turn, and its progress increments are added to
 * CurrentDownloadSize. Cancellation ends in OnInstallStop, and any other failure ends in
 * OnInstallError.
 */
using Gaffeine.Data.Models.Update;
using GameUpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FileInfo = System.IO.FileInfo;

namespace GameUpdateService.Updaters.SetupFileDownloader
{
    internal class SetupFileDownloader : SetupDownloaderBase
    {
        /// <summary>
        /// Start and Resume replace this source before each run, and Stop and Pause cancel
        /// whichever source is current at that moment.
        /// </summary>
        CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();
        private async Task<bool> GameInstallerDownloadByHttpWebRequestAsync()
        {
            try
            {
                OnInstallStart();

                // An empty URL list or download path stops the run before any request is made.
                if (_FullDownloadUrlList.Count() <= 0 || string.IsNullOrEmpty(_DownloadPath))
                {
                    OnInstallError(new UpdateErrorData() { ErrorCode = (int)UpdateErrorCode.Setup_NoDownloadList });
                    return false;
                }

                HttpWebRequester commonHttpWebRequester = new HttpWebRequester();
                // The result maps each URL to its remote size, and null means the lookup failed. A
                // URL missing from the map skips the already-downloaded check below and is always
                // downloaded.
                Dictionary<string, long> totalSizes = await commonHttpWebRequester.GetFileTotalSize(_FullDownloadUrlList, CancellationToken.None);
                if (totalSizes == null)
                {
                    OnInstallError(new UpdateErrorData() { ErrorCode = (int)UpdateErrorCode.Patch_DamagedLocalFile });
                    return false;
                }

                // For example, sizes of 100 and 300 give 400, which every progress percentage
                // below divides by.
                DownloadTotalSize = (totalSizes.Values.Sum((x) => x));
                OnInstallPrepare(DownloadTotalSize);

                foreach (var url in _FullDownloadUrlList)
                {
                    if (_CancellationTokenSource.Token.IsCancellationRequested)
                    {
                        // Throwing here hands control to the catch below, so cancelling between
                        // files is reported as a stop, not as an error.
                        _CancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }

                    string[] urlToken = url.Split('/');
                    // The local name is the last '/' segment, so ".../x/setup.exe" is saved as
                    // setup.exe inside _DownloadPath.
                    string localFilePath = Path.Combine(_DownloadPath, urlToken.LastOrDefault());
                    if (totalSizes.ContainsKey(url))
                    {
                        FileInfo localFileInfo = new FileInfo(localFilePath);
                        // A file is skipped only when its length equals the remote size exactly,
                        // so a partial file is downloaded again. With 100 of 400 bytes counted,
                        // progress is 25.
                        if (File.Exists(localFileInfo.FullName) && localFileInfo.Length == totalSizes[url])
                        {
                            CurrentDownloadSize += localFileInfo.Length;
                            var progress = (int)System.Math.Truncate(((double)CurrentDownloadSize / DownloadTotalSize) * 100);
                            OnInstallProgress(progress, CurrentDownloadSize);
                            continue;
                        }
                    }

                    // DownloadByHttpWebRequester already raises the error event on failure, so
                    // this method only stops here.
                    var outcome = await DownloadByHttpWebRequester(_CancellationTokenSource.Token, localFilePath, url, true);
                    if (outcome == false)
                    {
                        return false;
                    }
                }

                OnInstallComplete();
            }
            catch (OperationCanceledException e)
            {
                NCLog.Logger.Instance.Error(e);
                OnInstallStop();
                return false;
            }
            catch (Exception e)
            {
                NCLog.Logger.Instance.Error(e);
                OnInstallError(new UpdateErrorData()
                {
                    ErrorException = e,
                    ErrorCode = (int)UpdateErrorCode.Setup_FC,
                    DetailErrorMsg = "SG"
                });
                return false;
            }

            return true;
        }
        private async Task<bool> DownloadByHttpWebRequester(CancellationToken token, string destinationPath, string url, bool isSend = true)
        {
            try
            {
                var commonHttpWebRequester = new HttpWebRequester();
                // Each event carries an increment, not a running total. For example, 100 already
                // counted plus 50 of 400 gives Truncate(37.5) = 37.
                commonHttpWebRequester.DownloadProgressChanged += (long downloadSize) =>
                {
                    this.CurrentDownloadSize += downloadSize;

                    var progress = (int)System.Math.Truncate(((double)this.CurrentDownloadSize / DownloadTotalSize) * 100);
                    OnInstallProgress(progress, CurrentDownloadSize);
                };

                await commonHttpWebRequester.DownloadFileByHttpWebRequest(token, destinationPath, url, isSend);
                return true;
            }
            catch (OperationCanceledException)
            {
                // Rethrowing lets the outer loop's catch treat it as a stop.
                throw;
            }
            catch (Exception e)
            {
                // The failing URL is appended to the detail message.
                OnInstallError(new UpdateErrorData()
                {
                    ErrorException = e,
                    ErrorCode = (int)UpdateErrorCode.Setup_FC,
                    DetailErrorMsg = "SD_" + url
                });
                return false;
            }
        }

        protected override void OnInstallProgress(int progress, long downloadSize)
        {
            base.OnInstallProgress(progress, downloadSize);
        }

        public override void Init(IList<string> fileList, string downloadPath)
        {
            this._FullDownloadUrlList = fileList;
            this._DownloadPath = downloadPath;
        }
        public override void Start()
        {
            _CancellationTokenSource = new CancellationTokenSource();
            // The task is not awaited and its bool result is dropped, so callers learn the outcome
            // only through the install events.
            Task.Run(() => GameInstallerDownloadByHttpWebRequestAsync());
        }
        public override void Stop()
        {
            _CancellationTokenSource.Cancel();
        }
        public override void Resume()
        {
            _CancellationTokenSource = new CancellationTokenSource();
            // This is the same as Start. Files that already finished pass the size check and are
            // skipped, so resuming works one whole file at a time.
            Task.Run(() => GameInstallerDownloadByHttpWebRequestAsync());
        }
        public override void Pause()
        {
            _CancellationTokenSource.Cancel();
        }
    }
}
