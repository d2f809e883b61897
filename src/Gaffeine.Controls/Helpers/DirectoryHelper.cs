using System;
using System.IO;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// Folder helpers for the update files.
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// Makes sure the file at <paramref name="path"/> exists, creating its folder and an empty
        /// file when missing; false when that fails.
        /// </summary>
        public static bool CreateDirectoryWithFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (!File.Exists(path))
                {
                    using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    {
                    }
                }

                return File.Exists(path);
            }
            catch (Exception e)
            {
                NCLog.Logger.Instance.Error(e);
                return File.Exists(path);
            }
        }

        /// <summary>
        /// Deletes the folder at <paramref name="path"/> with everything in it, read-only and hidden
        /// files included. A missing folder is not an error; a failure is logged, not thrown.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return;
                }

                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }

                Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                NCLog.Logger.Instance.Error(e);
            }
        }
    }
}
