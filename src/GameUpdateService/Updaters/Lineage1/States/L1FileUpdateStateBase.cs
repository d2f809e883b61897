/*
 * Shared logic for phases that run a long provider operation. It turns the provider's per-item
 * progress callbacks into Started and Progress events, and turns the result callback into a
 * Completed event followed by a move to the next state. The result combines the finish state
 * recorded by the base class with any errors in the result info; subclasses supply only the
 * operation and the next state.
 */
using System;
using System.Linq;
using GameUpdateService.Updaters.Lineage1.Exceptions;
using PRIRAVIO.Lineage1;

namespace GameUpdateService.Updaters.Lineage1.States
{
    internal abstract class L1FileUpdateStateBase : L1UpdateStateBase
    {
        private int _PrevitemIndex;

        private bool _Started;

        protected L1FileUpdateStateBase(L1UpdateManager updateManager)
            : base(updateManager)
        {
            _PrevitemIndex = -1;
        }

        public L1UpdateResult LastResult { get; private set; }

        public override void TransitionState()
        {
            TransitionWithResult(LastResult.State);
        }

        protected abstract void TransitionWithResult(L1ResultState result);

        protected override void PrepareStart()
        {
            // Registered before ProcessStart launches the operation, so the result callback is in
            // place when the operation finishes.
            UpdateManager.Updater.SetResultInfoCallback(OnCompleted);
        }

        protected virtual void OnUpdating(ProgressInfo info)
        {
            // Repeated callbacks for the same item index are ignored. For example, indices 0, 0, 1
            // give Started, then nothing, then Progress for item 1.
            if (_PrevitemIndex == info.currentOrderInTotalItems)
            {
                return;
            }

            _PrevitemIndex = info.currentOrderInTotalItems;

            if (!_Started)
            {
                _Started = true;
                // The first distinct callback raises Started with the total instead of a Progress
                // event.
                OnStarted(new Models.FileCountUpdateStarted(info.totalOrderInTotalItems));

                return;
            }

            OnProgress(new Models.FileCountReporter
            {
                Current = info.currentOrderInTotalItems,
                ItemsCount = info.totalOrderInTotalItems
            });
        }

        protected virtual void OnCompleted(ResultInfo info)
        {
            // If no finish info was recorded, the initial None state maps to Error.
            var result = ConvertResult(LastUpdateModuleState);
            var errors = info.GetErrors().OfType<ExceptionInfo>().Select(x => new L1UpdateException(x.GetCode(), x.GetMessage()));
            // Any reported error turns the result into Error, even after a Success finish.
            if (errors.Any())
            {
                result = L1ResultState.Error;
            }

            LastResult = new L1UpdateResult(result, errors);

            OnCompleted(LastResult);
            // Completed goes out before the transition, so this phase's subscriber sees the result
            // before the next state starts.
            TransitionState();
        }

        private static L1ResultState ConvertResult(FinishInfo finishInfo)
        {
            L1ResultState result;
            switch (finishInfo.state)
            {
                case FinishInfo.FinishState.Cancel:
                    result = L1ResultState.Canceled;
                    break;
                case FinishInfo.FinishState.Error:
                    result = L1ResultState.Error;
                    break;
                case FinishInfo.FinishState.None:
                    result = L1ResultState.Error;
                    break;
                case FinishInfo.FinishState.Success:
                    result = L1ResultState.Completed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }
    }
}
