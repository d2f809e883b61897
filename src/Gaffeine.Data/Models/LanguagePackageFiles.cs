using System;
using System.Collections.Generic;

namespace Gaffeine.Data.Models
{
    /// <summary>
    /// A list of language package files.
    /// </summary>
    public class LanguagePackageFiles : List<LanguagePackageFile>
    {
        /// <summary>
        /// Whether fileName is one of the listed files (either slash, case ignored).
        /// </summary>
        public bool Exists(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            var name = Normalize(fileName);
            return base.Exists(file => file?.FileName != null &&
                                       string.Equals(Normalize(file.FileName), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string Normalize(string fileName)
        {
            return fileName.Replace('/', '\\').TrimStart('\\');
        }
    }
}
