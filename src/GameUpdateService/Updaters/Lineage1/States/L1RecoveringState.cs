/*
 * Recovery variant of downloading: it restores executable files instead of downloading, but keeps
 * the downloading progress hook, the same Stop behavior and the move to packing on success.
 */
namespace GameUpdateService.Updaters.Lineage1.States
{
    internal class L1RecoveringState : L1DownloadingState
    {
        public L1RecoveringState(L1UpdateManager updateManager)
            : base(updateManager) { }

        public override L1UpdatePhase Phase => L1UpdatePhase.Recovering;

        public override bool IsUpdating => true;

        protected override void ProcessStart()
        {
            UpdateManager.Updater.SetDownloadProgress(OnUpdating);
            UpdateManager.Updater.RestoreExecutableFiles();
        }
    }
}
