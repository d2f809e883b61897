/*
 * Terminal state: starting it only re-raises the result handed over by the previous phase. Because
 * it is not updating, a new start is allowed afterwards.
 */
namespace GameUpdateService.Updaters.Lineage1.States
{
    internal class L1DoneState : L1UpdateStateBase
    {
        private readonly L1UpdateResult _CompletedResult;

        public L1DoneState(L1UpdateManager updateManager, L1UpdateResult result)
            : base(updateManager)
        {
            _CompletedResult = result;
        }

        public override L1UpdatePhase Phase => L1UpdatePhase.Done;

        public override bool IsUpdating => false;

        protected override void ProcessStart()
        {
            OnCompleted(_CompletedResult);
        }
    }
}
