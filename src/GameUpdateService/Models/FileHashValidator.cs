/*
 * Checks a pair of file path and expected hash. It returns false when either part is null, the
 * file is missing, or the file's SHA-1 hex differs, and true only when the file exists and
 * matches.
 */
using GameUpdateService.Helpers;
using System.Collections.Generic;
using System.IO;

namespace GameUpdateService.Models
{
    public static class FileHashValidator
    {
        public static bool ValidateFileHashes(KeyValuePair<string, string> fileInfo)
        {
            if (fileInfo.Key == null || fileInfo.Value == null)
            {
                return false;
            }
            else if (!File.Exists(fileInfo.Key))
            {
                return false;
            }
            else if (!FilePatchHelper.EqualsFileHash(fileInfo.Key, fileInfo.Value))
            {
                return false;
            }

            return true;
        }
    }
}
