/*
 * Tests US4GameInfoStream.GetGameAsync, which fills a Game from update-server replies, against
 * servers on the fixed port shared through InfoServer.Port. InfoServer answers from per-game ini
 * files in a temp data folder. FakeInfoServer answers each framed request through a callback,
 * which lets tests send malformed replies or replies with a nonzero checksum word. Each test
 * starts its server through Listen, which retries while the port is busy, and loads through Load
 * or with its own timeout. It always closes the stream in a finally block. Requests are framed as
 * a ushort total length and a ushort command; replies add an int checksum word after these.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Gaffeine.Controls.Enums;
using Gaffeine.Data.Enums;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using GameUpdateService.ProtoBuf;
using ProtoBuf;
using UpdateServer;
using UpdateServerToWelvelioLauncher;
using Xunit;

namespace GameUpdateService.Tests
{
    public class GameInfoStreamTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes along with its contents.
        /// </summary>
        private readonly string _DataFolder = Path.Combine(Path.GetTempPath(), "GameInfoStreamTests_" + Guid.NewGuid().ToString("N"));

        public GameInfoStreamTests()
        {
            Directory.CreateDirectory(_DataFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_DataFolder, true);
        }

        [Fact]
        public void GetGameAsyncFillsTheGameFromTheUpdateServer()
        {
            // The random suffix keeps game ids and their ini files from colliding across tests and
            // runs.
            var gameId = "InfoGame" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A path long enough that the language reply does not fit in one 4096-byte read.
            var longPak = "lang/" + new string('k', 5000) + ".pak";
            File.WriteAllLines(Path.Combine(_DataFolder, gameId + ".ini"), new[]
            {
                "CompanyId=7",
                "CompanyName=Info Company",
                "GlobalVersion=3",
                "ForwardVersion=4",
                "AutoExeFlag=1",
                "AutoExitFlag=2",
                "RepositoryServerAddress=127.0.0.1:27581",
                "GameLanguageArgument=<game_language_argument use_only=\"off\" format=\"-lang:{0}\"><en-US>english</en-US></game_language_argument>"
                    + "<game_region_argument format=\"-region:{0}\"/><region name=\"Korea\" value=\"KR\" appid=\"A1\"/>",
                "GameLanguagePak=<game_language_pak type=\"pak\"><en-US>lang/en-US.pak</en-US><ko-KR>" + longPak + "</ko-KR></game_language_pak>",
                "GameLevelUpdate=<game_level_update use=\"on\" total=\"2\" format=\"Level{0}\"/>",
                "InstallerArgs=/S /D=\"{{location}}\""
            });
            // This test sets UpdateServerAddress on the game and uses the one-argument
            // constructor. The other tests pass the address to the constructor instead.
            var game = new Game { GameId = gameId, UpdateServerAddress = "127.0.0.1", ServiceRegion = new ServiceRegion { Id = 7 } };

            using (var server = Listen(() => new InfoServer(_DataFolder), x => x.Start()))
            {
                Load(new US4GameInfoStream(game), gameId);
            }

            Assert.Equal(3, game.GlobalVersion);
            // ForwardVersion is unsigned, hence the 4u.
            Assert.Equal(4u, game.VersionInfoForward.ForwardVersion);
            Assert.Equal("127.0.0.1:27581", game.RepositoryUrl);
            Assert.Equal("Info Company", game.CompanyName);
            Assert.Equal(1, game.AutoExeFlag);
            Assert.Equal(2, game.AutoExitFlag);
            // The doubled braces come through as written, so the install arguments are stored
            // without formatting.
            Assert.Equal("/S /D=\"{{location}}\"", game.InstallArgs);
            // The text inside <en-US> becomes the language's AlternativeCode, and the region entry
            // named Korea maps to GameRegionCode.Korea with classic code KR.
            Assert.Equal("english", game.Languages.Single(x => x.Code == "en-US").AlternativeCode);
            Assert.Equal(GameRegionCode.Korea, game.GameRegions.Single(x => x.ClassicRegionCode == "KR").Code);
            Assert.Contains(new KeyValuePair<string, string>("en-US", "lang/en-US.pak"), game.MapInfo[GameInfoKind.LanguagePakInfo]);
            // Finding the whole 5000-character path shows the reply was read in full across
            // several reads.
            Assert.Contains(new KeyValuePair<string, string>("ko-KR", longPak), game.MapInfo[GameInfoKind.LanguagePakInfo]);
            // Attributes of game_level_update become key/value pairs under LevelUpdateInfo.
            Assert.Contains(new KeyValuePair<string, string>("use", "on"), game.MapAttribute[GameInfoKind.LevelUpdateInfo]);
            Assert.Contains(new KeyValuePair<string, string>("total", "2"), game.MapAttribute[GameInfoKind.LevelUpdateInfo]);
        }

        [Fact]
        public async Task TwoCallsOnOneStreamBothFinish()
        {
            var gameId = "TwiceGame" + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.WriteAllLines(Path.Combine(_DataFolder, gameId + ".ini"), new[] { "GlobalVersion=3" });
            var stream = new US4GameInfoStream(new Game { GameId = gameId }, "127.0.0.1");

            using (var server = Listen(() => new InfoServer(_DataFolder), x => x.Start()))
            {
                try
                {
                    // Both calls run at once on the same stream, so their requests share one
                    // connection.
                    var calls = Task.WhenAll(stream.GetGameAsync(gameId, CancellationToken.None, UpdateInfoType.All), stream.GetGameAsync(gameId, CancellationToken.None, UpdateInfoType.All));
                    // If the 20-second delay wins the race, Assert.Same fails instead of leaving
                    // the test hanging on calls that never finish.
                    Assert.Same(calls, await Task.WhenAny(calls, Task.Delay(TimeSpan.FromSeconds(20))));
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        [Fact]
        public async Task TwoStreamsFillTheirOwnGames()
        {
            var versions = new[] { 5, 6 };
            var games = versions.Select(x => new Game { GameId = "OwnGame" + x + Guid.NewGuid().ToString("N").Substring(0, 8) }).ToArray();
            for (int i = 0; i < games.Length; i++)
            {
                // Each ini sets the repository address to its own game id, so RepositoryUrl shows
                // which ini filled which game.
                File.WriteAllLines(Path.Combine(_DataFolder, games[i].GameId + ".ini"), new[] { "GlobalVersion=" + versions[i], "RepositoryServerAddress=" + games[i].GameId });
            }

            var first = new US4GameInfoStream(games[0], "127.0.0.1");

            using (var server = Listen(() => new InfoServer(_DataFolder), x => x.Start()))
            {
                try
                {
                    // The first stream stays connected, its request loop waiting, while the second loads.
                    await first.GetGameAsync(games[0].GameId, CancellationToken.None, UpdateInfoType.All);
                    Load(new US4GameInfoStream(games[1], "127.0.0.1"), games[1].GameId);
                }
                finally
                {
                    first.Close();
                }
            }

            Assert.All(games, game => Assert.Equal(game.GameId, game.RepositoryUrl));
            Assert.Equal(versions, games.Select(x => x.GlobalVersion));
        }

        [Fact]
        public void UnreadableReplyFailsTheCall()
        {
            var gameId = "UnreadableGame" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var stream = new US4GameInfoStream(new Game { GameId = gameId }, "127.0.0.1");

            // The release reply carries a string where the version's numbers are.
            using (var server = Listen(() => new FakeInfoServer(command => Tuple.Create(0,
                command == (ushort)UpdateServertoWelvelioLuacherCommands.VersionInfoReleaseAcknowledgement ? (object)new GameInfoUpdateAcknowledgement { RepositoryServerAddress = "repo:1" } : null)), x => x.Start()))
            {
                try
                {
                    var task = stream.GetGameAsync(gameId, CancellationToken.None, UpdateInfoType.All);
                    // A faulted task makes Wait throw an AggregateException. A task that only
                    // times out makes Wait return false, which fails Assert.Throws.
                    Assert.Throws<AggregateException>(() => task.Wait(TimeSpan.FromSeconds(20)));
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        [Fact]
        public void ReplyWithNonZeroChecksumWordIsIgnored()
        {
            var gameId = "ChecksumGame" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var game = new Game { GameId = gameId };

            // Answers every request with the reply of its number; the release reply has checksum word 1.
            using (var server = Listen(() => new FakeInfoServer(command =>
            {
                switch ((UpdateServertoWelvelioLuacherCommands)command)
                {
                    case UpdateServertoWelvelioLuacherCommands.VersionInfoReleaseAcknowledgement:
                        // Checksum word 1 makes the stream drop this reply, so GlobalVersion 9
                        // never reaches the game.
                        return Tuple.Create(1, (object)new VersionInfoReleaseAcknowledgement { GlobalVersion = 9 });
                    case UpdateServertoWelvelioLuacherCommands.GameInfoUpdateAcknowledgement:
                        return Tuple.Create(0, (object)new GameInfoUpdateAcknowledgement { RepositoryServerAddress = "repo:1" });
                    default:
                        return Tuple.Create(0, (object)null);
                }
            }), x => x.Start()))
            {
                Load(new US4GameInfoStream(game, "127.0.0.1"), gameId);
            }

            // GlobalVersion keeps its default 0, while the game-info reply with word 0 is applied.
            Assert.Equal(0, game.GlobalVersion);
            Assert.Equal("repo:1", game.RepositoryUrl);
        }

        /// <summary>
        /// Loads the game and closes the stream, whose request loop would otherwise go on polling.
        /// </summary>
        private static void Load(US4GameInfoStream stream, string gameId)
        {
            try
            {
                using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    var task = stream.GetGameAsync(gameId, cancel.Token, UpdateInfoType.All);
                    Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "GetGameAsync did not finish");
                }
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Starts a server on the fixed port 27500, waiting while another test run holds it.
        /// </summary>
        private static T Listen<T>(Func<T> create, Action<T> start) where T : IDisposable
        {
            // Attempts 0 to 59 catch a busy port and sleep 500 ms each, about 30 seconds in all.
            // At attempt 60 the filter no longer matches, so the SocketException reaches the test.
            for (int attempt = 0; ; attempt++)
            {
                // A new server is created on every attempt, because the one that failed to start
                // has been disposed.
                var server = create();
                try
                {
                    start(server);
                    return server;
                }
                catch (SocketException) when (attempt < 60)
                {
                    server.Dispose();
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Replies to each request with (checksum word, reply or null for an empty body) for its command.
        /// </summary>
        private class FakeInfoServer : IDisposable
        {
            /// <summary>
            /// Binds the same port as InfoServer, so the stream under test connects to whichever of
            /// the two is running.
            /// </summary>
            private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, InfoServer.Port);
            private readonly Func<ushort, Tuple<int, object>> _Reply;

            public FakeInfoServer(Func<ushort, Tuple<int, object>> reply)
            {
                _Reply = reply;
            }

            public void Start()
            {
                _Listener.Start();
                // Accepts a single connection and answers its requests one after another until a
                // read returns fewer than 4 header bytes.
                Task.Run(() =>
                {
                    using (var client = _Listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var header = new byte[4];
                        while (stream.Read(header, 0, 4) == 4)
                        {
                            // The first ushort is the whole frame length including the 4-byte
                            // header, so a length of 4 means an empty body.
                            var body = new byte[BitConverter.ToUInt16(header, 0) - 4];
                            if (body.Length > 0)
                            {
                                stream.Read(body, 0, body.Length);
                            }
                            // The callback is chosen by the command in header bytes 2–3.
                            var reply = _Reply(BitConverter.ToUInt16(header, 2));
                            var frame = new MemoryStream();
                            // The 8-byte reply header is reserved first, and the body is
                            // serialized after it so that its length is known.
                            frame.SetLength(8);
                            frame.Position = 8;
                            if (reply.Item2 != null)
                            {
                                Serializer.NonGeneric.Serialize(frame, reply.Item2);
                            }
                            frame.Position = 0;
                            // The length field counts the header too. For example, an empty body
                            // gives 8.
                            frame.Write(BitConverter.GetBytes((ushort)frame.Length), 0, 2);
                            // The reply echoes the request's command, then carries the callback's
                            // checksum word as a 4-byte int.
                            frame.Write(header, 2, 2);
                            frame.Write(BitConverter.GetBytes(reply.Item1), 0, 4);
                            stream.Write(frame.ToArray(), 0, (int)frame.Length);
                        }
                    }
                });
            }

            public void Dispose()
            {
                _Listener.Stop();
            }
        }
    }
}
