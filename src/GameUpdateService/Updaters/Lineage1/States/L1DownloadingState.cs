/*
 * Downloading phase: it registers its progress handler with the provider and starts the download,
 * and stopping it stops the download. A completed result moves on to packing, while an error or
 * cancel ends in the done state carrying this phase's result.
 */
namespace GameUpdateService.Updaters.Lineage1.States
{
    internal class L1DownloadingState : L1FileUpdateStateBase
    {
        public L1DownloadingState(L1UpdateManager updateManager)
            : base(updateManager) { }

        public override L1UpdatePhase Phase => L1UpdatePhase.Downloading;

        public override bool IsUpdating => true;

        protected override void TransitionWithResult(L1ResultState result)
        {
            IL1UpdateState nextState;
            if (result == L1ResultState.Completed)
            {
                nextState = new L1PackingState(UpdateManager);
            }
            else
            {
                nextState = new L1DoneState(UpdateManager, LastResult);
            }

            // The new state is installed before Start so the manager is already subscribed to its
            // events when they fire.
            UpdateManager.UpdateState = nextState;
            UpdateManager.UpdateState.Start();
        }

        protected override void ProcessStart()
        {
            UpdateManager.Updater.SetDownloadProgress(OnUpdating);
            UpdateManager.Updater.StartDownload();
        }

        protected override void ProcessStop()
        {
            UpdateManager.Updater.StopDownload();
        }
    }
}
