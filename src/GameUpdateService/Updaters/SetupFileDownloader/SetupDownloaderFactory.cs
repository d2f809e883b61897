/*
 * Chooses the setup-file downloader for a game from its FullDownloadType: the KAMUSE type gets a
 * SetupFileKamuseDownloader built from configuration parsed out of FullDownloadUrl, while
 * SETUPFILE and any other value get a plain SetupFileDownloader.
 */
using Gaffeine.Data;
using Gaffeine.Data.Models.Games;
using Gaffeine.Data.Models.Update;

namespace GameUpdateService.Updaters.SetupFileDownloader
{
    class SetupDownloaderFactory
    {
        public static ISetupFileDownloader Creator(Game game)
        {
            ISetupFileDownloader setupFileDownloader;

            // The stored value is cast to the enum, so an integer that matches no listed member
            // falls to the default branch instead of failing.
            switch ((InstallerDownloadType)game.FullDownloadType)
            {
                case InstallerDownloadType.SETUPFILE:
                    {
                        setupFileDownloader = new SetupFileDownloader();
                        break;
                    }

                case InstallerDownloadType.KAMUSE:
                    {
                        var config = new KamuseConfigData();
                        // In this branch FullDownloadUrl is parsed as configuration data rather
                        // than used as a download address.
                        config.ParseKamuseConfigData(game.FullDownloadUrl);
                        setupFileDownloader = new SetupFileKamuseDownloader(config);
                        break;
                    }
                default:
                    {
                        setupFileDownloader = new SetupFileDownloader();
                        break;
                    }
            }

            return setupFileDownloader;
        }
    }
}
