using System;
using System.Globalization;
using System.IO;

namespace NCLog
{
    /// <summary>
    /// Writes one line per call, "&lt;time&gt; &lt;LEVEL&gt; &lt;text&gt;", to the file named by the
    /// NCLOG_FILE environment variable, else to GameUpdateService.log in the temp folder.
    /// </summary>
    public class Logger
    {
        private const string LogFileVariable = "NCLOG_FILE";
        private const string DefaultLogFileName = "GameUpdateService.log";

        private static readonly Lazy<Logger> _Instance = new Lazy<Logger>(() => new Logger());

        private readonly object _WriteLock = new object();

        private Logger()
        {
        }

        /// <summary>
        /// The one logger.
        /// </summary>
        public static Logger Instance => _Instance.Value;

        /// <summary>
        /// Writes a DEBUG line.
        /// </summary>
        public void Debug(string message) => Write("DEBUG", message);

        /// <summary>
        /// Writes an INFO line.
        /// </summary>
        public void Info(string message) => Write("INFO", message);

        /// <summary>
        /// Writes an ERROR line.
        /// </summary>
        public void Error(string message) => Write("ERROR", message);

        /// <summary>
        /// Writes an ERROR line with the exception and its stack trace.
        /// </summary>
        public void Error(Exception exception) => Write("ERROR", exception?.ToString());

        /// <summary>
        /// Appends the line; line breaks in the text become " | ". A failure to write is ignored.
        /// </summary>
        private void Write(string level, string message)
        {
            string text = (message ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " | ");
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + text + Environment.NewLine;

            string path = Environment.GetEnvironmentVariable(LogFileVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetTempPath(), DefaultLogFileName);
            }

            lock (_WriteLock)
            {
                try
                {
                    File.AppendAllText(path, line);
                }
                catch (Exception)
                {
                    // Logging must never stop the caller.
                }
            }
        }
    }
}
