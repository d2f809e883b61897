/*
 * Progress snapshot; Percent is Current / ItemsCount × 100, so 3 of 12 gives 25, or 0 when
 * ItemsCount is 0.
 */
namespace GameUpdateService.Models
{
    public class FileCountReporter
    {
        public int ItemsCount { get; internal set; }

        public int Current { get; internal set; }

        public double Percent => ItemsCount == 0 ? 0.0 : (double)Current / ItemsCount * 100;
    }
}
