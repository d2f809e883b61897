/*
 * Prepares a downloaded game installer to run. DetectInstallerType chooses an installer kind from
 * the files beside the installer. EvaluateInstallerArgs fills placeholders in its command line.
 * For the silent kind, EvaluateInstallPathForIss writes the install folder into the answer file.
 * Detection and rewriting both find that answer file through GetIssFilePath, so they always look
 * at the same path.
 */
using System;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using System.IO;
using GameUpdateService.Models;

namespace GameUpdateService
{
    public static class GameInstallHelper
    {
        /// <summary>
        /// Null or empty args give an empty string. Otherwise each placeholder is replaced wherever
        /// it occurs, and both language tokens get the same text. For example, "/D={{location}}"
        /// with "C:\Games" becomes "/D=C:\Games".
        /// </summary>
        public static string EvaluateInstallerArgs(string args, string installDirectory, AppLanguages.LCID langId, string gameid)
        {
            if (string.IsNullOrEmpty(args))
            {
                return string.Empty;
            }
            return args.Replace("{{location}}", installDirectory)
                    .Replace("{{lang_id}}", langId.ToString())
                    .Replace("{{lang}}", langId.ToString())
                    .Replace("{{game_id}}", gameid);
        }

        public static InstallerType DetectInstallerType(string installerExecuteFilePath)
        {
            if (string.IsNullOrEmpty(installerExecuteFilePath))
            {
                return InstallerType.None;
            }
            InstallerType installerType = InstallerType.None;

            // A setup.iss beside the installer takes priority over the extension. So
            // "C:\dl\setup.exe" with "C:\dl\setup.iss" present gives InstallShieldSilent, and
            // without it gives InstallShieldNormalOrNSIS. Any other extension stays None.
            if (File.Exists(GetIssFilePath(installerExecuteFilePath)))
            {
                installerType = InstallerType.InstallShieldSilent;
            }
            else
            {
                switch (Path.GetExtension(installerExecuteFilePath).ToLower())
                {
                    case ".exe":
                        installerType = InstallerType.InstallShieldNormalOrNSIS;
                        break;
                    case ".msi":
                        installerType = InstallerType.MSI;
                        break;
                }
            }

            return installerType;
        }

        public static void EvaluateInstallPathForIss(string installerExecuteFilePath, string installDirectory)
        {
            string issFilePath = GetIssFilePath(installerExecuteFilePath);
            // This throws if the answer file is missing. The token is replaced in place, so a
            // second call finds no token and writes the content back unchanged.
            string content = File.ReadAllText(issFilePath);
            content = content.Replace("[$PATH]", installDirectory);
            File.WriteAllText(issFilePath, content);
        }

        public static string GetIssFilePath(string installerExecuteFilePath)
        {
            return Path.Combine(
                        Path.GetDirectoryName(installerExecuteFilePath),
                        "setup.iss"
                    );
        }
    }
}
