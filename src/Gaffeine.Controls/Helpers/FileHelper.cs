using System;
using System.Collections.Generic;
using System.IO;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// File helpers for the installer and the update files.
    /// </summary>
    public static class FileHelper
    {
        private const string PreferredInstallerName = "setup.exe";

        /// <summary>
        /// The entry of <paramref name="files"/> (URLs or paths) that names the installer: the one
        /// whose file name is setup.exe, else the first ending with .exe or .msi; null when none.
        /// </summary>
        public static string GetInstallerTypeFileName(IList<string> files)
        {
            if (files == null)
            {
                return null;
            }

            string firstInstaller = null;
            foreach (string file in files)
            {
                string name = GetLastSegment(file);
                if (string.Equals(name, PreferredInstallerName, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }

                if (firstInstaller == null
                    && (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)))
                {
                    firstInstaller = file;
                }
            }

            return firstInstaller;
        }

        /// <summary>
        /// Writes the files <paramref name="parts"/>, in order, one after another into
        /// <paramref name="outputFile"/>, replacing it. Throws when a part is missing.
        /// </summary>
        public static void ConcatenateFiles(string outputFile, string[] parts)
        {
            using (var output = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                foreach (string part in parts)
                {
                    using (var input = new FileStream(part, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// The file name at the end of a URL or path, without query or fragment.
        /// </summary>
        private static string GetLastSegment(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return string.Empty;
            }

            int end = file.IndexOfAny(new[] { '?', '#' });
            string path = end >= 0 ? file.Substring(0, end) : file;
            int start = path.LastIndexOfAny(new[] { '/', '\\' });
            return path.Substring(start + 1);
        }
    }
}
