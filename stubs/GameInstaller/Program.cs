// Stand-in for a game's setup program: registers the game at the install location its arguments give.
using System;
using System.IO;
using Microsoft.Win32;

namespace GameInstaller
{
    /// <summary>
    /// Arguments, in the NSIS form Game.InstallArgs fills in (for example
    /// "/S /GAMEID={{game_id}} /ROOT=Software/Company /D={{location}}"):
    /// /GAMEID= the game's id, /ROOT= the registry root it is registered under, written with '/'
    /// (Mono reads '\' in process arguments as an escape), and last /D= the install folder, which
    /// takes the rest of the line so it may hold spaces. Other switches are ignored. Creates the
    /// folder and writes its path as the string value InstallPath of the current user's key
    /// "&lt;root&gt;\&lt;game id&gt;"; exit code 0, or 1 when an argument is missing.
    /// </summary>
    internal static class Program
    {
        private const string InstallPathValueName = "InstallPath";

        private static int Main(string[] args)
        {
            string gameId = null;
            string registryRoot = null;
            string location = null;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("/D=", StringComparison.OrdinalIgnoreCase))
                {
                    location = string.Join(" ", args, i, args.Length - i).Substring(3);
                    break;
                }

                if (args[i].StartsWith("/GAMEID=", StringComparison.OrdinalIgnoreCase))
                {
                    gameId = args[i].Substring(8);
                }
                else if (args[i].StartsWith("/ROOT=", StringComparison.OrdinalIgnoreCase))
                {
                    registryRoot = args[i].Substring(6);
                }
            }

            if (string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(registryRoot) || string.IsNullOrEmpty(location))
            {
                Console.Error.WriteLine("usage: setup.exe /S /GAMEID=<game id> /ROOT=<registry root> /D=<install folder>");
                return 1;
            }

            Directory.CreateDirectory(location);

            string keyPath = registryRoot.Replace('/', '\\').Trim('\\') + "\\" + gameId;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(InstallPathValueName, location, RegistryValueKind.String);
                key.Flush();
            }

            return 0;
        }
    }
}
