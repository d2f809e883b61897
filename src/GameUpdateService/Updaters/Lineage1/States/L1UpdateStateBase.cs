/*
 * Base for every update phase state. Start registers the provider's finish callback, then runs
 * PrepareStart and ProcessStart in that order, and Stop forwards to ProcessStop. Events reach
 * listeners only through the protected On* methods, which the manager listens to while the state
 * is installed. TransitionState, PrepareStart and ProcessStop do nothing unless overridden.
 */
using PRIRAVIO.Lineage1;
using System;

namespace GameUpdateService.Updaters.Lineage1.States
{
    internal abstract class L1UpdateStateBase : IL1UpdateState
    {
        protected L1UpdateStateBase(L1UpdateManager updateManager)
        {
            UpdateManager = updateManager;
            // The state stays None until the provider's finish callback replaces it.
            LastUpdateModuleState = new FinishInfo(FinishInfo.FinishState.None);
        }

        public abstract L1UpdatePhase Phase { get; }

        public abstract bool IsUpdating { get; }

        public event EventHandler<Models.FileCountUpdateStarted> Started;

        public event EventHandler<Models.FileCountReporter> Progress;

        public event EventHandler<L1UpdateResult> Completed;

        public L1UpdateManager UpdateManager { get; }

        protected FinishInfo LastUpdateModuleState { get; private set; }

        public void Start()
        {
            // The callback is set before the operation starts, so the finish state is recorded on
            // this state instance.
            UpdateManager.Updater.SetFinishInfoCallback(OnFinish);

            OnStart();
        }

        private void OnStart()
        {
            PrepareStart();
            ProcessStart();
        }

        private void OnFinish(FinishInfo info)
        {
            LastUpdateModuleState = info;
        }

        public void Stop()
        {
            ProcessStop();
        }

        public virtual void TransitionState()
        {            
        }

        protected abstract void ProcessStart();

        protected virtual void PrepareStart()
        {
        }

        protected virtual void ProcessStop()
        {
        }

        protected virtual void OnStarted(Models.FileCountUpdateStarted e)
        {
            Started?.Invoke(this, e);
        }

        protected virtual void OnProgress(Models.FileCountReporter e)
        {
            Progress?.Invoke(this, e);
        }

        protected virtual void OnCompleted(L1UpdateResult e)
        {
            Completed?.Invoke(this, e);
        }
    }
}
