/*
 * Lists how an update ended, with fixed values 0 to 2.
 */
namespace GameUpdateService.Updaters.Lineage1
{
    public enum L1ResultState
    {
        Completed = 0,
        Canceled = 1,
        Error = 2,
    }
}
