/*
 * Gives the same install contract as the HTTP downloader, but the work is done by the Kamuse
 * GridDownload SDK, and the outcome arrives through the SDK's static events. Init stores the file
 * list and download path, initializes the SDK, and applies the config name. Start and Resume
 * subscribe this object's handlers, create a job under the account name, add every file, enable
 * the resume prompt and start the job. From then on the handlers drive the install events. The
 * OnInstallComplete and OnInstallStop overrides unsubscribe every handler and destroy the job, so
 * each run subscribes afresh. Stop and Pause behave identically.
 */
using Kamuse;
using System.Collections.Generic;
using Gaffeine.Data.Models.Update;

namespace GameUpdateService.Updaters.SetupFileDownloader
{
    internal class SetupFileKamuseDownloader : SetupDownloaderBase
    {
        /// <summary>
        /// CreateJob writes the job handle here. A value of 0 means no job, and
        /// DisposeKamuseDownloads relies on that to decide whether to call DestroyJob.
        /// </summary>
        private int _CurrentKamuseJob = 0;

        private const string KamuseDefaultName = "kamuse";
        private const string KamusePrefix = "ncl2_";
        /// <summary>
        /// Both names default to "ncl2_kamuse". The constructor replaces only the part after the
        /// prefix, so a ConfigName of "abc" becomes "ncl2_abc".
        /// </summary>
        private string _KamuseAccountName = KamusePrefix + KamuseDefaultName;
        private string _KamuseConfigName = KamusePrefix + KamuseDefaultName;

        public SetupFileKamuseDownloader(KamuseConfigData configData)
        {
            // A null configData, or an empty name, leaves the matching default in place.
            if (string.IsNullOrEmpty(configData?.ConfigName) == false)
                _KamuseConfigName = KamusePrefix + configData?.ConfigName;

            if (string.IsNullOrEmpty(configData?.AccountName) == false)
                _KamuseAccountName = KamusePrefix + configData?.AccountName;
        }

        public override void Init(IList<string> fileList, string downloadPath)
        {
            _FullDownloadUrlList = fileList;
            _DownloadPath = downloadPath;

            // SetConfig is applied only on E_GDX_OK. An already-initialized SDK keeps its earlier
            // config. A failed initialization is only logged, and no install error is raised.
            var ret = GridDownload.Initailize();
            if (ret == eGDX_RESULT.E_GDX_OK)
                GridDownload.SetConfig(_KamuseConfigName);
            else if (ret == eGDX_RESULT.E_GDX_ALREADY_INITIALIZE)
                NCLog.Logger.Instance.Info("Already Initialized Kamuse SDK");
            else if (ret == eGDX_RESULT.E_GDX_INITIALIZE_FAILED)
                NCLog.Logger.Instance.Info("Failed Kamuse SDK Initalize");
        }
        public override void Start()
        {
            GameInstallerDownloadByKamuse();
        }
        public override void Stop()
        {
            // StopStop halts the job, and then the OnInstallStop override destroys it and detaches
            // every handler.
            GridDownload.StopStop(_CurrentKamuseJob);
            OnInstallStop();
        }
        public override void Resume()
        {
            GameInstallerDownloadByKamuse();
        }
        public override void Pause()
        {
            GridDownload.StopStop(_CurrentKamuseJob);
            OnInstallStop();
        }

        #region Kamuse method
        private bool GameInstallerDownloadByKamuse()
        {
            // The handlers are attached on every Start or Resume. They are detached only when
            // OnInstallComplete or OnInstallStop runs DisposeKamuseDownloads.
            GridDownload.OnEngineUpdateInitialized += OnGridDown_EngineUpdateInitialized;
            GridDownload.OnEngineUpdateCompleted += OnGridDown_EngineCompleted;
            GridDownload.OnEngineUpdateProgress += OnGridDown_EngineUpdateProgress;
            GridDownload.OnEngineUpdateCreateDirFailed += OnGridDown_EngineUpdateCreateDirFailed;
            GridDownload.OnEngineUpdateFailed += OnGridDown_EngineUpdateFailed;

            GridDownload.OnDataDownloadProgress += OnGridDown_DataDownloadProgress;
            GridDownload.OnDataDownloadCompleted += OnGridDown_DataDownloadCompleted;
            GridDownload.OnDataDownloadFailed += OnGridDown_DataDownloadFailed;

            GridDownload.OnFileSizeCheckCompleted += OnGridDown_FileSizeCheckCompleted;
            GridDownload.OnFileSizeCheckFailed += OnGridDown_FileSizeCheckFailed;

            GridDownload.OnJobInitialized += OnGridDown_JobInitialized;
            GridDownload.OnJobProgress += OnGridDown_JobProgress;
            GridDownload.OnJobCompleted += OnGridDown_JobCompleted;
            GridDownload.OnJobFileCompleted += OnGridDown_JobFileCompleted;
            GridDownload.OnJobError += OnGridDown_JobError;
            GridDownload.OnJobRequestResume += OnGridDown_JobRequestResume;

            // The job handle comes back through ref into _CurrentKamuseJob, and every later
            // GridDownload call uses it.
            GridDownload.CreateJob(ref _CurrentKamuseJob, "", this._KamuseAccountName);
            
            foreach (var url in this._FullDownloadUrlList)
            {
                int index = url.LastIndexOf('/');
                // The saved name is the text after the last '/'. A URL with no '/', or with '/'
                // only at position 0, is left out of the job without any notice. The -1L size is
                // passed for every file.
                if (index > 0)
                {
                    GridDownload.AddFile(_CurrentKamuseJob, url, _DownloadPath, url.Substring(index + 1), -1L);
                }
            }

            // This is set before StartJob, so the SDK may raise OnJobRequestResume, which
            // OnGridDown_JobRequestResume answers.
            GridDownload.SetResumeAsk(_CurrentKamuseJob);
            GridDownload.StartJob(_CurrentKamuseJob);

            // OnInstallStart is raised only after the job has been started, and the method returns
            // true regardless of the SDK results.
            OnInstallStart();
            return true;
        }
        private void DisposeKamuseDownloads()
        {
            GridDownload.OnEngineUpdateInitialized -= OnGridDown_EngineUpdateInitialized;
            GridDownload.OnEngineUpdateCompleted -= OnGridDown_EngineCompleted;
            GridDownload.OnEngineUpdateProgress -= OnGridDown_EngineUpdateProgress;
            GridDownload.OnEngineUpdateCreateDirFailed -= OnGridDown_EngineUpdateCreateDirFailed;
            GridDownload.OnEngineUpdateFailed -= OnGridDown_EngineUpdateFailed;

            GridDownload.OnDataDownloadProgress -= OnGridDown_DataDownloadProgress;
            GridDownload.OnDataDownloadCompleted -= OnGridDown_DataDownloadCompleted;
            GridDownload.OnDataDownloadFailed -= OnGridDown_DataDownloadFailed;

            GridDownload.OnFileSizeCheckCompleted -= OnGridDown_FileSizeCheckCompleted;
            GridDownload.OnFileSizeCheckFailed -= OnGridDown_FileSizeCheckFailed;

            GridDownload.OnJobInitialized -= OnGridDown_JobInitialized;
            GridDownload.OnJobProgress -= OnGridDown_JobProgress;
            GridDownload.OnJobCompleted -= OnGridDown_JobCompleted;
            GridDownload.OnJobFileCompleted -= OnGridDown_JobFileCompleted;
            GridDownload.OnJobError -= OnGridDown_JobError;
            GridDownload.OnJobRequestResume -= OnGridDown_JobRequestResume;

            if (this._CurrentKamuseJob != 0)
            {
                GridDownload.DestroyJob(_CurrentKamuseJob);
                this._CurrentKamuseJob = 0;
            }
        }

        #region Job Handler
        private void OnGridDown_JobRequestResume(int job)
        {
            bool forceresume = true;
            bool NoticeResumeRequest = true;
            // The job argument is ignored, and the current job is told to resume with both flags
            // set to true.
            GridDownload.SetResume(_CurrentKamuseJob, forceresume, NoticeResumeRequest);
        }
        private void OnGridDown_JobError(int job, ref ST_GDX_JOB_ERROR data)
        {
            // Every job error is reported with the Patch_DamagedLocalFile code and the SDK's type
            // and detail. OnInstallError does not dispose, so the job and handlers stay in place
            // after an error.
            NCLog.Logger.Instance.Info($"{data.ErrorType} : {data.DetailInfo}");
            OnInstallError(new UpdateErrorData()
            {
                ErrorCode = (int)UpdateErrorCode.Patch_DamagedLocalFile,
                DetailErrorMsg = $"KE_{data.ErrorType} {data.DetailInfo}"
            });
        }
        private void OnGridDown_JobFileCompleted(int job, ref ST_GDX_JOB_FILE_COMPLETE data)
        {
        }
        private void OnGridDown_JobCompleted(int job, ref ST_GDX_JOB_COMPLETE data)
        {
            OnInstallComplete();
        }
        private void OnGridDown_JobProgress(int job, ref ST_GDX_JOB_PROGRESSEX data)
        {
            // Events for any other job are ignored. FileRecvSize is taken as a running total and
            // assigned, not added, and the percentage comes straight from the SDK.
            if (_CurrentKamuseJob != job)
                return;
            CurrentDownloadSize = (long)data.FileRecvSize;
            OnInstallProgress(data.Percent, CurrentDownloadSize);
        }
        private void OnGridDown_JobInitialized(int job, ref ST_GDX_JOB_INITIALIZE data)
        {
            // The total size comes from the SDK's job initialization, not from summing per-file
            // sizes.
            DownloadTotalSize = (long)data.TotalSize;
            OnInstallPrepare(DownloadTotalSize);
        }
        #endregion
        #region Download Handler

        private void OnGridDown_FileSizeCheckFailed()
        {
            OnInstallError(new UpdateErrorData()
            {
                ErrorCode = (int)UpdateErrorCode.Patch_FailedDownloadGameUpdatePatch,
                DetailErrorMsg = "KF"
            });
        }
        private void OnGridDown_FileSizeCheckCompleted(long totalsize)
        {
        }

        private void OnGridDown_DataDownloadFailed()
        {
            OnInstallError(new UpdateErrorData()
            {
                ErrorCode = (int)UpdateErrorCode.Patch_FailedDownloadGameUpdatePatch,
                DetailErrorMsg = "KD"
            });
        }
        private void OnGridDown_DataDownloadCompleted(ref ST_GDX_DOWNLOAD_DATA data)
        {
            // When the data download completes, every URL is queued for a size check and the check
            // is started. Only a failure of that check reaches the install events.
            foreach(var url in this._FullDownloadUrlList)
            {
                GridDownload.AddFileSizeCheck(url);
            }

            GridDownload.StartFileSizeCheck();
        }
        private void OnGridDown_DataDownloadProgress(ref ST_GDX_DOWNLOAD_DATA_PROGRESS data)
        {
        }
        #endregion
        #region Engine Handler
        private void OnGridDown_EngineUpdateFailed()
        {
            OnInstallError(new UpdateErrorData()
            {
                ErrorCode = (int)UpdateErrorCode.Patch_FailedDownloadGameUpdatePatch,
                DetailErrorMsg = "KE"
            });
        }
        private void OnGridDown_EngineUpdateCreateDirFailed()
        {
            OnInstallError(new UpdateErrorData()
            {
                ErrorCode = (int)UpdateErrorCode.Patch_OutOfDiskCapacity,
                DetailErrorMsg = "KD"
            });
        }
        private void OnGridDown_EngineUpdateProgress(ref ST_GDX_ENGINE_UPDATE_PROGRESS data)
        {
        }
        private void OnGridDown_EngineCompleted()
        {
        }
        private void OnGridDown_EngineUpdateInitialized(ref ST_GDX_ENGINE_UPDATE_INITIALIZE data)
        {
        }
        #endregion
        /// <summary>
        /// The job is destroyed and the handlers are detached before the base completion event is
        /// raised. A later Start or Resume builds a new job.
        /// </summary>
        protected override void OnInstallComplete()
        {
            DisposeKamuseDownloads();
            base.OnInstallComplete();
        }
        protected override void OnInstallStop()
        {
            DisposeKamuseDownloads();
            base.OnInstallStop();
        }
        /// <summary>
        /// Errors pass through unchanged, without the teardown that completion and stop perform.
        /// </summary>
        protected override void OnInstallError(Gaffeine.Data.Models.Update.UpdateErrorData errorData)
        {
            base.OnInstallError(errorData);
        }
        #endregion
    }
}
