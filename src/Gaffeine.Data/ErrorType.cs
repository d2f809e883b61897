namespace Gaffeine.Data
{
    /// <summary>
    /// Where an error reported through ErrorData comes from.
    /// </summary>
    public enum ErrorType
    {
        Normal = 0,
        SetupFileError,
        NCLauncher
    }
}
