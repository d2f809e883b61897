/*
 * Translates the server's numeric update method codes into UpdateMethod values through one
 * switch-based extension method.
 */
namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// Maps the server's update method code to an UpdateMethod.
    /// </summary>
    public static class LegacyUpdateMethodCodeExtensions
    {
        public static UpdateMethod ToUpdateMethod(this LegacyUpdateMethodCode code)
        {
            switch (code)
            {
                case LegacyUpdateMethodCode.LauncherPatch:
                    return UpdateMethod.Launcher;
                case LegacyUpdateMethodCode.GameClientPatch:
                    return UpdateMethod.GameClient;
                case LegacyUpdateMethodCode.FullInstaller:
                    return UpdateMethod.Installer;
                // None, and any number outside the declared codes cast to this enum, map to
                // UpdateMethod.None.
                default:
                    return UpdateMethod.None;
            }
        }
    }
}
