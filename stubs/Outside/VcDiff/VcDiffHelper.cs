// Stand-in for the binding of a native VCDIFF (RFC 3284) decoder; the decoding is handed on to the xdelta3 program.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Gaffeine.Controls
{
    public static class VcDiffHelper
    {
        public enum vcdiff_error
        {
            success = 0,
            source_open_failed,
            delta_open_failed,
            decode_failed,
            decoder_not_available,
        }

        private const string DecoderProgram = "xdelta3";

        private static bool IsUnix =>
            Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;

        /// <summary>
        /// Applies the VCDIFF delta <paramref name="deltaFile"/> to <paramref name="sourceFile"/>
        /// and writes the result to <paramref name="targetFile"/>, overwriting it.
        /// </summary>
        public static vcdiff_error Decode(string sourceFile, string deltaFile, string targetFile)
        {
            if (!FileExists(sourceFile))
            {
                return vcdiff_error.source_open_failed;
            }

            if (!FileExists(deltaFile))
            {
                return vcdiff_error.delta_open_failed;
            }

            if (string.IsNullOrEmpty(targetFile))
            {
                return vcdiff_error.decode_failed;
            }

            var arguments = new StringBuilder("-d -f -s ");
            arguments.Append(QuoteArgument(ToProgramPath(sourceFile)));
            arguments.Append(' ').Append(QuoteArgument(ToProgramPath(deltaFile)));
            arguments.Append(' ').Append(QuoteArgument(ToProgramPath(targetFile)));

            var startInfo = new ProcessStartInfo(DecoderProgram, arguments.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Exception)
            {
                return vcdiff_error.decoder_not_available;
            }

            if (process == null)
            {
                return vcdiff_error.decoder_not_available;
            }

            using (process)
            {
                // Both pipes are drained so a chatty run cannot block on a full pipe.
                process.OutputDataReceived += (sender, e) => { };
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                return process.ExitCode == 0 ? vcdiff_error.success : vcdiff_error.decode_failed;
            }
        }

        /// <summary>
        /// Under Mono's path mapping, File.Exists misses relative paths written with backslashes,
        /// so the path the external program will get is tried as well.
        /// </summary>
        private static bool FileExists(string path)
        {
            return !string.IsNullOrEmpty(path) && (File.Exists(path) || File.Exists(ToProgramPath(path)));
        }

        /// <summary>
        /// The external program does not get Mono's path mapping, so on Unix backslashes become
        /// slashes.
        /// </summary>
        private static string ToProgramPath(string path)
        {
            if (IsUnix)
            {
                return path.Replace('\\', '/');
            }

            return path;
        }

        /// <summary>
        /// Quotes one argument so that it reaches the program unchanged, spaces included.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var quoted = new StringBuilder("\"");
            foreach (var c in argument)
            {
                // Mono splits the command line the shell way: inside double quotes a backslash
                // escapes ", \, $ and `.
                if (c == '"' || c == '\\' || c == '$' || c == '`')
                {
                    quoted.Append('\\');
                }

                quoted.Append(c);
            }

            return quoted.Append('"').ToString();
        }
    }
}
