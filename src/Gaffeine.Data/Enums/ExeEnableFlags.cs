using System;

namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// What the update server allows for a game; the values are the server's bits.
    /// </summary>
    [Flags]
    public enum ExeEnableFlags
    {
        None = 0,
        Run = 1,
        Update = 2,
        Install = 4
    }
}
