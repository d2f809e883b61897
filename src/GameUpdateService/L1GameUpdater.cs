using Gaffeine.Data;
using Gaffeine.Data.Enums;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Updaters;
using GameUpdateService.Updaters.Lineage1;
using GameUpdateService.Updaters.Lineage1.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GameUpdateService
{
    /// <summary>
    /// Updates a Lineage1 game through its own patch module, driven by L1UpdateManager: an update
    /// downloads and packs, a file check restores the executables and packs.
    /// </summary>
    public class L1GameUpdater : WindowsGameUpdater
    {
        private L1UpdateManager _UpdateManager;
        private L1UpdateProgressController _UpdateProgress;
        private L1RecoveryProgressController _RecoveryProgress;
        private bool _IsRecovery;
        private bool _IsCancelRequested;

        public L1GameUpdater(Game game) : base(game)
        {
        }

        /// <summary>
        /// Creates the manager on first use for ServiceNetwork, the name of an L1UpdateServerNetwork
        /// member, and points the module at the install path, where it counts its work.
        /// </summary>
        private void InitializeUpdateManager()
        {
            if (_UpdateManager == null)
            {
                var network = (L1UpdateServerNetwork)Enum.Parse(typeof(L1UpdateServerNetwork), ServiceNetwork);
                _UpdateManager = new L1UpdateManager(network.GetServerType());
                _UpdateProgress = new L1UpdateProgressController(_UpdateManager.Updater);
                _RecoveryProgress = new L1RecoveryProgressController(_UpdateManager.Updater);
            }

            _UpdateManager.WorkingPath = InstallPath;
        }

        /// <summary>
        /// Counts the files of the current run: the recovery's or the update's.
        /// </summary>
        private IL1ProgressController CurrentProgress => _IsRecovery ? _RecoveryProgress : _UpdateProgress;

        protected override Task<bool> NeedsUpdate()
        {
            InitializeUpdateManager();
            return _UpdateProgress.HasUpdate();
        }

        public override async Task UpdateGameAsync()
        {
            IsPreparingWork = true;
            _IsRecovery = false;
            _IsCancelRequested = false;

            if (!await NeedsUpdate())
            {
                TransitionFinishState();
                return;
            }

            var configurator = new L1SubscribeConfigurator();
            configurator.AddStateHandler(L1UpdatePhase.Downloading, CreatePhaseSubscriber(UpdaterStatus.Update, UpdaterSubStatus.Transfering));
            configurator.AddStateHandler(L1UpdatePhase.Packing, CreatePhaseSubscriber(UpdaterStatus.Update, UpdaterSubStatus.Installing));
            configurator.AddStateHandler(L1UpdatePhase.Done, new L1RelaySubscriber(_ => { }, _ => { }, OnRunCompleted));

            // Ends when the Done state reports; canceled when the run was stopped.
            await _UpdateManager.StartAsync(InstallPath, false, configurator);
        }

        public override async Task FileCheckGameAsync()
        {
            IsPreparingWork = true;
            _IsRecovery = true;
            _IsCancelRequested = false;
            OnStatusChanged(UpdaterStatus.FileCheck, UpdaterSubStatus.None, false);

            InitializeUpdateManager();
            if (!await _RecoveryProgress.HasUpdate())
            {
                InitializeUpdateCondition();
                TransitionFinishState();
                return;
            }

            // A recovery run goes on to packing like a download does.
            var configurator = new L1SubscribeConfigurator();
            configurator.AddStateHandler(L1UpdatePhase.Recovering, CreatePhaseSubscriber(UpdaterStatus.Recover, UpdaterSubStatus.Transfering));
            configurator.AddStateHandler(L1UpdatePhase.Packing, CreatePhaseSubscriber(UpdaterStatus.Recover, UpdaterSubStatus.Installing));
            configurator.AddStateHandler(L1UpdatePhase.Done, new L1RelaySubscriber(_ => { }, _ => { }, OnRunCompleted));

            await _UpdateManager.StartAsync(InstallPath, true, configurator);
        }

        public override async Task PauseCurrentActionAsync()
        {
            await base.PauseCurrentActionAsync();
            await StopUpdateManagerAsync();
        }

        /// <summary>
        /// Continues a paused run: its progress goes on from the files that remain.
        /// </summary>
        public override async Task ResumeCurrentActionAsync()
        {
            if (SubStatus != UpdaterSubStatus.Pause)
            {
                return;
            }

            await base.ResumeCurrentActionAsync();
            CurrentProgress.IsContinuous = true;
            await (_IsRecovery ? FileCheckGameAsync() : UpdateGameAsync());
        }

        public override async Task CancelCurrentActionAsync()
        {
            _IsCancelRequested = true;
            await base.CancelCurrentActionAsync();
            await StopUpdateManagerAsync();

            // A paused run has already ended, so no run reports this cancel.
            if (SubStatus == UpdaterSubStatus.Canceling)
            {
                OnRunCompleted(new L1UpdateResult(L1ResultState.Canceled, Enumerable.Empty<L1UpdateException>()));
            }
        }

        /// <summary>
        /// Waits until the run has stopped; its end is reported by OnRunCompleted.
        /// </summary>
        private async Task StopUpdateManagerAsync()
        {
            try
            {
                await (_UpdateManager?.StopAsync() ?? Task.CompletedTask);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// A phase's start raises its status; each file it finishes moves the run's progress on,
        /// counted in the controller's files. Its result reaches OnRunCompleted through the Done state.
        /// </summary>
        private L1RelaySubscriber CreatePhaseSubscriber(UpdaterStatus status, UpdaterSubStatus subStatus)
        {
            return new L1RelaySubscriber(
                started =>
                {
                    IsPreparingWork = false;
                    OnStatusChanged(status, subStatus, true);
                },
                reporter =>
                {
                    CurrentProgress.MoveNext();
                    DownloadTotalSize = CurrentProgress.UpdateCount;
                    Progress = CurrentProgress.ProgressPercent;
                    CurrentDownloadSize = CurrentProgress.ProgressCount;
                },
                _ => { });
        }

        private void OnRunCompleted(L1UpdateResult result)
        {
            // A paused run keeps its counts for the resume; any other end lets the next run count
            // afresh.
            if (result.State != L1ResultState.Canceled || _IsCancelRequested)
            {
                CurrentProgress.Reset();
            }

            switch (result.State)
            {
                case L1ResultState.Completed:
                    InitializeUpdateCondition();
                    TransitionFinishState();
                    break;

                // Stop covers both pause and cancel; a phase may start while the run stops, so the
                // cancel request, not the sub-status, decides which one is reported.
                case L1ResultState.Canceled:
                    IsPreparingWork = false;
                    OnStatusChanged(Status, _IsCancelRequested ? UpdaterSubStatus.Cancel : UpdaterSubStatus.Pause, false);
                    break;

                default:
                    IsPreparingWork = false;
                    foreach (var exception in result.Exceptions)
                    {
                        OnErrorDataEvent(ErrorType.Normal, "L1UpdateGameError", (int)exception.Code, exception.Message, exception);
                    }

                    Progress = 0;
                    OnStatusChanged(Status, UpdaterSubStatus.Error, false);
                    break;
            }
        }
    }
}
