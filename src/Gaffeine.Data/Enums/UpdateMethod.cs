namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// How a game is kept up to date.
    /// </summary>
    public enum UpdateMethod
    {
        None = 0,
        Launcher,
        GameClient,
        Installer
    }
}
