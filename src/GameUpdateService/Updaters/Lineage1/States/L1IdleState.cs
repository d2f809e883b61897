/*
 * Starting state: Start immediately hands over to the recovering or downloading state. The choice
 * depends on RecoveryMode, which the manager sets when a start is requested.
 */
namespace GameUpdateService.Updaters.Lineage1.States
{
    internal class L1IdleState : L1UpdateStateBase
    {
        public L1IdleState(L1UpdateManager updateManager)
            : base(updateManager) { }

        public override L1UpdatePhase Phase => L1UpdatePhase.Idle;

        public override bool IsUpdating => false;

        public bool RecoveryMode { get; set; }

        public override void TransitionState()
        {
            if (RecoveryMode)
            {
                UpdateManager.UpdateState = new L1RecoveringState(UpdateManager);
            }
            else
            {
                UpdateManager.UpdateState = new L1DownloadingState(UpdateManager);
            }

            // The new state is started only after it is installed, so the manager already listens
            // to its events.
            UpdateManager.UpdateState.Start();
        }

        protected override void ProcessStart()
        {
            TransitionState();
        }
    }
}
