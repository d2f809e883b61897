/*
 * Progress controller variant whose total is the provider's recovery file count instead of the
 * download plus packing counts; the count is fetched on the thread pool.
 */
using System.Threading.Tasks;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1RecoveryProgressController : L1UpdateProgressController
    {
        public L1RecoveryProgressController(PRIRAVIO.Lineage1.L1UpdateProvider updateProvider) : base(updateProvider)
        {
        }

        protected override Task<int> GetUpdateCount()
        {
            return Task.Run(() => UpdateProvider.GetRecoveryOverview().RecoveryFileCount);
        }
    }
}
