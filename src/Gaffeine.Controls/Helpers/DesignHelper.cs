using System.Diagnostics;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// Tells whether the code runs inside a visual designer.
    /// </summary>
    public static class DesignHelper
    {
        /// <summary>
        /// True when the process is a designer host, which loads the controls into its own process.
        /// </summary>
        public static bool GetIsInDesignTime()
        {
            var processName = Process.GetCurrentProcess().ProcessName;
            return processName == "devenv" || processName == "XDesProc";
        }
    }
}
