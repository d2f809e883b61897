/*
 * Immutable payload carrying the total item count when a phase begins processing items.
 */
namespace GameUpdateService.Models
{
    public class FileCountUpdateStarted
    {
        public FileCountUpdateStarted(int itemCount)
        {
            ItemsCount = itemCount;
        }

        public int ItemsCount { get; }
    }
}
