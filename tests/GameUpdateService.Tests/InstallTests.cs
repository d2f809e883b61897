/*
 * Each test gets its own temp folder, its own registry root under HKEY_CURRENT_USER, and a
 * RepositoryServer on a free port that serves files from the folder's repo directory. NewGame ties
 * a game to that registry root, Serve publishes bytes and returns their URL, and NewInstaller sets
 * download and install folders, the URL list and cleanup of downloads. The tests cover what
 * CheckGame and CheckUpdateAsync derive from the registry and the version ini. They also cover
 * InstallGameAsync downloading its files, running setup.exe and raising GameInstallCompleted, how
 * it handles files that cannot resume, and how it ends in ErrorOccured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Models.Games;
using Gaffeine.Data.Models.Update;
using Microsoft.Win32;
using UpdateServer;
using Xunit;

namespace GameUpdateService.Tests
{
    /// <summary>
    /// The launcher's check and install of a game (US4GameUpdater as a WindowsGameUpdater), against the
    /// stand-in repository and setup.exe, in a temp folder and a registry root of its own.
    /// </summary>
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// A random name per instance keeps tests and concurrent runs from sharing files or
        /// registry keys.
        /// </summary>
        private readonly string _Temp = Path.Combine(Path.GetTempPath(), "InstallTests_" + Guid.NewGuid().ToString("N"));
        private readonly string _RegistryRoot = @"Software\InstallTests_" + Guid.NewGuid().ToString("N");
        private readonly RepositoryServer _Server;
        private readonly string _Url;

        public InstallTests()
        {
            Directory.CreateDirectory(Path.Combine(_Temp, "repo"));
            // Port 0 gets a free port, and the listener is stopped again so that RepositoryServer
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _Url = $"http://127.0.0.1:{port}/";
            _Server = new RepositoryServer(Path.Combine(_Temp, "repo"), _Url);
            _Server.Start();
        }

        public void Dispose()
        {
            _Server.Dispose();
            // Passing false lets Dispose succeed when a test never registered anything.
            Registry.CurrentUser.DeleteSubKeyTree(_RegistryRoot, false);
            Directory.Delete(_Temp, true);
        }

        private Game NewGame()
        {
            // GlobalVersion 5 is the version the game is checked against: an installed version 4
            // reads as Update, and 5 reads as Play.
            var game = new Game { GameId = "G" + Guid.NewGuid().ToString("N").Substring(0, 8), GlobalVersion = 5 };
            game.ServiceRegion.RegistryRoot = _RegistryRoot;
            return game;
        }

        private string Serve(string gameId, string name, byte[] data)
        {
            Directory.CreateDirectory(Path.Combine(_Temp, "repo", gameId));
            File.WriteAllBytes(Path.Combine(_Temp, "repo", gameId, name), data);
            // The URL mirrors the file's place under the repo folder: the server base, then
            // gameId/name.
            return $"{_Url}{gameId}/{name}";
        }

        private US4GameUpdater NewInstaller(Game game, params string[] urls)
        {
            // IsDeleteFilesAfterInstallation is checked by the first install test, which expects
            // the download folder to end up empty.
            return new US4GameUpdater(game)
            {
                DownloadPath = Path.Combine(_Temp, "download"),
                InstallingPath = Path.Combine(_Temp, "game dir"),
                AppLanguage = new AppLanguage("en-US", AppLanguages.LCID.en_US),
                FullDownloadUrlList = urls.ToList(),
                IsDeleteFilesAfterInstallation = true
            };
        }

        [Fact]
        public async Task CheckGivesInstallThenUpdateThenPlayOnceRegisteredAndCurrent()
        {
            var game = NewGame();
            var updater = new US4GameUpdater(game);

            // With nothing registered, both the synchronous and the asynchronous check report an
            // install.
            updater.CheckGame();
            Assert.Equal(UpdaterStatus.install, updater.Status);
            Assert.Equal(GameUpdateStatus.Install, await updater.CheckUpdateAsync());

            var installPath = Path.Combine(_Temp, "game");
            var versionFile = Path.Combine(installPath, $"VersionInfo_{game.GameId}.ini");
            Directory.CreateDirectory(installPath);
            // Registering the folder and writing version 4 to VersionInfo_<id>.ini turns the
            // result into Update, and the install path is read from the registry.
            Assert.True(RegistryHelper.CreateInstalledGameToRegistry(game.GameId, _RegistryRoot, installPath));
            IniHelper.WriteIniFile("VersionInfo", "GlobalVersion", "4", versionFile);
            Assert.Equal(GameUpdateStatus.Update, await updater.CheckUpdateAsync());
            Assert.Equal(installPath, updater.InstallPath);

            IniHelper.WriteIniFile("VersionInfo", "GlobalVersion", "5", versionFile);
            Assert.Equal(GameUpdateStatus.Play, await updater.CheckUpdateAsync());
        }

        [Theory]
        [InlineData(InstallerDownloadType.SETUPFILE)]
        [InlineData(InstallerDownloadType.KAMUSE)]
        public async Task InstallDownloadsAndRunsTheSetupUntilTheGameIsRegistered(InstallerDownloadType downloadType)
        {
            var game = NewGame();
            // setup.exe is copied from the test output folder into the repository, so it is
            // downloaded like any other file.
            var setupUrl = Serve(game.GameId, "setup.exe", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.exe")));
            var dataUrl = Serve(game.GameId, "data.bin", new byte[300000]);
            game.FullDownloadType = (int)downloadType;
            game.FullDownloadUrl = setupUrl;
            // Mono splits a started process's arguments the POSIX way, where '\' escapes: the root goes with '/'.
            game.InstallArgs = "/S /GAMEID={{game_id}} /ROOT=" + _RegistryRoot.Replace('\\', '/') + " /D={{location}}";
            var updater = NewInstaller(game, dataUrl, setupUrl);
            var subStatuses = new List<UpdaterSubStatus>();
            // The lock guards the list because status events may be raised from other threads.
            updater.StatusChanged += (sender, e) => { lock (subStatuses) subStatuses.Add(e.SubStatus); };
            var completed = new TaskCompletionSource<Game>();
            updater.GameInstallCompleted += (sender, e) => completed.TrySetResult(e);

            await updater.InstallGameAsync();

            // The install counts as finished only when GameInstallCompleted fires within 40
            // seconds.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(40000)));
            Assert.Contains(UpdaterSubStatus.Ready, subStatuses);
            Assert.Contains(UpdaterSubStatus.InstallationComplete, subStatuses);
            Assert.True(RegistryHelper.ExistsRegistry(game.GameId, _RegistryRoot, out var registered));
            Assert.Equal(updater.InstallingPath, registered);
            Assert.Equal(updater.InstallingPath, game.InstallPath);
            // Polls up to 100 × 100 ms for setup.exe to disappear, since the downloads may be
            // deleted after completion is raised.
            for (int i = 0; i < 100 && File.Exists(Path.Combine(updater.DownloadPath, "setup.exe")); i++)
            {
                await Task.Delay(100);
            }

            Assert.Empty(Directory.GetFiles(updater.DownloadPath));
        }

        [Fact]
        public async Task InstallDownloadsAgainFromTheStartWhatCannotResume()
        {
            var game = NewGame();
            // The bytes run 0..255 over and over, so content written at the wrong offset does not
            // match.
            var data = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            var setupUrl = Serve(game.GameId, "setup.exe", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.exe")));
            var longerUrl = Serve(game.GameId, "longer.bin", data);
            game.InstallArgs = "/S /GAMEID={{game_id}} /ROOT=" + _RegistryRoot.Replace('\\', '/') + " /D={{location}}";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A free port again, this time for the HttpListener below.
            var wholePrefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            using (var wholeServer = new HttpListener())
            {
                // A server that ignores Range: every answer is the whole file (200).
                wholeServer.Prefixes.Add(wholePrefix);
                wholeServer.Start();
                Task.Run(async () =>
                {
                    while (wholeServer.IsListening)
                    {
                        // Every request gets all 300000 bytes regardless of its headers. Write
                        // errors, such as from a client that went away, are swallowed so the loop
                        // keeps serving.
                        var context = await wholeServer.GetContextAsync();
                        context.Response.ContentLength64 = data.Length;
                        try { context.Response.OutputStream.Write(data, 0, data.Length); context.Response.Close(); } catch (Exception) { }
                    }
                });
                // whole.bin comes from the server that ignores Range, longer.bin from the normal
                // repository, and setup.exe comes last.
                var updater = NewInstaller(game, wholePrefix + "whole.bin", longerUrl, setupUrl);
                // A partial download of the first, and a stale file longer than the second.
                Directory.CreateDirectory(updater.DownloadPath);
                File.WriteAllBytes(Path.Combine(updater.DownloadPath, "whole.bin"), data.Take(1000).ToArray());
                File.WriteAllBytes(Path.Combine(updater.DownloadPath, "longer.bin"), new byte[300100]);
                byte[] whole = null, longer = null;
                // Starting at -1 fails the final check if SetupFileMoved never fires.
                double overCount = -1;
                updater.StatusChanged += (sender, e) =>
                {
                    if (e.SubStatus == UpdaterSubStatus.SetupFileMoved)
                    {
                        whole = File.ReadAllBytes(Path.Combine(updater.DownloadPath, "whole.bin"));
                        longer = File.ReadAllBytes(Path.Combine(updater.DownloadPath, "longer.bin"));
                        // The counted download size minus the total; restarted bytes counted twice
                        // would leave this above 0.
                        overCount = updater.CurrentDownloadSize - updater.DownloadTotalSize;
                    }
                };
                var completed = new TaskCompletionSource<Game>();
                updater.GameInstallCompleted += (sender, e) => completed.TrySetResult(e);

                await updater.InstallGameAsync();

                Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(40000)));
                // Both the 1000-byte partial file and the 300100-byte stale file end up exactly
                // equal to the served data.
                Assert.Equal(data, whole);
                Assert.Equal(data, longer);
                Assert.Equal(0, overCount);
            }
        }

        [Fact]
        public async Task InstallWithoutASetupFileEndsInErrorOccured()
        {
            var game = NewGame();
            var dataUrl = Serve(game.GameId, "data.bin", new byte[10]);
            // Only a data file is listed, so no setup file can be found.
            var updater = NewInstaller(game, dataUrl);

            await updater.InstallGameAsync();

            // With no setup file, the install ends before the await returns: status stays install
            // and the substatus is ErrorOccured.
            Assert.Equal(UpdaterStatus.install, updater.Status);
            Assert.Equal(UpdaterSubStatus.ErrorOccured, updater.SubStatus);

            // Listed but missing on the server: the download reports the error.
            updater = NewInstaller(game, dataUrl, $"{_Url}{game.GameId}/setup.exe");
            ErrorData error = null;
            updater.ErrorDataEvent += (sender, e) => error = e;
            var failed = new TaskCompletionSource<bool>();
            updater.StatusChanged += (sender, e) => { if (e.SubStatus == UpdaterSubStatus.ErrorOccured) failed.TrySetResult(true); };

            await updater.InstallGameAsync();

            Assert.Same(failed.Task, await Task.WhenAny(failed.Task, Task.Delay(20000)));
            // The failed download is reported through ErrorDataEvent as a SetupFileError.
            Assert.Equal(ErrorType.SetupFileError, error.Type);

            // Downloaded but not a program: the failed start ends the install too.
            updater = NewInstaller(game, Serve(game.GameId, "setup.exe", new byte[10]));
            var startFailed = new TaskCompletionSource<bool>();
            updater.StatusChanged += (sender, e) => { if (e.SubStatus == UpdaterSubStatus.ErrorOccured) startFailed.TrySetResult(true); };

            await updater.InstallGameAsync();

            Assert.Same(startFailed.Task, await Task.WhenAny(startFailed.Task, Task.Delay(20000)));
        }
    }
}
