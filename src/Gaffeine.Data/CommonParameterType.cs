/*
 * Names the side events updaters raise through CommonEventArgs; members take default values
 * counting up from zero in declaration order.
 */
namespace Gaffeine.Data
{
    /// <summary>
    /// What a CommonEventArgs reports.
    /// </summary>
    public enum CommonParameterType
    {
        CanStartGame,
        GetAddtionalInformationAfterGameStart,
        HideRetryPanel,
        MakePatch_PatchFileProgress,
        Preparation,
        StartLevel1,
        UpdaterSubStatus,
        UpdatingPrepareProgress,
        UsingLevelUpdaterPercentage
    }
}
