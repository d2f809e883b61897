/*
 * Defines two exceptions for update failures. One carries a failed download's endpoint, status,
 * URI, file path, detail and attempt history, set as properties after it is built. The other
 * builds its message from the updater's current game (id, install path, version) and appends any
 * details after a space.
 */
using System;
using Gaffeine.Data;

namespace GameUpdateService.Exceptions
{
    public class FileDownloadWriteException: Exception
    {
        public FileDownloadWriteException(string message, Exception innerException)
                : base(message, innerException)
        {
        }

        public string EndPointIp { get; set; }

        public int StatusCode { get; set; }

        public string Uri { get; set; }

        public string FilePath { get; set; }

        public string DetailMsg { get; set; }

        public string ExceptionHistory { get; set; }
    }

    public class GameUpdaterException : Exception
    {
        public GameUpdaterException(IGameUpdater updater, Exception exception = null, string details = null)
            : base(GetExceptionMessage(updater, details), exception)
        {
        }

        private static string GetExceptionMessage(IGameUpdater updater, string details)
        {
            var message = GetGameMessage(updater);
            return string.IsNullOrEmpty(details) ? message : $"{message} {details}";
        }

        /// <summary>
        /// updater must not be null, since its Game is read directly; a null Game gives an empty
        /// prefix, so the message is only the details.
        /// </summary>
        private static string GetGameMessage(IGameUpdater updater)
        {
            var game = updater.Game;
            return game == null
                ? string.Empty
                 : $"GameId: {game.GameId} InstalledPath {game.InstallPath} Version {game.GlobalVersion}";
        }
    }
}
