/*
 * These are end-to-end tests of US4GameUpdater against a TestRepository. Each test writes one or
 * more versions to the repository, optionally installs an earlier version, configures the Game,
 * runs UpdateGameAsync through TestRepository.Run, and checks installed files, VersionInfo keys
 * and the statuses seen. Between them they cover a fresh direct install, a sequential delta
 * update, falling back to direct, recovery from a stale delta, a damaged archive, a level update,
 * and packages fetched ahead for a forward version.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Xunit;

namespace GameUpdateService.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void DirectUpdateInstallsVersionFromNothing()
        {
            using (var repo = new TestRepository())
            {
                // Mixed separators on purpose: repo.Installed normalizes both forms.
                var files = new[] { new RepoFile("Bin\\Game.dll", "game v3"), new RepoFile("Data/a.pak", "data v3") };
                repo.AddVersion(3, files);
                var updater = new US4GameUpdater(repo.NewGame(3));

                // The method group serves as Run's Func<Task>; Run fails the test on any reported
                // error.
                var seen = TestRepository.Run(updater, updater.UpdateGameAsync);

                Assert.Equal(UpdaterStatus.completed, seen.Last().Status);
                Assert.Equal("game v3", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
                Assert.Equal("data v3", File.ReadAllText(repo.Installed("Data\\a.pak")));
                Assert.Equal("3", repo.VersionInfo("GlobalVersion"));
                Assert.True(File.Exists(Path.Combine(repo.InstallPath, $"FileInfoMap_{repo.GameId}.dat")));
                // The $Patch$ working folder is gone once the update completes.
                Assert.False(Directory.Exists(Path.Combine(repo.InstallPath, "$Patch$")));
            }
        }

        [Fact]
        public void SequentialUpdatePatchesByDeltaAndDeletesRemovedFile()
        {
            using (var repo = new TestRepository())
            {
                // Old.txt exists only in version 1, so version 2's map no longer lists it.
                var v1 = new[] { new RepoFile("Bin\\Game.dll", "game version one"), new RepoFile("Old.txt", "removed in v2") };
                repo.AddVersion(1, v1);
                // Version 2 carries Game.dll as a delta from version 1's exact content.
                repo.AddVersion(2, new RepoFile("Bin\\Game.dll", "game version two") { DeltaFrom = "game version one" });
                repo.Install(1, v1);
                // An earlier cut-off check left its temp map archive behind.
                File.WriteAllText(Path.Combine(repo.InstallPath, $"FileInfoMap_Temp_{repo.GameId}.dat.zip"), "left over");
                var game = repo.NewGame(2);
                game.MultiVersionUpdateMode = 1;
                // One version behind with mode 1 and threshold 5, this is expected to run as
                // Sequential.
                game.SequentialUpdateThreshold = 5;
                var updater = new US4GameUpdater(game);

                var seen = TestRepository.Run(updater, updater.UpdateGameAsync);

                // The mode is read from the Properties of the status events.
                Assert.Contains(seen, x => x.Properties.TryGetValue("UpdateMode", out var mode) && mode == "Sequential");
                Assert.Equal("game version two", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
                // A file absent from the new version's map is deleted from the installed game.
                Assert.False(File.Exists(repo.Installed("Old.txt")));
                Assert.Equal("2", repo.VersionInfo("GlobalVersion"));
            }
        }

        [Theory]
        [InlineData(false, 5)] // the local map is not the repository's map of the installed version
        [InlineData(true, 0)]  // more versions behind than the sequential threshold
        public void UpdateFallsBackToDirectWhenSequentialDoesNotApply(bool localMapMatches, int sequentialThreshold)
        {
            using (var repo = new TestRepository())
            {
                var v1 = new[] { new RepoFile("Bin\\Game.dll", "game version one") };
                repo.AddVersion(1, v1);
                repo.AddVersion(2, new RepoFile("Bin\\Game.dll", "game version two") { DeltaFrom = "game version one" });
                repo.Install(1, v1);
                if (!localMapMatches)
                {
                    // An extra line makes the local map differ from the repository's version 1
                    // map.
                    File.AppendAllText(Path.Combine(repo.InstallPath, $"FileInfoMap_{repo.GameId}.dat"), "Other.txt\t1\tAB\t1\n");
                }

                // With a language package map too: a new version is not left to the language update.
                var game = FileCheckTests.WithLanguages(repo.NewGame(2), "en-US");
                game.MultiVersionUpdateMode = 1;
                game.SequentialUpdateThreshold = sequentialThreshold;
                var updater = new US4GameUpdater(game);

                var seen = TestRepository.Run(updater, updater.UpdateGameAsync);

                // In both cases the run reports Direct and still installs version 2's content.
                Assert.Contains(seen, x => x.Properties.TryGetValue("UpdateMode", out var mode) && mode == "Direct");
                Assert.Equal("game version two", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
            }
        }

        [Fact]
        public void DeltaResultWithWrongHashGoesToRecovery()
        {
            using (var repo = new TestRepository())
            {
                var v1 = new[] { new RepoFile("Bin\\Game.dll", "game version one") };
                repo.AddVersion(1, v1);
                // The repository's delta is stale: it gives another, longer file than the map says.
                repo.AddVersion(2, new RepoFile("Bin\\Game.dll", "game version two") { DeltaFrom = "game version one", DeltaTo = "game version two, stale build" });
                repo.Install(1, v1);
                var game = repo.NewGame(2);
                game.MultiVersionUpdateMode = 1;
                game.SequentialUpdateThreshold = 5;
                var updater = new US4GameUpdater(game);

                var seen = TestRepository.Run(updater, updater.UpdateGameAsync);

                // The wrong delta result sends the run into Recover, which still ends with the
                // right content.
                Assert.Contains(seen, x => x.Status == UpdaterStatus.Recover);
                Assert.Equal("game version two", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
            }
        }

        [Fact]
        public void DamagedArchiveEndsInAnErrorAndKeepsTheInstalledFile()
        {
            using (var repo = new TestRepository())
            {
                var v1 = new[] { new RepoFile("Bin\\Game.dll", "game version one") };
                repo.AddVersion(1, v1);
                repo.AddVersion(2, new RepoFile("Bin\\Game.dll", "game version two"));
                repo.Install(1, v1);
                var zip = Path.Combine(repo.PatchFolder(2), "Bin/Game.dll.zip");
                // Keeps only the first 20 bytes of the compressed archive, so it can no longer be
                // decompressed.
                File.WriteAllBytes(zip, File.ReadAllBytes(zip).Take(20).ToArray());
                var updater = new US4GameUpdater(repo.NewGame(2));
                var errors = new List<string>();

                // Passing a list lets the run end in an error without failing the test.
                var seen = TestRepository.Run(updater, updater.UpdateGameAsync, errors: errors);

                Assert.Equal(UpdaterSubStatus.Error, seen.Last().SubStatus);
                // The error list holds code 19 with a detail beginning "DC_".
                Assert.Contains(errors, x => x.StartsWith("19 DC_"));
                // The failed update leaves version 1's file in place.
                Assert.Equal("game version one", File.ReadAllText(repo.Installed("Bin\\Game.dll")));
            }
        }

        [Fact]
        public void LevelUpdateAllowsStartingTheGameAfterLevelOne()
        {
            using (var repo = new TestRepository())
            {
                // Game.dll belongs to level 1 and Big.pak to level 2.
                repo.AddVersion(4, new RepoFile("Bin\\Game.dll", "level one", 1), new RepoFile("Data\\Big.pak", "level two", 2));
                var game = repo.NewGame(4);
                // The level update is turned on with a total of two levels.
                game.MapAttribute[GameInfoKind.LevelUpdateInfo] = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("use", "on"),
                    new KeyValuePair<string, string>("total", "2")
                };
                var updater = new US4GameUpdater(game);
                var playable = new List<bool[]>();
                var indicatorShown = false;
                updater.CommonEvent += (s, e) =>
                {
                    if (e.What == CommonParameterType.UsingLevelUpdaterPercentage)
                    {
                        // Captures whether the indicator is shown at the moment the percentage
                        // event arrives.
                        indicatorShown = updater.ShowProgressIndicator;
                    }

                    if (e.What == CommonParameterType.UpdaterSubStatus)
                    {
                        // Each substatus event snapshots whether the game can start, whether the
                        // level 1 file exists and whether the level 2 file exists.
                        playable.Add(new[] { updater.CanStartGame, File.Exists(repo.Installed("Bin\\Game.dll")), File.Exists(repo.Installed("Data\\Big.pak")) });
                    }
                };

                TestRepository.Run(updater, updater.UpdateGameAsync);

                // Playable once level 1 is in, before level 2 arrives.
                Assert.True(indicatorShown);
                Assert.Equal(new[] { true, true, false }, playable.First());
                Assert.Equal("level two", File.ReadAllText(repo.Installed("Data\\Big.pak")));
                // The local level recorded after the run is the last level, 2.
                Assert.Equal("2", repo.VersionInfo("LocalLevel"));
            }
        }

        [Fact]
        public void SeparateUpdateFetchesForwardVersionPartsThatTheNextUpdateUses()
        {
            using (var repo = new TestRepository())
            {
                var v1 = new[] { new RepoFile("Bin\\Game.dll", "game") };
                repo.AddVersion(1, v1);
                // Version 2 keeps Game.dll, splits Core.pak into two parts (.z01, .z02) and marks
                // Extra.pak as Separate.
                repo.AddVersion(2, v1[0], new RepoFile("Data\\Core.pak", "core package of version two") { Type = "Core", Parts = 2 }, new RepoFile("Data\\Extra.pak", "extra") { Type = "Separate" });
                repo.Install(1, v1);
                var game = repo.NewGame(1);
                // The game stays at version 1 with DownloadIndex 3 and ForwardVersion 2 set.
                game.DownloadIndex = 3;
                game.VersionInfoForward.ForwardVersion = 2;
                var updater = new US4GameUpdater(game);

                TestRepository.Run(updater, updater.UpdateGameAsync);

                // The run writes the DownloadIndex into VersionInfo.
                Assert.Equal("3", repo.VersionInfo("DownloadIndex"));
                foreach (var name in new[] { "Data/Core.pak.z01", "Data/Core.pak.z02", "Data/Extra.pak.zip" })
                {
                    // Each piece must already be in $Patch$/2/Patch. It is then deleted from the
                    // repository, so the next update can only use the local copy.
                    Assert.True(File.Exists(Path.Combine(repo.InstallPath, "$Patch$/2/Patch", name)), name);
                    File.Delete(Path.Combine(repo.PatchFolder(2), name));
                }

                // Version 2 is released (no forward version yet): its update takes the packages already downloaded.
                game.GlobalVersion = 2;
                // DownloadIndex is reset for the second run on the same updater.
                game.DownloadIndex = 0;
                TestRepository.Run(updater, updater.UpdateGameAsync);

                // Core.pak is rebuilt from its two downloaded parts.
                Assert.Equal("core package of version two", File.ReadAllText(repo.Installed("Data\\Core.pak")));
                Assert.Equal("extra", File.ReadAllText(repo.Installed("Data\\Extra.pak")));
            }
        }
    }
}
