/*
 * These tests run the L1 updater against plain files in a fresh temp game folder. The fixture
 * records each StatusChanged event as a "Status/SubStatus" string and each Progress property
 * change as a float, and the assertions compare those whole sequences. xUnit creates a new
 * instance for each test, so every test gets its own folder and GameId, and Dispose deletes the
 * folder afterwards. Files are staged under patch/ for updates and under backup/ for recovery.
 * Every updater call is wrapped in Bounded, so a run that hangs fails after 30 s instead of
 * blocking the test host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gaffeine.Data;
using Gaffeine.Data.Models.Games;
using GameUpdateService.Updaters.Lineage1;
using GameUpdateService.Updaters.Lineage1.Exceptions;
using Xunit;

namespace GameUpdateService.Tests
{
    /// <summary>
    /// The L1 updater driving the patch module's stand-in on files in a temp game folder.
    /// </summary>
    public class L1UpdateTests : IDisposable
    {
        /// <summary>
        /// Shared limit for Bounded and for the blocking wait inside OneRunRunsAtATime's handler.
        /// </summary>
        private static readonly TimeSpan _Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A Guid suffix keeps each test instance's folder apart from the others and from earlier
        /// runs.
        /// </summary>
        private readonly string _GamePath = Path.Combine(Path.GetTempPath(), "L1UpdateTests_" + Guid.NewGuid().ToString("N"));

        private readonly L1GameUpdater _Updater;

        private readonly List<string> _Statuses = new List<string>();

        private readonly List<float> _Progress = new List<float>();

        public L1UpdateTests()
        {
            Directory.CreateDirectory(_GamePath);
            var game = new Game { GameId = "L1_" + Guid.NewGuid().ToString("N"), InstallPath = _GamePath };
            _Updater = new L1GameUpdater(game) { ServiceNetwork = "Test" };
            // Strings such as "Update/Transfering" are compared in order, so every status raised
            // counts, repeats included.
            _Updater.StatusChanged += (sender, e) => _Statuses.Add($"{e.Status}/{e.SubStatus}");
            _Updater.PropertyChanged += (sender, e) =>
            {
                // Only Progress changes are kept, in the order they were raised.
                if (e.PropertyName == nameof(_Updater.Progress)) _Progress.Add(_Updater.Progress);
            };
        }

        public void Dispose()
        {
            Directory.Delete(_GamePath, true);
        }

        /// <summary>
        /// The path is relative to the game folder. Parent folders are created first, so nested
        /// paths such as "patch/data/text.pak" can be written.
        /// </summary>
        private void WriteFile(string path, string text)
        {
            path = Path.Combine(_GamePath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string ReadFile(string path)
        {
            return File.ReadAllText(Path.Combine(_GamePath, path));
        }

        /// <summary>
        /// Task.WhenAny never throws and returns whichever task ends first, so Assert.Same fails
        /// when the delay wins. The second await then rethrows any exception from the task itself.
        /// </summary>
        private static async Task Bounded(Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(_Timeout)));
            await task;
        }

        [Fact]
        public async Task UpdateDownloadsThenPacksAndCompletes()
        {
            WriteFile("patch/L1.exe", "new exe");
            WriteFile("patch/data/text.pak", "new text");
            // An installed file with old content, which the patched copy must replace.
            WriteFile("data/text.pak", "old text");

            await Bounded(_Updater.UpdateGameAsync());

            Assert.Equal("new exe", ReadFile("L1.exe"));
            Assert.Equal("new text", ReadFile("data/text.pak"));
            // Every file under patch/ has been moved out, none copied.
            Assert.Empty(Directory.GetFiles(Path.Combine(_GamePath, "patch"), "*", SearchOption.AllDirectories));
            // One line per patched file: two files give two lines.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(_GamePath, "packed.txt")).Length);
            Assert.Equal(new[] { "Update/Transfering", "Update/Installing", "Update/InstallationComplete", "completed/None" }, _Statuses);
            // The run counts its two downloads and two packings up to 100%; completion resets Progress.
            Assert.Equal(new float[] { 25, 50, 75, 100, 0 }, _Progress);
        }

        [Fact]
        public async Task FileCheckRestoresExecutablesThenPacks()
        {
            // Both executables are in backup/, while the game folder has a broken L1.exe and no
            // L1.dll at all.
            WriteFile("backup/L1.exe", "good exe");
            WriteFile("backup/L1.dll", "good dll");
            WriteFile("L1.exe", "broken exe");

            await Bounded(_Updater.FileCheckGameAsync());

            Assert.Equal("good exe", ReadFile("L1.exe"));
            Assert.Equal("good dll", ReadFile("L1.dll"));
            // The check reports FileCheck first, and the restore then runs under the Recover
            // status.
            Assert.Equal(new[] { "FileCheck/None", "Recover/Transfering", "Recover/Installing", "Recover/InstallationComplete", "completed/None" }, _Statuses);
        }

        [Fact]
        public async Task CancelDuringDownloadEndsTheRunCanceled()
        {
            WriteFile("patch/a.bin", "a");
            WriteFile("patch/b.bin", "b");
            Task cancel = null;
            _Updater.StatusChanged += (sender, e) =>
            {
                // The cancel starts from inside the Transfering status event, while the download
                // is under way; the null check makes it fire once.
                if (e.SubStatus == UpdaterSubStatus.Transfering && cancel == null) cancel = _Updater.CancelCurrentActionAsync();
            };

            // ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Bounded(_Updater.UpdateGameAsync()));
            // The cancel call's own task must finish as well, not just the run it ended.
            await Bounded(cancel);

            Assert.False(File.Exists(Path.Combine(_GamePath, "a.bin")));
            // No packing happened after the cancel.
            Assert.False(File.Exists(Path.Combine(_GamePath, "packed.txt")));
            Assert.Equal("None/Cancel", _Statuses.Last());
        }

        [Fact]
        public async Task ResumeGoesOnWithAPausedUpdateFromTheFilesThatRemain()
        {
            WriteFile("patch/a.bin", "a");
            WriteFile("patch/b.bin", "b");
            WriteFile("patch/c.bin", "c");
            var counts = new List<string>();
            Task pause = null;
            // The count is recorded before the pause check, so the first event (0/6) both is
            // recorded and triggers the pause.
            _Updater.ProgressChanged += (sender, e) =>
            {
                counts.Add($"{e.CurrentDownloadSize}/{e.DownloadTotalSize}");
                if (pause == null) pause = _Updater.PauseCurrentActionAsync();
            };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Bounded(_Updater.UpdateGameAsync()));
            await Bounded(pause);
            Assert.Equal("Update/Pause", _Statuses.Last());
            // Past the controller's refresh interval, the resume counts again what remains.
            await Task.Delay(L1UpdateProgressController.RefreshInterval + 100);

            await Bounded(_Updater.ResumeCurrentActionAsync());

            Assert.Equal(new[] { "a", "b", "c" }, new[] { "a.bin", "b.bin", "c.bin" }.Select(ReadFile));
            Assert.Equal(3, File.ReadAllLines(Path.Combine(_GamePath, "packed.txt")).Length);
            // Six steps for three files, as in the first test's two steps per file. The pause came
            // at 0/6 and the resume reports 1/6 to 6/6, so the total stays 6 and no step is
            // counted twice.
            Assert.Equal(new[] { "0/6", "1/6", "2/6", "3/6", "4/6", "5/6", "6/6" }, counts);
            Assert.Equal("completed/None", _Statuses.Last());
        }

        [Fact]
        public async Task CancelOfAPausedRunReportsCancel()
        {
            WriteFile("backup/L1.exe", "good exe");
            Task pause = null;
            _Updater.StatusChanged += (sender, e) =>
            {
                // The pause is raised from the restore's Transfering event, during
                // FileCheckGameAsync's Recover phase.
                if (e.SubStatus == UpdaterSubStatus.Transfering && pause == null) pause = _Updater.PauseCurrentActionAsync();
            };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Bounded(_Updater.FileCheckGameAsync()));
            await Bounded(pause);
            Assert.Equal("Recover/Pause", _Statuses.Last());

            // Cancelling a run that is already paused must still finish, with no run in flight.
            await Bounded(_Updater.CancelCurrentActionAsync());

            // The last two statuses must be exactly Canceling and then Cancel.
            Assert.Equal(new[] { "None/Canceling", "None/Cancel" }, _Statuses.Skip(_Statuses.Count - 2));
            // The backup copy never reached the game folder.
            Assert.False(File.Exists(Path.Combine(_GamePath, "L1.exe")));
        }

        [Fact]
        public async Task OneRunRunsAtATime()
        {
            WriteFile("patch/a.bin", "a");
            Task second = null;
            _Updater.StatusChanged += (sender, e) =>
            {
                // Reacts only to the first Transfering event; later ones and the second run's own
                // events pass through.
                if (e.SubStatus != UpdaterSubStatus.Transfering || second != null) return;
                // Held here, the first run is still downloading while the second one starts.
                second = _Updater.UpdateGameAsync();
                // This blocks the first run inside its event handler while the second call starts,
                // so the second call sees a run in progress. It must fail quickly rather than wait
                // for the first run, or this wait runs for the whole timeout.
                Task.WaitAny(new[] { second }, _Timeout);
            };

            await Bounded(_Updater.UpdateGameAsync());

            // Only the second call fails; the first run still installs a.bin and completes.
            await Assert.ThrowsAsync<L1AlreadyUpdateStartedException>(() => Bounded(second));
            Assert.Equal("a", ReadFile("a.bin"));
            Assert.Equal("completed/None", _Statuses.Last());
        }
    }
}
