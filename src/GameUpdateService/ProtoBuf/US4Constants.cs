/*
 * Numbers the commands the launcher and the update server exchange, and the server's reason codes.
 * The request and acknowledgement lists run in the same order, so each request has the same value
 * as its acknowledgement, from 0 to 9.
 */
namespace GameUpdateService.ProtoBuf
{
    internal enum UpdateServertoWelvelioLuacherCommands
    {
        CompanyInfoAcknowledgement,
        ServiceInfoGameListAcknowledgement,
        GameInfoLauncherAcknowledgement,
        GameInfoUpdateAcknowledgement,
        GameInfoExeEnableAcknowledgement,
        ServiceInfoDisplayAcknowledgement,
        VersionInfoReleaseAcknowledgement,
        VersionInfoForwardAcknowledgement,
        GameInfoLanguageAcknowledgement,
        GameInfoLevelUpdateAcknowledgement,
        /// <summary>
        /// Max equals the number of commands (10); adding a command to one list but not the other
        /// breaks the pairing by value.
        /// </summary>
        Max
    }

    internal enum WelvelioLuacherToUpdateServerCommands
    {
        CompanyInfoRequest,
        ServiceInfoGameListRequest,
        GameInfoLauncherRequest,
        GameInfoUpdateRequest,
        GameInfoExeEnableRequest,
        ServiceInfoDisplayRequest,
        VersionInfoReleaseRequest,
        VersionInfoForwardRequest,
        GameInfoLanguageRequest,
        GameInfoLevelUpdateRequest,
        Max
    }

    /// <summary>
    /// Values run from 0 to 8 in order, and SystemError is set apart at 999.
    /// </summary>
    internal enum UpdateServerReasonCodes
    {
        ReasonSuccess,
        InvalidId,
        UpdateServerUpdating,
        InvalidPacketParams,
        InvalidFileType,
        FileOperationFail,
        InvalidInfoFileSize,
        ReloadInfoFileFail,
        InfoFileUpdating,
        SystemError = 999
    }
}
