using System.Collections.Generic;
using Gaffeine.Data.AppLanguages;

namespace Gaffeine.Data.Models.Games
{
    /// <summary>
    /// A game the launcher manages: its server information plus its local state.
    /// </summary>
    public class Game : GameInfo
    {
        /// <summary>
        /// Other registry keys ("parentKey\subKey") an older install may be found under.
        /// </summary>
        public List<string> AlternativeRegistrySubKeys { get; set; } = new List<string>();

        public string InstallPath { get; set; }

        public GameLanguage SelectedLanguage { get; set; }
    }
}
