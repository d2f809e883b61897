using System;
using System.Diagnostics;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// Tells whether the code runs inside a visual designer.
    /// </summary>
    public static class DesignHelper
    {
        private static readonly string[] _DesignerHostNames = { "devenv", "XDesProc", "WpfSurface", "Blend" };

        private static readonly Lazy<bool> _IsInDesignTime = new Lazy<bool>(DetectDesignTime);

        /// <summary>
        /// True when the process is a designer host (by its process name); false otherwise.
        /// </summary>
        public static bool GetIsInDesignTime()
        {
            return _IsInDesignTime.Value;
        }

        private static bool DetectDesignTime()
        {
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    foreach (string hostName in _DesignerHostNames)
                    {
                        if (string.Equals(process.ProcessName, hostName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A process name that cannot be read counts as not in a designer.
            }

            return false;
        }
    }
}
