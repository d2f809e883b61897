/*
 * Declares callbacks for an update's start, its file-count progress and its completion result.
 */
using GameUpdateService.Models;

namespace GameUpdateService.Updaters.Lineage1
{
    internal interface IL1Subscriber
    {
        void OnStarted(FileCountUpdateStarted started);

        void OnProgress(FileCountReporter reporter);

        void OnCompleted(L1UpdateResult completed);
    }
}
