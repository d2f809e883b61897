/*
 * Declares progress tracking for an update: counts and a percent, stepping with MoveNext and
 * Reset, and an async Refresh and update check.
 */
using System.Threading.Tasks;
using GameUpdateService.Models;

namespace GameUpdateService.Updaters.Lineage1
{
    internal interface IL1ProgressController
    {
        int ProgressCount { get; }

        float ProgressPercent { get; }

        int UpdateCount { get; }

        bool IsContinuous { get; set; }

        void MoveNext();

        void Reset();

        Task Refresh();

        Task<bool> HasUpdate();
    }
}
