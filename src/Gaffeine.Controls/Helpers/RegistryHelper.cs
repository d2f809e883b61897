using System;
using Microsoft.Win32;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// Installed games in the current user's registry: the key "&lt;registryRoot&gt;\&lt;gameId&gt;"
    /// holds the install folder in its string value "InstallPath".
    /// </summary>
    public static class RegistryHelper
    {
        private const string InstallPathValueName = "InstallPath";

        /// <summary>
        /// True when the game's key exists with a non-empty InstallPath.
        /// </summary>
        public static bool ExistsRegistry(string gameId, string registryRoot)
        {
            return ExistsRegistry(gameId, registryRoot, out _);
        }

        /// <summary>
        /// True when the game's key exists with a non-empty InstallPath, which
        /// <paramref name="installPath"/> then receives (otherwise null).
        /// </summary>
        public static bool ExistsRegistry(string gameId, string registryRoot, out string installPath)
        {
            installPath = null;
            string keyPath = GetGameKeyPath(gameId, registryRoot);
            if (keyPath.Length == 0)
            {
                return false;
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                string value = key?.GetValue(InstallPathValueName) as string;
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                installPath = value;
                return true;
            }
        }

        /// <summary>
        /// Writes <paramref name="installPath"/> as the game's InstallPath, creating the key; false
        /// when the registry cannot be written.
        /// </summary>
        public static bool CreateInstalledGameToRegistry(string gameId, string registryRoot, string installPath)
        {
            string keyPath = GetGameKeyPath(gameId, registryRoot);
            if (keyPath.Length == 0 || string.IsNullOrEmpty(installPath))
            {
                return false;
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    key.SetValue(InstallPathValueName, installPath, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is System.IO.IOException)
            {
                NCLog.Logger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// "&lt;registryRoot&gt;\&lt;gameId&gt;" under the current user's hive; either part may be empty.
        /// </summary>
        private static string GetGameKeyPath(string gameId, string registryRoot)
        {
            string root = (registryRoot ?? string.Empty).Replace('/', '\\').Trim('\\');
            string game = (gameId ?? string.Empty).Replace('/', '\\').Trim('\\');

            if (root.Length == 0)
            {
                return game;
            }

            return game.Length == 0 ? root : root + "\\" + game;
        }
    }
}
