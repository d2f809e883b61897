using Gaffeine.Data;
using Gaffeine.Data.Enums;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Updaters;
using GameUpdateService.Updaters.Lineage1;
using System;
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

        protected override Task<bool> NeedsUpdate()
        {
            InitializeUpdateManager();
            return _UpdateProgress.HasUpdate();
        }

        public override async Task UpdateGameAsync()
        {
            IsPreparingWork = true;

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

        public override async Task CancelCurrentActionAsync()
        {
            await base.CancelCurrentActionAsync();
            await StopUpdateManagerAsync();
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
        /// A phase's start raises its status, its progress sets Progress; its result reaches
        /// OnRunCompleted through the Done state.
        /// </summary>
        private L1RelaySubscriber CreatePhaseSubscriber(UpdaterStatus status, UpdaterSubStatus subStatus)
        {
            return new L1RelaySubscriber(
                started =>
                {
                    IsPreparingWork = false;
                    Progress = 0;
                    OnStatusChanged(status, subStatus, true);
                },
                reporter => Progress = (float)reporter.Percent,
                _ => { });
        }

        private void OnRunCompleted(L1UpdateResult result)
        {
            switch (result.State)
            {
                case L1ResultState.Completed:
                    InitializeUpdateCondition();
                    TransitionFinishState();
                    break;

                // Stop covers both pause and cancel; the sub-status at the moment of stopping
                // decides which one is reported.
                case L1ResultState.Canceled:
                    IsPreparingWork = false;
                    OnStatusChanged(Status, SubStatus == UpdaterSubStatus.Canceling ? UpdaterSubStatus.Cancel : UpdaterSubStatus.Pause, false);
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
