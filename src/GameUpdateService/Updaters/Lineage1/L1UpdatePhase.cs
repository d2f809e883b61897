/*
 * Lists update phases with fixed values; Recovering is 5, after Done.
 */
namespace GameUpdateService.Updaters.Lineage1
{
    public enum L1UpdatePhase
    {
        Idle = 0,
        Downloading = 1,
        Packing = 2,
        Optimizing = 3,
        Done = 4,
        Recovering = 5
    }
}
