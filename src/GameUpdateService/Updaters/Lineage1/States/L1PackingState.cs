/*
 * Packing phase: it registers the packing progress handler, starts packing and stops packing on
 * Stop. It always moves to the done state with its own result, whatever that result is.
 */
namespace GameUpdateService.Updaters.Lineage1.States
{
    internal class L1PackingState : L1FileUpdateStateBase
    {
        public L1PackingState(L1UpdateManager updateManager)
            : base(updateManager) { }

        public override L1UpdatePhase Phase => L1UpdatePhase.Packing;

        public override bool IsUpdating => true;

        protected override void TransitionWithResult(L1ResultState result)
        {
            UpdateManager.UpdateState = new L1DoneState(UpdateManager, LastResult);
            // The done state is installed first so the manager is subscribed before it raises its
            // result inside Start.
            UpdateManager.UpdateState.Start();
        }

        protected override void ProcessStart()
        {
            UpdateManager.Updater.SetPackingProgress(OnUpdating);
            UpdateManager.Updater.StartPacking();
        }

        protected override void ProcessStop()
        {
            UpdateManager.Updater.StopPacking();
        }
    }
}
