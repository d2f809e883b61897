/*
 * Builds a Game from the command line, loads its update data through US4GameInfoStream, then picks
 * an L1 or US4 updater and runs one command on it; the mock command instead runs MockUpdater on a
 * Dispatcher. Subscribe's handlers print every updater event and, along with a continuation on a
 * faulted job, are the only code that sets the shared _Done event and _ExitCode. Main blocks on
 * _Done and returns _ExitCode. A background thread forwards pause, resume and cancel lines from
 * standard input to the updater, marshalled onto the dispatcher when one is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Gaffeine.Controls.Enums;
using Gaffeine.Data;
using Gaffeine.Data.AppLanguages;
using Gaffeine.Data.Models.Games;
using GameUpdateService;
using GameUpdateService.Mocks;
using GameUpdateService.Updaters;

namespace Launcher
{
    /// <summary>
    /// Does the launcher's part: creates a Game, loads its data from the update server, creates the
    /// updater and runs one command, printing every event; reads pause, resume and cancel from
    /// standard input.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Released by the status, install-completed and fault handlers; Main waits on it before
        /// reading _ExitCode.
        /// </summary>
        private static readonly ManualResetEventSlim _Done = new ManualResetEventSlim();
        /// <summary>
        /// Stays 0 unless an error handler or a faulted job sets it to 1.
        /// </summary>
        private static int _ExitCode;

        private static int Main(string[] args)
        {
            // Command, game id and install path are required; the rest fall back to defaults
            // below.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Launcher <check|install|update|filecheck|l1update|l1recover|mock> <gameId> <installPath> [updateServerHost] [registryRoot] [language] [serviceNetwork]");
                return 2;
            }

            var command = args[0];
            var game = new Game
            {
                GameId = args[1],
                InstallPath = Path.GetFullPath(args[2]),
                UpdateServerAddress = args.Length > 3 ? args[3] : "127.0.0.1"
            };
            game.ServiceRegion.RegistryRoot = args.Length > 4 ? args[4] : "Software/ExampleLauncher";
            var language = args.Length > 5 ? args[5] : "en-US";
            // First throws InvalidOperationException when the code is not in AppLanguages, so an
            // unknown language stops the launcher here.
            game.SelectedLanguage = new GameLanguage(AppLanguages.GetAllLanguages().First(x => x.Code == language));

            if (command == "mock")
            {
                return RunMock(game);
            }

            var stream = new US4GameInfoStream(game);
            try
            {
                // Wait wraps a failure in AggregateException; GetBaseException unwraps it to the
                // inner cause for the message.
                stream.GetGameAsync(game.GameId, CancellationToken.None, UpdateInfoType.All).Wait();
            }
            catch (AggregateException e)
            {
                Console.WriteLine($"failed: {e.GetBaseException().Message}");
                return 1;
            }
            finally
            {
                // Runs on success and failure alike, so the stream is closed before any return.
                stream.Close();
            }

            Console.WriteLine($"game {game.GameId}: version {game.GlobalVersion}, repository {game.RepositoryUrl}");

            WindowsGameUpdater updater;
            // Both "l1update" and "l1recover" select L1GameUpdater; the network defaults to "Live"
            // when the seventh argument is absent.
            if (command.StartsWith("l1"))
            {
                updater = new L1GameUpdater(game) { ServiceNetwork = args.Length > 6 ? args[6] : "Live" };
            }
            else
            {
                updater = new US4GameUpdater(game);
            }

            // What an install downloads and where: the launcher's own choices.
            updater.AppLanguage = game.SelectedLanguage;
            // For example, an install path of C:\Games\X downloads into C:\Games\X.download.
            updater.DownloadPath = game.InstallPath + ".download";
            updater.InstallingPath = game.InstallPath;
            updater.FullDownloadUrlList = new List<string> { game.FullDownloadUrl };
            updater.IsDeleteFilesAfterInstallation = true;

            // Subscribing before any command starts means no status change is missed.
            Subscribe(updater);
            // The launcher asks for the selected language's package before it checks or updates.
            if (command == "check" || command.EndsWith("update"))
            {
                updater.NeedsLanguagePackageUpdateAsync();
            }

            if (command == "check")
            {
                // Result blocks until the check finishes; check returns before the input reader or
                // _Done are used.
                Console.WriteLine($"check: {updater.CheckUpdateAsync().Result}");
                return 0;
            }

            // Started before the job so pause, resume and cancel can reach it while it runs.
            StartInputReader(updater);
            Task job;
            switch (command)
            {
                case "install": job = updater.InstallGameAsync(); break;
                case "update": case "l1update": job = updater.UpdateGameAsync(); break;
                case "filecheck": case "l1recover": job = updater.FileCheckGameAsync(); break;
                default: Console.WriteLine($"unknown command {command}"); return 2;
            }

            // Only a faulted job is handled here; success and cancellation release _Done through
            // the event handlers in Subscribe.
            job.ContinueWith(t => { if (t.IsFaulted) { Console.WriteLine($"failed: {t.Exception.GetBaseException().Message}"); _ExitCode = 1; _Done.Set(); } });
            _Done.Wait();
            return _ExitCode;
        }

        /// <summary>
        /// MockUpdater ticks on the dispatcher of the thread that creates it: runs an install on it.
        /// </summary>
        private static int RunMock(Game game)
        {
            // The main thread's dispatcher; Dispatcher.Run below pumps it until the StatusChanged
            // handler calls InvokeShutdown.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var updater = new MockUpdater(game);
            Subscribe(updater);
            var ranApp = false;
            updater.StatusChanged += (sender, e) =>
            {
                // Once CompleteRunApp has been seen, ranApp stays true, so a later Standby ends
                // the run.
                ranApp |= e.SubStatus == UpdaterSubStatus.CompleteRunApp;
                // An install ends in UpdateGame/Standby once the app could run, a cancel in its
                // cancel sub-status. Mono's dispatcher acts on the shutdown after the next queued operation.
                if ((ranApp && e.SubStatus == UpdaterSubStatus.Standby)
                    || e.SubStatus == UpdaterSubStatus.CancelCurrentAction || e.SubStatus == UpdaterSubStatus.CancelPrepareUpdate)
                {
                    dispatcher.InvokeShutdown();
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { }));
                }
            };
            StartInputReader(updater, dispatcher);
            // Queued rather than called so the install starts inside Dispatcher.Run on this
            // thread.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => updater.InstallGameAsync()));
            Dispatcher.Run();
            // Zero unless Subscribe's error handler set it during the run.
            return _ExitCode;
        }

        private static void Subscribe(GameUpdaterBase updater)
        {
            updater.StatusChanged += (sender, e) =>
            {
                Console.WriteLine($"status: {e.Status} {e.SubStatus}");
                // A completed status or a Cancel sub-status ends the wait with the current exit
                // code.
                if (e.Status == UpdaterStatus.completed || e.SubStatus == UpdaterSubStatus.Cancel)
                {
                    _Done.Set();
                }
                else if (e.SubStatus == UpdaterSubStatus.Error || e.SubStatus == UpdaterSubStatus.ErrorOccured)
                {
                    // Set before _Done so Main reads 1 once its wait returns.
                    _ExitCode = 1;
                    _Done.Set();
                }
            };
            // The percentage is rounded to a whole number, for example 42.6 prints as 43%.
            updater.ProgressChanged += (sender, e) => Console.WriteLine($"progress: {e.CurrentDownloadSize}/{e.DownloadTotalSize} ({updater.Progress:0}%)");
            updater.ErrorDataEvent += (sender, e) => Console.WriteLine($"error: {e.ErrorType} {e.ErrorCode} {e.ErrorDetailMsg}");
            updater.CommonEvent += (sender, e) => Console.WriteLine($"common: {e.What}");
            updater.GameInstallCompleted += (sender, e) =>
            {
                Console.WriteLine($"installed: {e.GameId} at {e.InstallPath}");
                _Done.Set();
            };
        }

        private static void StartInputReader(GameUpdaterBase updater, Dispatcher dispatcher = null)
        {
            // A background thread does not keep the process alive after Main returns; ReadLine
            // gives null at end of input, which ends the loop.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Casting the last branch gives the whole conditional the type Func<Task>; any
                    // other line maps to null and is ignored.
                    Func<Task> action = line == "pause" ? updater.PauseCurrentActionAsync
                        : line == "resume" ? updater.ResumeCurrentActionAsync
                        : line == "cancel" ? (Func<Task>)updater.CancelCurrentActionAsync : null;
                    if (action != null)
                    {
                        // With a dispatcher, the call runs on the dispatcher's thread, where
                        // MockUpdater ticks; otherwise it runs on this reader thread.
                        if (dispatcher != null)
                            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => action()));
                        else
                            action();
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
