/*
 * Tracks the provider's update item count against the number of items processed, refreshing the
 * count at most every 500 ms under a one-slot semaphore. In continuous mode a refreshed count is
 * read as the items still remaining and converted into progress. Otherwise it becomes the new
 * total and progress restarts at zero. Subclasses change only where the count comes from, by
 * overriding GetUpdateCount.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GameUpdateService.Updaters.Lineage1.Exceptions;
using NCLog;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1UpdateProgressController : IL1ProgressController
    {
        public const int RefreshInterval = 500;

        public static readonly TimeSpan IntervalTimeSpan = TimeSpan.FromMilliseconds(RefreshInterval);

        private DateTime _LastRefreshTime = DateTime.MinValue;

        private int _UpdateCount;

        private readonly SemaphoreSlim _LockSlim = new SemaphoreSlim(1, 1);


        public L1UpdateProgressController(PRIRAVIO.Lineage1.L1UpdateProvider updateProvider)
        {
            UpdateProvider = updateProvider;

            _UpdateCount = -1;
        }

        public PRIRAVIO.Lineage1.L1UpdateProvider UpdateProvider { get; }

        private int RemainCount
        {
            set
            {
                // Progress is the total minus what remains, so a total of 10 with 3 remaining
                // gives ProgressCount 7. Before any non-continuous refresh the total is -1, so
                // this always throws.
                var count = _UpdateCount - value;

                if (count < 0)
                {
                    throw new NegativeNumberException("남은 개수가 음수일 수 없습니다.");
                }

                ProgressCount = count;
            }
        }

        public int ProgressCount { get; private set; }

        public float ProgressPercent => (float)ProgressCount / UpdateCount * 100;

        public int UpdateCount
        {
            get => _UpdateCount;
            private set
            {
                if (value < 0)
                {
                    throw new NegativeNumberException($"업데이트 가능 개수가 음수일 수 없습니다. 값: {value}");
                }

                if (IsContinuous)
                {
                    RemainCount = value;
                }
                else
                {
                    _UpdateCount = value;
                    // Reset also turns continuous mode off, so IsContinuous must be set again for
                    // later counts to be read as remaining.
                    Reset();
                }
            }
        }

        public bool IsContinuous { get; set; }

        public async Task<bool> HasUpdate()
        {
            try
            {
                await _LockSlim.WaitAsync();
                // _LastRefreshTime starts at DateTime.MinValue, so the first call always
                // refreshes; later calls within 500 ms reuse the cached count.
                if (DateTime.Now - _LastRefreshTime > IntervalTimeSpan)
                {
                    _LastRefreshTime = DateTime.Now;
                    await Refresh();
                }

                // A total of 5 with 5 processed returns false, as do a total of 0 and the initial
                // -1.
                return UpdateCount > 0 && UpdateCount != ProgressCount;
            }
            finally
            {
                _LockSlim.Release();
            }
        }

        public async Task Refresh()
        {
            UpdateCount = await GetUpdateCount();
        }

        public void MoveNext()
        {
            // Progress never passes the total: with UpdateCount 5 and ProgressCount 5 this call
            // does nothing.
            if (UpdateCount < (ProgressCount + 1)) return;

            ProgressCount++;
        }

        public void Reset()
        {
            ProgressCount = 0;
            IsContinuous = false;
        }

        protected virtual Task<int> GetUpdateCount()
        {
            return Task.Run(() =>
            {
                var updateOverview = UpdateProvider.GetUpdateOverview();
                return updateOverview.DownloadFileCount + updateOverview.PackingFileCount;
            });
        }
    }
}
