using System;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The grid download settings given with the game's full download URL.
    /// </summary>
    /// <remarks>
    /// They ride in the URL's query: "config=" names the configuration and "account=" the
    /// account, for example "http://host/game/setup.exe?config=live&amp;account=game1". A file
    /// server ignores the query, so the URL stays usable for downloading.
    /// </remarks>
    public class KamuseConfigData
    {
        private const string ConfigKey = "config";
        private const string AccountKey = "account";

        /// <summary>
        /// The configuration name, or null when the URL gives none.
        /// </summary>
        public string ConfigName { get; private set; }

        /// <summary>
        /// The account name, or null when the URL gives none.
        /// </summary>
        public string AccountName { get; private set; }

        /// <summary>
        /// Reads ConfigName and AccountName from the query of <paramref name="url"/>; a value
        /// the URL does not give becomes null.
        /// </summary>
        public void ParseKamuseConfigData(string url)
        {
            ConfigName = null;
            AccountName = null;

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            int queryStart = url.IndexOf('?');
            if (queryStart < 0)
            {
                return;
            }

            string query = url.Substring(queryStart + 1);
            int fragmentStart = query.IndexOf('#');
            if (fragmentStart >= 0)
            {
                query = query.Substring(0, fragmentStart);
            }

            foreach (string pair in query.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }

                string key = Decode(pair.Substring(0, equals));
                string value = Decode(pair.Substring(equals + 1));

                if (string.Equals(key, ConfigKey, StringComparison.OrdinalIgnoreCase))
                {
                    ConfigName = value;
                }
                else if (string.Equals(key, AccountKey, StringComparison.OrdinalIgnoreCase))
                {
                    AccountName = value;
                }
            }
        }

        private static string Decode(string text)
        {
            try
            {
                return Uri.UnescapeDataString(text.Replace('+', ' '));
            }
            catch (UriFormatException)
            {
                return text;
            }
        }
    }
}
