/*
 * These tests run MockUpdater on a dedicated thread with a dispatcher, the way the launcher runs
 * it on its UI thread. UiThread creates the updater on that thread and installs a synchronization
 * context that posts awaits back to the dispatcher. It records statuses and common events under
 * locks, because the events are raised on the UI thread while the test thread reads them. Tests
 * start commands with Run and then poll with WaitFor or sleep for fixed times, so their timings
 * follow the mock's step and tick lengths. Dispose resets the updater on the UI thread, shuts the
 * dispatcher down and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Gaffeine.Data;
using Gaffeine.Data.Models;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Mocks;
using Xunit;

namespace GameUpdateService.Tests
{
    public class MockUpdaterTests
    {
        /// <summary>
        /// The launcher's UI thread: it creates the updater and runs Dispatcher.Run, and its awaits
        /// come back to it (Mono's DispatcherSynchronizationContext is not implemented, so a small
        /// context posts them to the dispatcher).
        /// </summary>
        private sealed class UiThread : IDisposable
        {
            /// <summary>
            /// Post queues each continuation on the dispatcher at Normal priority. After Close,
            /// further posts are dropped instead of being queued to a dispatcher that is shutting
            /// down.
            /// </summary>
            private sealed class PostToDispatcher : SynchronizationContext
            {
                private readonly Dispatcher _Dispatcher;
                private bool _Closed;

                public PostToDispatcher(Dispatcher dispatcher) => _Dispatcher = dispatcher;

                public override void Post(SendOrPostCallback callback, object state)
                {
                    // The lock makes the closed check and the queueing one step with Close, so
                    // nothing can be queued after the shutdown item.
                    lock (this)
                        if (!_Closed)
                            _Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => callback(state)));
                }

                /// <summary>
                /// Runs <paramref name="last"/> and shuts the dispatcher down on its own thread (Mono
                /// only acts on InvokeShutdown after a queued operation, and allows one Dispatcher.Run
                /// at a time); awaits still pending afterwards are dropped.
                /// </summary>
                public void Close(Action last)
                {
                    lock (this)
                    {
                        _Closed = true;
                        // Send is the highest dispatcher priority, so the final action and the
                        // shutdown run ahead of Normal posts that are already queued.
                        _Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => { last(); _Dispatcher.InvokeShutdown(); }));
                    }
                }
            }

            private readonly Thread _Thread;
            /// <summary>
            /// Guarded by its own lock: the UI thread appends while the test thread takes
            /// snapshots.
            /// </summary>
            private readonly List<(UpdaterStatus Status, UpdaterSubStatus SubStatus)> _Statuses = new List<(UpdaterStatus, UpdaterSubStatus)>();
            private Dispatcher _Dispatcher;
            private PostToDispatcher _Context;

            public MockUpdater Updater { get; private set; }

            public List<CommonParameterType> CommonEvents { get; } = new List<CommonParameterType>();

            /// <summary>
            /// Dispatcher.CurrentDispatcher creates the thread's dispatcher. The updater is built
            /// on that thread after the context is set, so its awaits and handlers belong to that
            /// thread. The constructor returns only once ready is signalled, within 10 s.
            /// </summary>
            public UiThread(string gameId)
            {
                // A unique registry root per instance keeps each test's stored game state apart.
                var game = new Game { GameId = gameId, ServiceRegion = new ServiceRegion { RegistryRoot = UniqueRegistryRoot() } };
                var ready = new ManualResetEventSlim();
                _Thread = new Thread(() =>
                {
                    _Dispatcher = Dispatcher.CurrentDispatcher;
                    _Context = new PostToDispatcher(_Dispatcher);
                    SynchronizationContext.SetSynchronizationContext(_Context);
                    Updater = new MockUpdater(game);
                    Updater.StatusChanged += (s, e) => { lock (_Statuses) _Statuses.Add((e.Status, e.SubStatus)); };
                    Updater.CommonEvent += (s, e) => { lock (CommonEvents) CommonEvents.Add(e.What); };
                    // Set before Dispatcher.Run, because Run returns only after shutdown.
                    ready.Set();
                    Dispatcher.Run();
                }) { IsBackground = true };
                _Thread.Start();
                Assert.True(ready.Wait(TimeSpan.FromSeconds(10)));
            }

            public List<(UpdaterStatus Status, UpdaterSubStatus SubStatus)> Statuses
            {
                // Returns a copy taken under the lock, so callers can search it while new statuses
                // arrive.
                get { lock (_Statuses) return _Statuses.ToList(); }
            }

            /// <summary>
            /// Starts <paramref name="work"/> on the UI thread, as the launcher's commands do.
            /// </summary>
            public void Run(Func<MockUpdater, Task> work) =>
                _Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => work(Updater)));

            /// <summary>
            /// Polls snapshots until the pair appears anywhere in the history, not only as the
            /// latest status; on timeout the message lists every status seen.
            /// </summary>
            public void WaitFor(UpdaterStatus status, UpdaterSubStatus subStatus, int seconds) =>
                Assert.True(SpinWait.SpinUntil(() => Statuses.Contains((status, subStatus)), TimeSpan.FromSeconds(seconds)),
                    $"no {status}/{subStatus} in {seconds} s; saw: {string.Join(", ", Statuses)}");

            /// <summary>
            /// The work posted by Run is not awaited, so a run still in progress ends here when the
            /// dispatcher shuts down.
            /// </summary>
            public void Dispose()
            {
                // ResetStatus stops the timer, whose ticks a shut dispatcher could not take.
                _Context.Close(Updater.ResetStatus);
                // Fails if the dispatcher thread has not ended within 5 s of the shutdown.
                Assert.True(_Thread.Join(TimeSpan.FromSeconds(5)));
            }
        }

        /// <summary>
        /// A fresh subkey path per call, so no two updaters share registry values.
        /// </summary>
        private static string UniqueRegistryRoot() => "Software\\MockUpdaterTests\\" + Guid.NewGuid().ToString("N");

        [Fact]
        public void InstallRunsThroughTheDownloadAndTheInstallerIntoAnUpdateCycle()
        {
            using (var ui = new UiThread("MockInstall_" + Guid.NewGuid().ToString("N")))
            {
                ui.Run(updater => updater.RunGameWorkAsync(UpdaterStatus.InstallGame));

                // About 31 s: five half-second steps, 20 one-second ticks, the 5 s decompress and the installer.
                ui.WaitFor(UpdaterStatus.UpdateGame, UpdaterSubStatus.Standby, 45);

                var seen = ui.Statuses;
                // Collapses consecutive repeats: [A, A, B, B, A] becomes [A, B, A], so repeated
                // tick statuses count once while real returns to a state still show.
                var steps = seen.Where((s, i) => i == 0 || s != seen[i - 1]).ToList();
                Assert.Equal(new[]
                {
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.Standby),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.PrepareInstall),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.PrepareUpdate),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.PreProcessing),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.Download),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.DownloadPractically),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.Decompress),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.StandbyRunApp),
                    (UpdaterStatus.InstallGame, UpdaterSubStatus.CompleteRunApp),
                    (UpdaterStatus.UpdateGame, UpdaterSubStatus.Standby)
                }, steps);
                Assert.Equal(100f, ui.Updater.Progress);
                // After the run the installer is no longer running and the indicator is hidden.
                Assert.False(ui.Updater.IsInstallerRunning);
                Assert.False(ui.Updater.ShowProgressIndicator);
                // Exactly one common event is raised during the whole install.
                Assert.Equal(CommonParameterType.GetAddtionalInformationAfterGameStart, Assert.Single(ui.CommonEvents));
            }
        }

        [Fact]
        public void PauseDuringTheDownloadReportsPauseAndStopsTheTicks()
        {
            using (var ui = new UiThread("MockPause_" + Guid.NewGuid().ToString("N")))
            {
                ui.Run(updater => updater.InstallGameAsync());
                // DownloadPractically is the phase whose timer ticks move the progress.
                ui.WaitFor(UpdaterStatus.InstallGame, UpdaterSubStatus.DownloadPractically, 10);

                ui.Run(updater => updater.PauseCurrentActionAsync());
                ui.WaitFor(UpdaterStatus.InstallGame, UpdaterSubStatus.Pause, 5);
                int statusCount = ui.Statuses.Count;
                float progress = ui.Updater.Progress;
                // The pause must land mid-download, with progress strictly away from both ends.
                Assert.InRange(progress, 5f, 95f);

                // Two and a half tick periods: a running timer would move the state and the progress.
                Thread.Sleep(2500);
                // The status history did not grow while paused.
                Assert.Equal(statusCount, ui.Statuses.Count);
                Assert.Equal(UpdaterSubStatus.Pause, ui.Updater.SubStatus);
                Assert.Equal(progress, ui.Updater.Progress);
            }
        }

        [Theory]
        [InlineData(UpdaterSubStatus.Pause)]
        [InlineData(UpdaterSubStatus.CancelCurrentAction)]
        public void PauseOrCancelDuringTheLevelPauseOfAnUpdateStopsTheDownload(UpdaterSubStatus expected)
        {
            // Each InlineData value runs this body once, with its own UiThread and GameId.
            using (var ui = new UiThread("MockAion_" + Guid.NewGuid().ToString("N")))
            {
                ui.Run(updater => updater.UpdateGameAsync());

                // About 26 s: four 5 s steps, the ticks up to level 1 and the level pause's first half second.
                ui.WaitFor(UpdaterStatus.UpdateGame, UpdaterSubStatus.AddtionalProcessing, 40);
                // The same posted command chooses pause or cancel from the theory's value.
                ui.Run(updater => expected == UpdaterSubStatus.Pause ? updater.PauseCurrentActionAsync() : updater.CancelCurrentActionAsync());

                // Past the level pause's five seconds: a restarted timer would be back in DownloadPractically.
                Thread.Sleep(7000);
                // The requested substatus must still hold after the level pause's five seconds.
                Assert.Equal(expected, ui.Updater.SubStatus);
            }
        }

        /// <summary>
        /// No UiThread is used here: the check is awaited directly on the test thread.
        /// </summary>
        [Fact]
        public async Task CheckUpdateAnswersByGameIdInStandby()
        {
            var listed = new MockUpdater(new Game { GameId = "BNS", ServiceRegion = new ServiceRegion { RegistryRoot = UniqueRegistryRoot() } });
            // The GameId "BNS" is answered with NeedInstallNewOldPatch, a 10 MiB (10485760-byte)
            // pre-install size and no game start.
            Assert.Equal(GameUpdateStatus.NeedInstallNewOldPatch, await listed.CheckUpdateAsync());
            Assert.Equal(10 * 1024 * 1024, listed.FileSizeBeforeInstallation);
            Assert.False(listed.CanStartGame);

            var unlisted = new MockUpdater(new Game { GameId = "MockCheck_" + Guid.NewGuid().ToString("N"), ServiceRegion = new ServiceRegion { RegistryRoot = UniqueRegistryRoot() } });
            // Any other id in Standby is answered with Update and allows starting the game.
            Assert.Equal(GameUpdateStatus.Update, await unlisted.CheckUpdateAsync());
            Assert.True(unlisted.CanStartGame);
        }
    }
}
