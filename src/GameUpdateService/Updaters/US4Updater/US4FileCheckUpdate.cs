/*
 * Runs the direct update as a file check: it sets the FileCheck mode, lets preparation span the
 * whole 0–100 range, skips the after-cycle step and computes progress with an atomic add.
 */
using GameUpdateService.Updaters.US4Updater.US4UpdateMode;
using System.Threading;
using System.Threading.Tasks;

namespace GameUpdateService.Updaters.US4Updater
{
    internal class US4FileCheckUpdate : US4DirectUpdate
    {
        protected override async Task StartUpdateAsync()
        {
            Mode = Gaffeine.Data.Models.Update.UpdateMode.FileCheck;
            PreparationPercentage = 100;
            await base.StartUpdateAsync();
        }
        protected override async Task<bool> AfterUpdateCycleAsync()
        {
            return true;
        }
        protected override void OnProgress(long downloadSize)
        {
            // The atomic add keeps concurrent progress callbacks from losing increments, and a
            // zero total reports 0 instead of dividing by zero.
            Interlocked.Add(ref _CurrentDownloadSize, downloadSize);

            var progress = _DownloadTotalSize == 0 ? 0 : (int)System.Math.Truncate(((double)_CurrentDownloadSize / _DownloadTotalSize) * 100);
            OnUpdateProgress(progress, _CurrentDownloadSize);
        }
    }

}
