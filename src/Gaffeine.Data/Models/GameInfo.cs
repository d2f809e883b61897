/*
 * Holds one game's update-server information as plain settable properties, with a parameterless
 * constructor as the only setup. The constructor gives both XML maps a key for every GameInfoKind,
 * and the nested objects and lists start as new, empty instances. A fresh object therefore has no
 * null lists or nested objects, only null strings and null map values. Code that reads the
 * server's replies fills the properties in place, and AddLanguage keeps Languages to one entry per
 * code. Game inherits all of this and adds local install state.
 */
using System;
using System.Collections.Generic;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Enums;
using Gaffeine.Data.Models.NPData;

namespace Gaffeine.Data.Models
{
    /// <summary>
    /// A game's information from the update server, filled in place as its replies arrive.
    /// </summary>
    public class GameInfo
    {
        public GameInfo()
        {
            // Both maps are created before the loop because the loop writes through their
            // indexers, which adds each key; afterwards each map holds exactly one key per
            // GameInfoKind value, five in all.
            MapInfo = new Dictionary<GameInfoKind, List<KeyValuePair<string, string>>>();
            MapAttribute = new Dictionary<GameInfoKind, List<KeyValuePair<string, string>>>();

            // Every kind has an entry, null until its data arrives: readers test for null.
            foreach (GameInfoKind kind in Enum.GetValues(typeof(GameInfoKind)))
            {
                MapInfo[kind] = null;
                MapAttribute[kind] = null;
            }
        }

        // Identity and update server
        public string GameId { get; set; }

        public string GameName { get; set; }

        public string CompanyName { get; set; }

        public int LicenseVersion { get; set; }

        /// <summary>
        /// ServiceRegion, VersionInfoForward, TestInfo and GameServerInfo start as new instances,
        /// so their members can be set without a null check, but the public setters can still
        /// replace them with null.
        /// </summary>
        public ServiceRegion ServiceRegion { get; set; } = new ServiceRegion();

        public string UpdateServerAddress { get; set; }

        public string UpdateServerAddress2 { get; set; }

        public string RepositoryUrl { get; set; }

        public string TrackerUrl { get; set; }

        public UpdateMethod UpdateMethod { get; set; }

        public ExeEnableFlags ExeEnableFlag { get; set; }

        // Launch
        public string ExeFileName { get; set; }

        public string ExeArgument { get; set; }

        public int AutoUpdateFlag { get; set; }

        public int AutoExeFlag { get; set; }

        public int AutoExitFlag { get; set; }

        public int AutoSeparateUpdateFlag { get; set; }

        public int AutoInstallFlag { get; set; }

        public int HideFlag { get; set; }

        // Versions
        public int GlobalVersion { get; set; }

        /// <summary>
        /// A version to use instead of GlobalVersion; 0 or less means none.
        /// </summary>
        public int ForceGV { get; set; }

        public int HotFixVersion { get; set; }

        public int DownloadIndex { get; set; }

        public int TotalDownloadFileCount { get; set; }

        public string FileInfoHashValue { get; set; }

        public int MultiVersionUpdateMode { get; set; }

        public int DirectUpdateThreshold { get; set; }

        public int SequentialUpdateThreshold { get; set; }

        public int P2PEnableFlag { get; set; }

        public int P2PPeerCount { get; set; }

        public VersionInfoForward VersionInfoForward { get; set; } = new VersionInfoForward();

        // Full download (installer)
        public string SkinName { get; set; }

        public string PostPageUrl { get; set; }

        public string FullDownloadUrl { get; set; }

        public long FullDownloadSize { get; set; }

        public string FullDownloadVersion { get; set; }

        public int FullDownloadType { get; set; }

        public string InstallArgs { get; set; }

        // Languages
        public string GameLaunguageArgument { get; set; }

        public string GameLanguagePackage { get; set; }

        /// <summary>
        /// Starts empty and is meant to change through AddLanguage, which removes entries with the
        /// same code; adding straight to the list skips that check and can leave two entries with
        /// one code.
        /// </summary>
        public List<GameLanguage> Languages { get; set; } = new List<GameLanguage>();

        // XML game information, by kind
        public Dictionary<GameInfoKind, List<KeyValuePair<string, string>>> MapInfo { get; set; }

        public Dictionary<GameInfoKind, List<KeyValuePair<string, string>>> MapAttribute { get; set; }

        /// <summary>
        /// Starts empty; an update that lists nothing to delete leaves it empty rather than null.
        /// </summary>
        public List<DeleteInfo> DeleteInfos { get; set; } = new List<DeleteInfo>();

        public List<GameRegion> GameRegions { get; set; } = new List<GameRegion>();

        public bool CheckBeforeRun { get; set; }

        public string ConvertGameId { get; set; }

        public string ConvertSetupUrl { get; set; }

        public bool IsRedirect { get; set; }

        public bool IsSupport64BitGameClient { get; set; }

        public string Game64BitClientPath { get; set; }

        public string CliGateHost { get; set; }

        public ushort CliGatePort { get; set; }

        public ushort CliGateProgramId { get; set; }

        public string ApiGateHost { get; set; }

        public ushort ApiGatePort { get; set; }

        public ushort ApiGateProgramId { get; set; }

        public string AppId { get; set; }

        public bool IsNoDiffNoCompress { get; set; }

        public TestInfo TestInfo { get; set; } = new TestInfo();

        public bool IsGatheringPcInfo { get; set; }

        public int GatheringVersion { get; set; }

        public GameServerInfo GameServerInfo { get; set; } = new GameServerInfo();

        public string SteamAppId { get; set; }

        public bool ServiceEnable { get; set; }

        public bool WebUpdating { get; set; }

        /// <summary>
        /// Adds a language the game offers; one of the same code is replaced.
        /// </summary>
        public void AddLanguage(GameLanguage language)
        {
            // Every entry with an equal Code is removed before the add, so at most one per code
            // remains, even if the list already held duplicates. The new entry always goes to the
            // end: with [en, ko], AddLanguage(ko') gives [en, ko'], and then AddLanguage(en')
            // gives [ko', en'].
            Languages.RemoveAll(x => x.Code == language.Code);
            Languages.Add(language);
        }
    }
}
