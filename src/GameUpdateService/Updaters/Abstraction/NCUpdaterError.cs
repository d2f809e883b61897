namespace GameUpdateService.Updaters.Abstraction
{
    /// <summary>
    /// Error codes of the US4 updaters, reported as UpdateErrorData.ErrorCode.
    /// </summary>
    public enum NCUpdaterError
    {
        None = 0,
        DownloadFileError = 1001,
        MakePatchInfoError = 1002,
        ReadFileInfoMapError = 1003,
        BackupFileCheckError = 1004,
    }
}
