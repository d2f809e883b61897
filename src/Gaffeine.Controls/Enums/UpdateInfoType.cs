namespace Gaffeine.Controls.Enums
{
    /// <summary>
    /// Which game information to ask the update server for.
    /// </summary>
    public enum UpdateInfoType
    {
        All = 0
    }
}
