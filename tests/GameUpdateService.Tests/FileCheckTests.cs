/*
 * Drives US4GameUpdater's file check, update, stop and resume, and language package switch against
 * a TestRepository that holds published versions and an install folder. Each test publishes a
 * version, installs all or some of its files, then runs one updater action through
 * TestRepository.Run. It then checks both the status events that Run returns and the files on
 * disk. The language tests share WithLanguages, which puts a three-entry language package map on
 * the game and marks one language as selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Models;
using Xunit;

namespace GameUpdateService.Tests
{
    public class FileCheckTests
    {
        [Fact]
        public void FileCheckRestoresDeletedAndDamagedFiles()
        {
            using (var repo = new TestRepository())
            {
                // Three files, so that one can be deleted, one damaged, and Data\b.pak left as it
                // is.
                var v2 = new[] { new RepoFile("Bin\\Game.dll", "game two"), new RepoFile("Data\\a.pak", "pak two"), new RepoFile("Data\\b.pak", "kept") };
                repo.AddVersion(2, v2);
                repo.Install(2, v2);
                File.Delete(repo.Installed("Bin\\Game.dll"));
                // "pak 2!!" has the same length as "pak two" (7 characters), so a size comparison
                // alone would not tell it apart from the published file.
                File.WriteAllText(repo.Installed("Data\\a.pak"), "pak 2!!");
                var updater = new US4GameUpdater(repo.NewGame(2));

                // Run returns the status events seen while FileCheckGameAsync ran, in order, and
                // the asserts below read from that list.
                var seen = TestRepository.Run(updater, updater.FileCheckGameAsync);

                Assert.Contains(seen, x => x.Status == UpdaterStatus.FileCheck);
                // At least one event must carry the UpdateMode property with the value
                // "FileCheck".
                Assert.Contains(seen, x => x.Properties.TryGetValue("UpdateMode", out var mode) && mode == "FileCheck");
                Assert.Equal("game two", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
                Assert.Equal("pak two", File.ReadAllText(repo.Installed("Data\\a.pak")));
                // The last event must be completed, so the check may not end in a stop or an
                // error.
                Assert.Equal(UpdaterStatus.completed, seen.Last().Status);
            }
        }

        [Fact]
        public void LanguageQuestionDuringFileCheckLeavesItAFileCheck()
        {
            using (var repo = new TestRepository())
            {
                var v2 = new[] { new RepoFile("Bin\\Game.dll", "game two"), new RepoFile("Lang\\en.pak", "english") };
                repo.AddVersion(2, v2);
                repo.Install(2, v2); // installed before the language was recorded
                // Selects en-US while the installed version info has no LanguagePackage entry.
                var game = WithLanguages(repo.NewGame(2), "en-US");
                var updater = new US4GameUpdater(game);
                var asked = new List<bool>();
                updater.StatusChanged += (s, e) =>
                {
                    // The Count check asks only once, at the first FileCheck/Preparing event, even
                    // if that status is raised again.
                    if (e.Status == UpdaterStatus.FileCheck && e.SubStatus == UpdaterSubStatus.Preparing && asked.Count == 0)
                    {
                        // NeedsLanguagePackageUpdateAsync returns a plain bool here, so the answer
                        // is recorded synchronously inside the handler.
                        asked.Add(updater.NeedsLanguagePackageUpdateAsync());
                    }
                };

                var seen = TestRepository.Run(updater, updater.FileCheckGameAsync);

                // Asked during a file check, the answer is false, so the check does not turn into
                // a language update.
                Assert.Equal(new[] { false }, asked);
                Assert.DoesNotContain(seen, x => x.Status == UpdaterStatus.Update);
                // After the file check, the version info records the selected language even though
                // it was missing before.
                Assert.Equal("en-US", repo.VersionInfo("LanguagePackage"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StopDuringDownloadIsReportedAndTheUpdateThenCompletes(bool pause)
        {
            using (var repo = new TestRepository())
            {
                // 256 KiB of data from a fixed seed (5), so the download runs long enough to
                // report progress and the bytes come out the same on every run for the final
                // comparison.
                var big = new byte[256 * 1024];
                new Random(5).NextBytes(big);
                repo.AddVersion(1, new RepoFile("Data\\Big.pak", big));
                var updater = new US4GameUpdater(repo.NewGame(1));
                var stopped = false;
                updater.ProgressChanged += (s, e) =>
                {
                    // The flag makes sure the stop is requested only once, at the first progress
                    // report that has received bytes while transferring.
                    if (!stopped && e.CurrentDownloadSize > 0 && updater.SubStatus == UpdaterSubStatus.Transfering)
                    {
                        stopped = true;
                        (pause ? updater.PauseCurrentActionAsync() : updater.CancelCurrentActionAsync()).Wait();
                    }
                };
                // Run's stop condition below waits for this substatus, or for completion if the
                // stop was missed.
                var expected = pause ? UpdaterSubStatus.Pause : UpdaterSubStatus.Cancel;

                var seen = TestRepository.Run(updater, updater.UpdateGameAsync, x => x.SubStatus == expected || x.Status == UpdaterStatus.completed);
                // The last event must be the stop itself and not completed.
                Assert.Equal(expected, seen.Last().SubStatus);
                // A download stopped partway has not yet placed the file in the install folder.
                Assert.False(File.Exists(repo.Installed("Data\\Big.pak")));

                // A pause is continued with ResumeCurrentActionAsync and a cancel with a fresh
                // UpdateGameAsync. The cast gives the conditional operator one delegate type for
                // its two method groups.
                TestRepository.Run(updater, pause ? (Func<Task>)updater.ResumeCurrentActionAsync : updater.UpdateGameAsync);
                Assert.Equal(big, File.ReadAllBytes(repo.Installed("Data\\Big.pak")));
            }
        }

        [Fact]
        public void CancelWhileTheUpdateLooksUpItsMapIsReportedAndNothingStarts()
        {
            using (var repo = new TestRepository())
            {
                // A repository that holds the first request until the cancel is in, answers it
                // with 404, and then is gone.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var game = repo.NewGame(1);
                game.RepositoryUrl = $"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
                var updater = new US4GameUpdater(game);

                var seen = TestRepository.Run(updater, async () =>
                {
                    // Task.Run starts the update off this thread, so this thread can accept its
                    // connection and hold the request.
                    var update = Task.Run(updater.UpdateGameAsync);
                    using (var client = listener.AcceptTcpClient())
                    {
                        // The cancel is fully in before the held request gets any answer.
                        await updater.CancelCurrentActionAsync();
                        var reader = new StreamReader(client.GetStream());
                        // Reads request lines up to the blank line that ends the HTTP headers.
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }

                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(reply, 0, reply.Length);
                    }

                    // Stopping the listener refuses any later request, so the update cannot get
                    // further by retrying.
                    listener.Stop();
                    await update;
                }, x => x.SubStatus == UpdaterSubStatus.Cancel || x.SubStatus == UpdaterSubStatus.Error);

                Assert.Equal(UpdaterSubStatus.Cancel, seen.Last().SubStatus);
                Assert.DoesNotContain(seen, x => x.SubStatus == UpdaterSubStatus.Preparing);
            }
        }

        [Fact]
        public void LanguageSwitchDownloadsOnlyTheSelectedPackage()
        {
            using (var repo = new TestRepository())
            {
                var v2 = new[] { new RepoFile("Bin\\Game.dll", "game two"), new RepoFile("Lang\\ko.pak", "korean"), new RepoFile("Lang\\en.pak", "english"), new RepoFile("Lang\\zh.pak", "chinese") };
                repo.AddVersion(2, v2);
                // Only the first two files (Game.dll and ko.pak) are installed, with version info
                // that records ko-KR as the language package.
                repo.Install(2, v2.Take(2).ToArray(), "LanguagePackage=ko-KR\n");
                var updater = new US4GameUpdater(WithLanguages(repo.NewGame(2), "en-US"));

                // The recorded ko-KR differs from the selected en-US, so an update is needed
                // before anything runs.
                Assert.True(updater.NeedsLanguagePackageUpdateAsync());
                var seen = TestRepository.Run(updater, updater.UpdateGameAsync);

                Assert.Contains(seen, x => x.Properties.TryGetValue("UpdateMode", out var mode) && mode == "LanguageUpdate");
                Assert.Equal("english", File.ReadAllText(repo.Installed("Lang\\en.pak")));
                // Only the selected package is fetched: zh.pak stays absent even though version 2
                // publishes it.
                Assert.False(File.Exists(repo.Installed("Lang\\zh.pak")));
                Assert.Equal("en-US", repo.VersionInfo("LanguagePackage"));
                // Once en-US is recorded, the same question answers false.
                Assert.False(updater.NeedsLanguagePackageUpdateAsync());
            }
        }

        /// <summary>
        /// The language package map as the game information gives it, with <paramref name="selected"/> chosen.
        /// </summary>
        internal static Gaffeine.Data.Models.Games.Game WithLanguages(Gaffeine.Data.Models.Games.Game game, string selected)
        {
            // Maps each code to a path built from its first two letters, for example "en-US" to
            // "Lang/en.pak". That path matches the Lang\en.pak file the tests publish, apart from
            // the separator.
            game.MapInfo[GameInfoKind.LanguagePakInfo] = new[] { "ko-KR", "en-US", "zh-CN" }
                .Select(code => new KeyValuePair<string, string>(code, $"Lang/{code.Substring(0, 2)}.pak")).ToList();
            // First throws if the code is not among the application's languages, so callers must
            // pass one of them.
            game.SelectedLanguage = new GameLanguage(AppLanguages.GetAllLanguages().First(x => x.Code == selected));
            return game;
        }
    }
}
