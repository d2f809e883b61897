using System.Collections.Generic;

namespace Gaffeine.Data.Models
{
    /// <summary>
    /// A game's test mode settings, as the update server gives them.
    /// </summary>
    public class TestInfo
    {
        public string Type { get; private set; }

        public string State { get; private set; }

        public string Badge { get; private set; }

        public bool IsExternalLink { get; set; }

        public string GuideUrl { get; set; }

        public List<int> AlternativeRoleIds { get; } = new List<int>();

        public void SetTestModeState(string type, string state, string badge)
        {
            Type = type;
            State = state;
            Badge = badge;
        }
    }
}
