/*
 * Adapts three delegates into an IL1Subscriber, so callers can handle a phase's started, progress
 * and completed notifications with lambdas instead of writing a dedicated class.
 */
using System;
using GameUpdateService.Models;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1RelaySubscriber : IL1Subscriber
    {
        private readonly Action<FileCountUpdateStarted> _OnStarted;

        private readonly Action<FileCountReporter> _OnProgress;

        private readonly Action<L1UpdateResult> _OnCompleted;

        /// <summary>
        /// Delegates are stored as given; a null one makes its matching callback throw
        /// NullReferenceException when the manager invokes it.
        /// </summary>
        public L1RelaySubscriber(Action<FileCountUpdateStarted> onStarted, Action<FileCountReporter> onProgress,
            Action<L1UpdateResult> onCompleted)
        {
            _OnStarted = onStarted;
            _OnProgress = onProgress;
            _OnCompleted = onCompleted;
        }

        public void OnStarted(FileCountUpdateStarted started)
        {
            _OnStarted.Invoke(started);
        }

        public void OnProgress(FileCountReporter reporter)
        {
            _OnProgress.Invoke(reporter);
        }

        public void OnCompleted(L1UpdateResult completed)
        {
            _OnCompleted.Invoke(completed);
        }
    }
}
