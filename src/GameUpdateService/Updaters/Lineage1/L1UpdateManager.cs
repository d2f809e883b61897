/*
 * Runs a Lineage1 update as a chain of state objects: idle, then downloading or recovering, then
 * packing, then done. All of them share the one L1UpdateProvider held here. Each time a state is
 * installed, the manager subscribes to its Started, Progress and Completed events, forwards them
 * to the subscriber registered for that phase, and writes throttled logs. StartAsync returns a
 * task that finishes only when the done state reports: canceled for a canceled result, otherwise
 * completed with null, so errors surface only through the subscriber's result.
 */
using System;
using System.Threading.Tasks;
using GameUpdateService.Updaters.Lineage1.Exceptions;
using GameUpdateService.Updaters.Lineage1.States;
using NCLog;
using PRIRAVIO.Lineage1;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1UpdateManager
    {
        private ServerType _ServerHost;

        private PackingVersion _PackingVersion;

        private IL1UpdateState _UpdateState;

        private IL1SubscribeProvider _SubscribeProvider;

        /// <summary>
        /// Limits progress log lines to about one per 10 percent; it is reset to 0 whenever a phase
        /// starts.
        /// </summary>
        private readonly L1IntervalInvoker _ProgressLogger;

        /// <summary>
        /// A new source is created on each start in OnStart, and StopAsync returns that same task.
        /// </summary>
        private TaskCompletionSource<object> _UpdateCompletionSource;

        internal L1UpdateProvider Updater { get; } = new L1UpdateProvider();

        public L1UpdateManager(ServerType serverType)
        {
            _UpdateState = new L1IdleState(this);
            _ProgressLogger = new L1IntervalInvoker();

            // Assigning through the properties rather than the fields also pushes the server type
            // and packing version v2 into Updater.
            ServerHost = serverType;
            PackingVersion = PackingVersion.v2;
        }

        public string WorkingPath
        {
            get => Updater.GetWorkingPath();

            set => Updater.SetWorkingPath(value);
        }

        public ServerType ServerHost
        {
            get => _ServerHost;
            set
            {
                _ServerHost = value;
                Updater.SetServerType(_ServerHost);
            }
        }

        public PackingVersion PackingVersion
        {
            get => _PackingVersion;
            set
            {
                _PackingVersion = value;
                Updater.SetPackingVersion(_PackingVersion);
            }
        }

        public L1UpdatePhase CurrentPhase => _UpdateState.Phase;

        /// <summary>
        /// False in the idle and done states, true in the downloading, recovering and packing
        /// states.
        /// </summary>
        public bool Updating => _UpdateState.IsUpdating;

        internal IL1UpdateState UpdateState
        {
            get => _UpdateState;
            set
            {
                WriteLogWithMessage($"상태 변경 [{_UpdateState.Phase}] -> [{value.Phase}]");

                SetUpdateState(value);
            }
        }

        private void ClearUpdateState()
        {
            // Detaching from the outgoing state keeps its later events from reaching the manager.
            _UpdateState.Started -= UpdateStateOnStarted;
            _UpdateState.Progress -= UpdateStateOnProgress;
            _UpdateState.Completed -= UpdateStateOnCompleted;
        }

        private void SetUpdateState(IL1UpdateState value)
        {
            if (_UpdateState != null)
            {
                ClearUpdateState();
            }

            _UpdateState = value;

            _UpdateState.Started += UpdateStateOnStarted;
            _UpdateState.Progress += UpdateStateOnProgress;
            _UpdateState.Completed += UpdateStateOnCompleted;

            // Only the done state resolves the task. Removing before adding keeps OnCompleted
            // attached once, and because it runs after UpdateStateOnCompleted, the subscriber sees
            // the result before the task completes.
            if (_UpdateState.Phase == L1UpdatePhase.Done)
            {
                _UpdateState.Completed -= OnCompleted;
                _UpdateState.Completed += OnCompleted;
            }
        }

        public Task StartAsync(string gamePath, bool isRecovery, L1SubscribeConfigurator subscribeConfigurator)
        {
            if (Updating)
            {
                throw new L1AlreadyUpdateStartedException("이미 시작 중입니다.");
            }

            WriteLogWithMessage("시작 요청");

            InitializeUpdateState(isRecovery);

            // The lookup is built before starting because states can raise events during Start
            // itself.
            _SubscribeProvider = subscribeConfigurator.Build();

            OnStart(gamePath);

            return _UpdateCompletionSource.Task;
        }

        public Task StopAsync()
        {
            if (!Updating)
            {
                return Task.CompletedTask;
            }

            WriteLogWithMessage("중지 요청");
            // This only asks the current state to halt; the returned task finishes once the done
            // state reports the result.
            _UpdateState.Stop();

            return _UpdateCompletionSource.Task;
        }

        private void InitializeUpdateState(bool isRecovery)
        {
            ClearUpdateState();
            SetUpdateState(new L1IdleState(this) { RecoveryMode = isRecovery });
        }

        private void RaiseCancel()
        {
            _UpdateCompletionSource.TrySetCanceled();
        }

        protected virtual void OnStart(string path)
        {
            Updater.SetWorkingPath(path);

            // The source is created before Start because a chain that reaches the done state
            // synchronously completes it inside Start.
            _UpdateCompletionSource = new TaskCompletionSource<object>();
            _UpdateState.Start();
        }

        private IL1Subscriber GetSubscriber(L1UpdatePhase phase)
        {
            return _SubscribeProvider.GetSubscriber(phase);
        }

        private void InvokeUpdateEvent(IL1UpdateState sender, Action<IL1Subscriber> eventInvoker)
        {
            // The subscriber is chosen by the sending state's phase; a phase registered with null
            // is skipped by the ?. calls below.
            var subscriber = GetSubscriber(sender.Phase);

            eventInvoker.Invoke(subscriber);
        }

        private void UpdateStateOnStarted(object sender, Models.FileCountUpdateStarted e)
        {
            var state = sender as IL1UpdateState;

            InvokeUpdateEvent(state, x => { x?.OnStarted(e); });
            _ProgressLogger.Current = 0;

            WriteLogWithState(state, "시작");
        }

        private void UpdateStateOnProgress(object sender, Models.FileCountReporter e)
        {
            var state = sender as IL1UpdateState;
            InvokeUpdateEvent(state, x => { x?.OnProgress(e); });

            // Example: reports at 4, 9 and 12 percent log at 4 and 12, and the next log is due at
            // 20.
            _ProgressLogger.Execute(e.Percent, () =>
            {
                WriteLogWithState(state, e);
            });
        }

        private void UpdateStateOnCompleted(object sender, L1UpdateResult e)
        {
            var state = sender as IL1UpdateState;
            InvokeUpdateEvent(state, x => { x?.OnCompleted(e); });

            WriteLogWithState(state, $"완료 [{e.State}]");
        }

        private void OnCompleted(object sender, L1UpdateResult e)
        {
            WriteLogWithMessage($"완료 [{e.State}]");
            // A canceled result cancels the task, so awaiting StartAsync or StopAsync throws.
            // Every other result, Error included, completes the task normally.
            if (e.State == L1ResultState.Canceled)
            {
                RaiseCancel();

                return;
            }

            _UpdateCompletionSource.TrySetResult(null);
        }

        private static void WriteLogWithState(IL1UpdateState state, Models.FileCountReporter reporter)
        {
            // Percent is truncated for the log, so 37.9 becomes 37.
            WriteLogWithState(state, $"[진행률] {(int)reporter.Percent}%");
        }

        private static void WriteLogWithState(IL1UpdateState state, string message)
        {
            WriteLogWithMessage($"[{state.Phase}] {message}");
        }

        private static void WriteLogWithMessage(string message)
        {
            Logger.Instance.Info("[L1 업데이트] " + message);
        }
    }
}
