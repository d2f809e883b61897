/*
 * Holds the observable state and events that every game updater shares, and declares the
 * operations each platform updater must implement. State lives in backing fields written through
 * ObservableObject.Set, which raises PropertyChanged only when a value really changes. The two
 * download-size setters also raise ProgressChanged, so progress listeners see the current Status
 * and SubStatus together with both sizes. The other events go out only through the protected On*
 * helpers, which the derived updater calls as its work moves on. CurrentActivityId makes a GUID on
 * first read, and the derived updater stamps it on the status and error events it builds.
 */
using System;
using System.Collections.Generic;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Updaters.Utils;
using GalaSoft.MvvmLight;
using System.Threading.Tasks;

namespace GameUpdateService.Updaters
{
    /// <summary>
    /// Set, inherited from ObservableObject, compares old and new values and skips the
    /// PropertyChanged notification when they are equal.
    /// </summary>
    public abstract class GameUpdaterBase : ObservableObject, IGameUpdater
    {
        protected const int DueTime = 500;

        public delegate void ErrorEventDelegate(ErrorData error);

        /// <summary>
        /// These delegate types are shared with the setup-file downloaders, whose InstallStart,
        /// InstallProgress, InstallError and similar events are declared with them.
        /// </summary>
        public delegate void RecoverCheckDelegate();
        public delegate void RecoverCheckProgressDelegate(int progress, long downloadSize);
        public delegate void RecoverEndDelegate();
        public delegate void RecoverProgressDelegate(int progress, long downloadSize);
        public delegate void RecoverStartDelegate(long downloadSize);
        public delegate void UpdateCommonEventDelegate(CommonEventArgs common);
        public delegate void UpdateCompleteDelegate();
        public delegate void UpdateErrorDelegate(Gaffeine.Data.Models.Update.UpdateErrorData updateErrorData);
        public delegate void UpdatePrepareDelegate(long downloadSize);
        public delegate void UpdateProgressDelegate(int progress, long downloadSize);
        public delegate void UpdateStartDelegate();

        public delegate void UpdateStatusEventDelegate(UpdaterStatus status, UpdaterSubStatus subStatus);

        public delegate void UpdateStopDelegate();

        #region Events        
        /// <summary>
        /// Each event is raised with null-conditional invocation, so raising one with no
        /// subscribers does nothing.
        /// </summary>
        public event EventHandler<StatusChangedArgs> StatusChanged;
        public event EventHandler<ErrorData> ErrorDataEvent;
        public event EventHandler<CommonEventArgs> CommonEvent;
        public event EventHandler<Game> GameInstallCompleted;

        protected virtual void OnCommonEvent(CommonEventArgs what)
        {
            this.CommonEvent?.Invoke(this, what);
        }
        
        protected virtual void OnErrorDataEvent(ErrorData errorData)
        {
            this.ErrorDataEvent?.Invoke(this, errorData);
        }

        protected virtual void OnStatusChanged(StatusChangedArgs args)
        {
            this.StatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Unlike the other helpers this one is not virtual, so a derived class cannot intercept
        /// the GameInstallCompleted notification.
        /// </summary>
        protected void OnGameInstallCompleted(Game args)
        {
            this.GameInstallCompleted?.Invoke(this, args);
        }
        #endregion
        #region Public's Property
        private UpdaterPropertyBag _propertyBag;
        public UpdaterPropertyBag PropertyBag
        {
            // The bag is created on first read, so the getter never returns null, even after the
            // setter has been given null.
            get { return this._propertyBag ?? (this._propertyBag = new UpdaterPropertyBag()); }
            set { this._propertyBag = value; }
        }

        private Game _Game;

        public Game Game
        {
            get => this._Game;
            // Passing null throws ArgumentNullException, so a WindowsGameUpdater built with a null
            // game fails in its constructor.
            set => this._Game = value ?? throw new ArgumentNullException(nameof(value));
        }

        private UpdaterStatus _Status;
        public UpdaterStatus Status
        {
            get { return this._Status; }
            // Derived updaters normally change Status through OnStatusChanged, which also records
            // the previous pair and raises StatusChanged; a direct assignment only raises
            // PropertyChanged.
            protected set { this.Set(()=>Status, ref _Status, value); }
        }

        private UpdaterSubStatus _SubStatus;
        public UpdaterSubStatus SubStatus
        {
            get { return this._SubStatus; }
            protected set { this.Set(()=>SubStatus, ref _SubStatus, value); }
        }

        private UpdaterStatus _PreStatus;
        /// <summary>
        /// Holds the status that was current before the last OnStatusChanged call, or None after a
        /// forced change.
        /// </summary>
        public UpdaterStatus PreStatus
        {
            get { return this._PreStatus; }
            protected set { this.Set(()=>PreStatus , ref _PreStatus, value); }
        }

        private UpdaterSubStatus _PreSubStatus;
        public UpdaterSubStatus PreSubStatus
        {
            get { return this._PreSubStatus; }
            protected set { this.Set(()=>PreSubStatus , ref _PreSubStatus, value); }
        }

        private bool _ShowProgressIndicator;
        public bool ShowProgressIndicator
        {
            get { return this._ShowProgressIndicator; }
            protected set { this.Set(()=>ShowProgressIndicator, ref _ShowProgressIndicator, value); }
        }

        private double _ProgressIndicatorPosition;
        public double ProgressIndicatorPosition
        {
            get { return this._ProgressIndicatorPosition; }
            protected set { this.Set(()=>ProgressIndicatorPosition,ref _ProgressIndicatorPosition, value); }
        }

        private float _Progress;
        public float Progress
        {
            get { return this._Progress; }
            protected set { this.Set(()=>Progress,ref _Progress, value); }
        }
        /// <summary>
        /// This is a plain auto-property, so changing it raises no PropertyChanged notification.
        /// </summary>
        public float DownloadSpeed { get; protected set; }

        /// <summary>
        /// InstallGameAsync copies this value into DownloadTotalSize before the setup download
        /// starts.
        /// </summary>
        public double FileSizeBeforeInstallation { get; set; }

        /// <summary>
        /// Current download size
        /// </summary>
        private double _CurrentDownloadSize;
        public double CurrentDownloadSize
        {
              get => this._CurrentDownloadSize;
              protected set
              {
                    this.Set(()=>CurrentDownloadSize,ref _CurrentDownloadSize, value);
                    // ProgressChanged is raised on every assignment, even when Set found the value
                    // unchanged, so each downloader progress report reaches listeners.
                    OnProgressChanged(new UpdaterProgressArgs(this.Status, this.SubStatus, this.CurrentDownloadSize,
                        this.DownloadTotalSize));
              }
        }
        private double _DownloadTotalSize;
        public double DownloadTotalSize
        {
            get { return this._DownloadTotalSize; }
            protected set
            {
                // A value within 0.00001 of the stored total is ignored with no event; for
                // example, setting 1024.0 twice raises ProgressChanged only once.
                if (Math.Abs(this._DownloadTotalSize - value) < 0.00001)
                {
                    return;
                }
                this.Set(()=>DownloadTotalSize ,ref _DownloadTotalSize, value);
                OnProgressChanged(new UpdaterProgressArgs(this.Status, this.SubStatus, this.CurrentDownloadSize,
                    this.DownloadTotalSize));
            }
        }

        protected virtual void OnProgressChanged(UpdaterProgressArgs e)
        {
            this.ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised every progress changed.
        /// </summary>
        public event EventHandler<UpdaterProgressArgs> ProgressChanged;
        
        public string DownloadPath { get; set; }

        /// <summary>
        /// This reads and writes through Game, so Game must be set first; assigning it changes the
        /// shared Game object's InstallPath.
        /// </summary>
        public string InstallPath
        {
            get => this.Game.InstallPath;
            set => this.Game.InstallPath = value;
        }

        public string InstallingPath { get; set; }


        public AppLanguage AppLanguage { get; set; }

        public string CurrentVersion { get; set; }

        public bool IsDeleteFilesAfterInstallation { get; set; }

        public IList<string> FullDownloadUrlList { get; set; }

        public bool IsAutoUpdate { get; set; }

        /// <summary>
        /// This is true while a launched installer process is believed to be running; it is cleared
        /// on exit or when the installation is detected as complete.
        /// </summary>
        public bool IsInstallerRunning { get; protected set; }

        private bool _IsPreparingWork;
        public bool IsPreparingWork
        {
            get { return this._IsPreparingWork; }
            protected set { this.Set(()=>IsPreparingWork, ref _IsPreparingWork, value); }
        }

        public string ServiceNetwork { get; set; }

        public string SelfUpdate { get; set; }

        /// <summary>
        /// Total level of game
        /// </summary>
        public int TotalLevel { get; protected set; }
        public bool IsLevelUpdatePossibleGameStatus { get; protected set; }

        public bool CanStartGame { get; protected set; }
        public bool NeedsLanguagePackageUpdate { get; protected set; }

        public bool ShouldCreateShortcut { get; set; }
        public string LauncherId { get; set; }
        #endregion

        #region Public's Method
        public abstract bool CheckInstalled();

        public abstract Task<GameUpdateStatus> CheckUpdateAsync();

        public abstract void MoveNextSubStatus();

        public abstract void ResetStatus();

        public abstract void CheckGame();

        /// <summary>
        /// The default reports that no language package update is needed; CheckUpdateAsync reads
        /// the NeedsLanguagePackageUpdate property, not this method.
        /// </summary>
        public virtual bool NeedsLanguagePackageUpdateAsync()
        {
            return false;
        }

        public abstract Task InstallGameAsync();

        public abstract Task UpdateGameAsync();

        public abstract Task PauseCurrentActionAsync();

        public abstract Task ResumeCurrentActionAsync();

        public abstract Task CancelCurrentActionAsync();

        public abstract Task FileCheckGameAsync();

        public abstract Task StandbyGameAsync();

        public abstract Task RunGameWorkAsync(UpdaterStatus todoStatus);

        private string _currentActivityId;

        /// <summary>
        /// Save what request is currently in progress
        /// </summary>
        public string CurrentActivityId
        {
            get
            {
                // A null or empty id is replaced on read, so setting CurrentActivityId to null or
                // empty makes the next read return a fresh GUID.
                if (string.IsNullOrEmpty(this._currentActivityId))
                {
                    this._currentActivityId = CreateActivityId();
                }
                return this._currentActivityId;
            }
            protected set
            {
                this._currentActivityId = value;
            }
        }

        /// <summary>
        /// Create Activity value for request of Launcher work
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateActivityId()
        {
            var uuid = Guid.NewGuid();
            // Format "D" gives 32 hex digits grouped 8-4-4-4-12 and separated by hyphens.
            return uuid.ToString("D");
        }
        #endregion
    }
}
