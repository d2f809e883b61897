/*
 * Declares one state of an update manager: its phase and updating flag, Start, Stop and
 * TransitionState, plus events for start, file-count progress and completion.
 */
using System;
using GameUpdateService.Models;

namespace GameUpdateService.Updaters.Lineage1.States
{
    internal interface IL1UpdateState
    {
        L1UpdateManager UpdateManager { get; }

        L1UpdatePhase Phase { get; }

        bool IsUpdating { get; }

        void Start();

        void Stop();

        void TransitionState();

        event EventHandler<FileCountUpdateStarted> Started;

        event EventHandler<FileCountReporter> Progress;

        event EventHandler<L1UpdateResult> Completed;
    }
}
