/*
 * Simulates a game updater's install, update and file-check runs without touching files, by
 * stepping Status and SubStatus through timed delays. RunGameWorkAsync hands off to a run method,
 * whose steps call MoveNextSubStatus after each delay and stop once Status no longer fits the run.
 * Reaching Download starts a one-second DispatcherTimer whose TimerTick raises the download
 * percentage by 5 per tick and, at 100, moves on through Decompress. Reaching StandbyRunApp starts
 * ExecuteWorking, which closes the run and can chain an install into an update. Pause, resume,
 * cancel and standby rewrite the sub-status that those pending steps check, and each change is
 * published through OnStatusChanged.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

using Gaffeine.Controls.Helpers;
using Gaffeine.Data;
using Gaffeine.Data.Models.Games;

using GameUpdateService.Updaters;

using NCLog;

#endregion

namespace GameUpdateService.Mocks
{
    /// <summary>
    /// 가상의 Updater 클래스입니다.
    /// </summary>
    public class MockUpdater : GameUpdaterBase
    {
        #region Constants

        /// <summary>
        /// Registry root that, together with the game id, locates the key checked by CheckInstalled
        /// and CheckUpdateAsync; only the Game constructor assigns it.
        /// </summary>
        private readonly string _GameRegistryRoot;

        #endregion

        #region Fields

        /// <summary>
        /// Raw simulated download percentage, raised by 5 on each timer tick. SetProgress maps it
        /// into the overall Progress, and TimerTick ends the download once it reaches 100. Cancel
        /// and reset zero it, while pause and resume leave it as it is.
        /// </summary>
        private float _LocalProgress;

        /// <summary>
        /// One-second timer that drives the simulated download; it exists only after Init, which
        /// the parameterless constructor skips in design time.
        /// </summary>
        private DispatcherTimer _Timer;

        #endregion

        #region Constructors

        /// <summary>
        /// IoC을 사용할 경우, parameter가 비어있는 객체를 호출합니다.
        /// <remarks>초기화 단계에서는 웹서버에서 받은 객체가 없기 때문에 임시로 비어있는 값을 사용합니다.</remarks> 
        /// </summary>
        public MockUpdater()
        {
            // The initial state is set before the design-time check, so designer instances still
            // report Standby.
            Status = UpdaterStatus.Standby;
            SubStatus = UpdaterSubStatus.Standby;

            // Returning here skips Init, so a design-time instance gets no timer and no tick
            // callbacks.
            if (DesignHelper.GetIsInDesignTime())
                return;

            Init();
        }

        /// <summary>
        /// 상황에 맞는 Updater 객체를 생성합니다.
        /// </summary>
        /// <param name="game"></param>
        public MockUpdater(Game game) : this()
        {
            // Chaining to this() runs Init before these assignments, so this overload also gets a
            // timer; it is the only path that sets Game, GameId and the registry root.
            Game = game;
            GameId = game.GameId;
            _GameRegistryRoot = game.ServiceRegion.RegistryRoot;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 게임이 설치됐는지 확인합니다.
        /// </summary>
        /// <returns></returns>
        public override bool CheckInstalled()
        {
            // The game counts as installed only when its registry key exists; InstallPath is then
            // copied from the Game object rather than read from the registry.
            if (!RegistryHelper.ExistsRegistry(Game.GameId, _GameRegistryRoot))
                return false;

            InstallPath = Game.InstallPath;
            return true;
        }

        /// <summary>
        /// 게임ID입니다.
        /// </summary>
        public string GameId { get; }

        /// <summary>
        /// 현재 다운로드 Level
        /// </summary>
        public int CurrentDownloadLevel { get; set; }

        /// <summary>
        /// 각 Level 별 Size
        /// </summary>
        public System.Collections.Generic.Dictionary<int, long> EachLevelSize { get; set; }

        /// <summary>
        /// Stays 0 until TimerTick finishes the first-level pause of a level update, then becomes
        /// 1. While it is 0, Pause and Cancel treat AddtionalProcessing as still downloading, and
        /// TimerTick uses it to run that pause only once. Install and update runs reset it to 0.
        /// </summary>
        public int LastDownloadLevelCompleted { get; private set; }

        /// <summary>
        /// 게임의 실행 상태 확인
        /// </summary>
        public override void CheckGame()
        {
            if (Status == UpdaterStatus.Standby)
                return;
        }

        /// <summary>
        /// Advances SubStatus by one stage of the simulated run and publishes the result; nothing
        /// moves in Standby or Complete. Decompress goes to AddtionalProcessing for updates and to
        /// StandbyRunApp otherwise. CompleteRunApp ends the stage: an install becomes an update, an
        /// update becomes Complete, and a file check returns to Standby, with SubStatus reset to
        /// Standby. Sub-statuses not listed stay unchanged but are still published.
        /// </summary>
        public override void MoveNextSubStatus()
        {
            if ((Status == UpdaterStatus.Standby) || 
                (Status == UpdaterStatus.Complete))
                return;

            var subIntValue = (int) SubStatus;
            switch (SubStatus)
            {
                // Any cancel state finishes with a full reset. ResetStatus publishes on its own,
                // so this returns before the publish below.
                case UpdaterSubStatus.CancelCurrentAction:
                case UpdaterSubStatus.CancelPrepareUpdate:
                case UpdaterSubStatus.StandbyCancelPrepareUpdate:
                    ResetStatus();
                    return;

                case UpdaterSubStatus.Standby:
                case UpdaterSubStatus.PrepareInstall:
                case UpdaterSubStatus.PrepareUpdate:
                case UpdaterSubStatus.PreProcessing:
                    // The pre-download stages advance by adding one to the enum value, so each
                    // becomes the member whose value is one higher; changing UpdaterSubStatus
                    // values changes this path.
                    subIntValue += 1;
                    SubStatus = (UpdaterSubStatus) subIntValue;
                    break;

                case UpdaterSubStatus.Decompress:
                    SubStatus = Status == UpdaterStatus.UpdateGame ? UpdaterSubStatus.AddtionalProcessing : UpdaterSubStatus.StandbyRunApp;
                    break;

                case UpdaterSubStatus.StandbyRunApp:
                    SubStatus = UpdaterSubStatus.CompleteRunApp;
                    break;

                case UpdaterSubStatus.CompleteRunApp:
                    switch (Status)
                    {
                        case UpdaterStatus.InstallGame:
                            Status = UpdaterStatus.UpdateGame;
                            break;

                        case UpdaterStatus.UpdateGame:
                            CanStartGame = true;
                            Status = UpdaterStatus.Complete;
                            break;

                        case UpdaterStatus.FileCheckComplete:
                        case UpdaterStatus.FileCheck:
                            Status = UpdaterStatus.Standby;
                            break;

                        // Other statuses at CompleteRunApp return without publishing and leave the
                        // pair as it is.
                        default:
                            return;
                    }
                    SubStatus = UpdaterSubStatus.Standby;
                    break;
            }

            // Publishing happens even when SubStatus did not change; OnStatusChanged decides
            // whether the event is raised.
            OnStatusChanged(Status, SubStatus);

            // Entering Download hands control to TimerTick, which drives progress from here on.
            if (SubStatus == UpdaterSubStatus.Download)
                _Timer.Start();

            // ExecuteWorking is async void and is not awaited, so this method returns before the
            // app stage finishes.
            if (SubStatus == UpdaterSubStatus.StandbyRunApp)
                ExecuteWorking();
        }

        /// <summary>
        /// 게임설치를 진행합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task InstallGameAsync()
        {
            // Install run: after an initial delay, counters are reset, InstallGame/Standby is
            // published, and four steps follow, each after DueTime. Status is checked before every
            // step. A cancel keeps Status, but the next step sees the cancel sub-status and resets
            // to Standby, which stops the remaining steps. A pause also keeps Status, so later
            // steps still run, but MoveNextSubStatus leaves Pause unchanged.
            Logger.Instance.Debug("InstallGameAsync GameId : " + GameId);

            await Task.Delay(DueTime);

            // Chained assignments set both level counters to 0 and both CurrentDownloadSize and
            // Progress to 0f, so a new run never starts from an earlier run's figures.
            LastDownloadLevelCompleted = CurrentDownloadLevel = 0;
            CurrentDownloadSize = Progress = 0f;
            OnStatusChanged(UpdaterStatus.InstallGame, UpdaterSubStatus.Standby);

            await Task.Delay(DueTime);

            if (Status != UpdaterStatus.InstallGame)
                return;

            MoveNextSubStatus();

            await Task.Delay(DueTime);
            if (Status != UpdaterStatus.InstallGame)
                return;

            MoveNextSubStatus();

            await Task.Delay(DueTime);
            if (Status != UpdaterStatus.InstallGame)
                return;

            MoveNextSubStatus();

            await Task.Delay(DueTime);
            if (Status != UpdaterStatus.InstallGame)
                return;

            MoveNextSubStatus();
        }

        /// <summary>
        /// 게임 업데이트를 진행합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task UpdateGameAsync()
        {
            // Update run: unlike install there is no initial delay. Each of the four steps waits 5
            // s and is skipped if Status has left UpdateGame or the sub-status is Pause or
            // StandbyUpdateAgain.
            Logger.Instance.Debug("UpdateGameAsync GameId : " + GameId);

            LastDownloadLevelCompleted = CurrentDownloadLevel = 0;
            CurrentDownloadSize = Progress = 0f;
            OnStatusChanged(UpdaterStatus.UpdateGame, UpdaterSubStatus.Standby);

            // Game ids containing "aion" in any letter case get four equal levels and level-update
            // mode; every other id gets a single 20 MiB level. EachLevelSize feeds the level
            // marker in TimerTick.
            if (GameId.ToLower().Contains("aion"))
            {
                TotalLevel = 4;
                // Each level is 0.3 * 1048576 = 314572.8, which Convert.ToInt32 rounds to 314573.
                // The four levels sum to 1258292, so level 1 covers a quarter of the download.
                EachLevelSize = new System.Collections.Generic.Dictionary<int, long>
                {
                    {1, Convert.ToInt32(0.3 * 1024 * 1024)},
                    {2, Convert.ToInt32(0.3 * 1024 * 1024)},
                    {3, Convert.ToInt32(0.3 * 1024 * 1024)},
                    {4, Convert.ToInt32(0.3 * 1024 * 1024)}
                };

                // Level-update mode is switched on only in this branch; TimerTick and the pause
                // and cancel guards read it.
                IsLevelUpdatePossibleGameStatus = true;
                OnCommonEvent(CommonParameterType.StartLevel1);
            }
            else
            {
                TotalLevel = 1;
                // 20 * 1024 * 1024 = 20971520 bytes for the single level.
                EachLevelSize = new System.Collections.Generic.Dictionary<int, long> { { 1, 20 * 1024 * 1024 } };
            }

            await Task.Delay(5000);
            if ((Status != UpdaterStatus.UpdateGame) ||
                (SubStatus == UpdaterSubStatus.Pause) ||
                (SubStatus == UpdaterSubStatus.StandbyUpdateAgain))
                return;

            MoveNextSubStatus();
            // A rate of 0 applies the stage's fixed percentage (1, 5 or 10 for the preparation
            // stages); in the download stages a zero rate leaves Progress as it is.
            SetProgress(Status, SubStatus, 0f);

            await Task.Delay(5000);
            if ((Status != UpdaterStatus.UpdateGame) ||
                (SubStatus == UpdaterSubStatus.Pause) ||
                (SubStatus == UpdaterSubStatus.StandbyUpdateAgain))
                return;

            MoveNextSubStatus();
            SetProgress(Status, SubStatus, 0f);

            await Task.Delay(5000);
            if ((Status != UpdaterStatus.UpdateGame) ||
                (SubStatus == UpdaterSubStatus.Pause) ||
                (SubStatus == UpdaterSubStatus.StandbyUpdateAgain))
                return;

            MoveNextSubStatus();
            SetProgress(Status, SubStatus, 0f);

            await Task.Delay(5000);
            if ((Status != UpdaterStatus.UpdateGame) ||
                (SubStatus == UpdaterSubStatus.Pause) ||
                (SubStatus == UpdaterSubStatus.StandbyUpdateAgain))
                return;

            // This last step has no SetProgress call; if it enters Download, TimerTick sets
            // progress from then on.
            MoveNextSubStatus();
        }

        /// <summary>
        /// 현재 작업을 일시정지합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task PauseCurrentActionAsync()
        {
            // Pause: the timer stops first, so no tick runs during the delay. SubStatus then moves
            // to Pause for preparation and download stages, or to StandbyUpdateAgain while waiting
            // to run the app. Any other sub-status returns early, without publishing and without
            // the closing delay.
            Logger.Instance.Debug(string.Format("PauseGameAsync GameId : {0}, Status : {1}, SubStatus : {2}", GameId, Status, SubStatus));

            _Timer.Stop();
            await Task.Delay(DueTime);
            switch (SubStatus)
            {
                case UpdaterSubStatus.PrepareInstall:
                case UpdaterSubStatus.PrepareUpdate:
                case UpdaterSubStatus.PreProcessing:
                case UpdaterSubStatus.Download:
                case UpdaterSubStatus.DownloadPractically:
                // The level pause of a level update (TimerTick) is still part of the download.
                case UpdaterSubStatus.AddtionalProcessing when IsLevelUpdatePossibleGameStatus && LastDownloadLevelCompleted == 0:
                    OnStatusChanged(Status, UpdaterSubStatus.Pause);
                    break;
                case UpdaterSubStatus.StandbyRunApp:
                    OnStatusChanged(Status, UpdaterSubStatus.StandbyUpdateAgain);
                    break;
                default:
                    return;
            }

            await Task.Delay(DueTime);
        }

        /// <summary>
        /// 실행했던 작업을 재시작합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task ResumeCurrentActionAsync()
        {
            // Resume always restarts at PrepareInstall, whatever stage was paused, then takes
            // three steps without checking Status. Progress is zeroed but _LocalProgress is kept,
            // so when TimerTick runs again the download percentage continues from its earlier
            // value.
            Logger.Instance.Debug(string.Format("ResumeGameAsync GameId : {0}, Status : {1}, SubStatus : {2}", GameId, Status, SubStatus));

            await Task.Delay(DueTime);
            OnStatusChanged(Status, UpdaterSubStatus.PrepareInstall);

            Progress = 0f;
            await Task.Delay(DueTime);
            MoveNextSubStatus();

            await Task.Delay(DueTime);
            MoveNextSubStatus();

            await Task.Delay(DueTime);
            MoveNextSubStatus();
        }

        /// <summary>
        /// 실행했던 작업을 취소합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task CancelCurrentActionAsync()
        {
            // Cancel stops the timer and zeroes both progress values before the delay, so no tick
            // can move progress meanwhile. After the delay, preparation and run-app waits map to
            // CancelPrepareUpdate and download stages to CancelCurrentAction; the next
            // MoveNextSubStatus turns either one into a full reset. Sub-statuses not listed are
            // left untouched.
            _Timer.Stop();
            Progress = _LocalProgress = 0f;

            await Task.Delay(DueTime);
            switch (SubStatus)
            {
                case UpdaterSubStatus.Standby:
                case UpdaterSubStatus.PrepareInstall:
                case UpdaterSubStatus.PrepareUpdate:
                case UpdaterSubStatus.PreProcessing:
                    OnStatusChanged(Status, UpdaterSubStatus.CancelPrepareUpdate);
                    break;

                case UpdaterSubStatus.Download:
                case UpdaterSubStatus.DownloadPractically:
                case UpdaterSubStatus.Pause:
                case UpdaterSubStatus.Decompress:
                case UpdaterSubStatus.AddtionalProcessing when IsLevelUpdatePossibleGameStatus && LastDownloadLevelCompleted == 0:
                    OnStatusChanged(Status, UpdaterSubStatus.CancelCurrentAction);
                    break;

                case UpdaterSubStatus.StandbyRunApp:
                case UpdaterSubStatus.StandbyUpdateAgain:
                    OnStatusChanged(Status, UpdaterSubStatus.CancelPrepareUpdate);
                    break;
            }
        }

        /// <summary>
        /// 파일체크
        /// </summary>
        /// <returns></returns>
        public override async Task FileCheckGameAsync()
        {
            // File check: publishes FileCheck/Standby and takes the first step at once, then three
            // more steps, each after DueTime. Unlike install and update, no step checks Status
            // first.
            Logger.Instance.Debug("FileCheckGameAsync GameId : " + GameId);
            CurrentDownloadSize = Progress = 0f;

            OnStatusChanged(UpdaterStatus.FileCheck, UpdaterSubStatus.Standby);
            MoveNextSubStatus();

            await Task.Delay(DueTime);
            MoveNextSubStatus();

            await Task.Delay(DueTime);
            MoveNextSubStatus();

            await Task.Delay(DueTime);
            MoveNextSubStatus();
        }

        /// <summary>
        /// 대기시킵니다.
        /// </summary>
        /// <returns></returns>
        public override async Task StandbyGameAsync()
        {
            Logger.Instance.Debug(string.Format("StandbyGameAsync Start GameId : {0}, Status : {1}, SubStatus : {2}", GameId, Status, SubStatus));

            // Pausing first stops the timer and settles the sub-status. Waiting is then forced,
            // which makes CheckUpdateAsync answer NotGetStatus and ExecuteWorking do nothing.
            await PauseCurrentActionAsync();

            Progress = 0f;
            OnStatusChanged(UpdaterStatus.Waiting, UpdaterSubStatus.Standby);

            Logger.Instance.Debug(string.Format("StandbyGameAsync End GameId : {0}, Status : {1}, SubStatus : {2}", GameId, Status, SubStatus));
        }

        /// <summary>
        /// <paramref name="todoStatus"/>에 맞는 메소드를 호출하는 메소드입니다. 
        /// </summary>
        /// <param name="todoStatus"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public override async Task RunGameWorkAsync(UpdaterStatus todoStatus)
        {
            Logger.Instance.Debug(string.Format("RunGameWorkAsync GameId : {0}, todoStatus : {1}", GameId, todoStatus));

            OnCommonEvent(CommonParameterType.GetAddtionalInformationAfterGameStart);

            switch (todoStatus)
            {
                case UpdaterStatus.InstallGame:
                    await InstallGameAsync();
                    break;

                case UpdaterStatus.UpdateGame:
                    await UpdateGameAsync();
                    break;

                case UpdaterStatus.FileCheck:
                    await FileCheckGameAsync();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("todoStatus", todoStatus, null);
            }
        }

        /// <summary>
        /// 게임의 업데이트 상태를 확인합니다.
        /// </summary>
        /// <returns></returns>
        public override async Task<GameUpdateStatus> CheckUpdateAsync()
        {
            // Waiting answers at once, without the delay. In Standby the answer comes from a
            // case-sensitive match on GameId. In any other state, an existing registry key decides
            // first, then the current Status picks the answer, and Update covers everything else.
            if (Status == UpdaterStatus.Waiting)
                return GameUpdateStatus.NotGetStatus;

            await Task.Delay(DueTime);

            switch (Status)
            {
                case UpdaterStatus.Standby:
                    // CanStartGame is cleared first and set again only in the default branch, so
                    // only ids not listed here count as startable.
                    CanStartGame = false;

                    switch (GameId)
                    {
                        case "BNS_KOR_RC":
                        case "BNS_KOR_TESTRC":
                        case "BNS":
                            await Task.Delay(DueTime);

                            // Reports 10 * 1024 * 1024 = 10485760 bytes as the size before
                            // installation.
                            FileSizeBeforeInstallation = 1024 * 1024 * 10;
                            return GameUpdateStatus.NeedInstallNewOldPatch;

                        case "MXM_GRC":
                        case "AION_RCN":
                        case "AION_RC":
                            await Task.Delay(DueTime);
                            return GameUpdateStatus.NeedInstallOldPatch;

                        case "launcherWGameTest":
                            await Task.Delay(DueTime);
                            return GameUpdateStatus.InstallPossible;

                        default:
                            await Task.Delay(DueTime);

                            CanStartGame = true;
                            return GameUpdateStatus.Update;
                    }

                default:
                    if (RegistryHelper.ExistsRegistry(GameId, _GameRegistryRoot))
                        return GameUpdateStatus.NeedInstallOldPatch;

                    switch (Status)
                    {
                        case UpdaterStatus.InstallGame:
                            return GameUpdateStatus.NeedInstallNewOldPatch;

                        case UpdaterStatus.UpdateGame:
                            return GameUpdateStatus.NeedInstallOldPatch;

                        case UpdaterStatus.FileCheckComplete:
                            return GameUpdateStatus.InstallPossible;
                    }

                    return GameUpdateStatus.Update;
            }
        }

        /// <summary>
        /// 상태를 초기화하는 메소드입니다.
        /// </summary>
        public override void ResetStatus()
        {
            // Publishes Standby/Standby before zeroing progress and stopping the timer;
            // MoveNextSubStatus relies on this publish and returns without its own.
            OnStatusChanged(UpdaterStatus.Standby, UpdaterSubStatus.Standby);
            Progress = _LocalProgress = 0f;
            _Timer.Stop();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Progress를 설정하는 메소드입니다.
        /// </summary>
        private void SetProgress(UpdaterStatus status, UpdaterSubStatus subStatus, float rate)
        {
            // Maps a stage and a rate to the overall Progress. Install and file check show the
            // rate directly, or 0 in Standby. Update splits 0 to 100 into bands: 1, 5 and 10 for
            // preparation, 10 to 90 for the download, 90 for additional processing and 100 when
            // done. Standby and statuses not listed leave Progress unchanged.
            switch (status)
            {
                case UpdaterStatus.Standby:
                    break;
                case UpdaterStatus.InstallGame:
                case UpdaterStatus.FileCheckComplete:
                case UpdaterStatus.FileCheck:
                    Progress = subStatus == UpdaterSubStatus.Standby ? 0f : rate;
                    break;
                case UpdaterStatus.UpdateGame:
                    switch (subStatus)
                    {
                        case UpdaterSubStatus.Standby:
                            Progress = 0f;
                            break;

                        case UpdaterSubStatus.PrepareInstall:
                            Progress = 1f;
                            break;

                        case UpdaterSubStatus.PrepareUpdate:
                            Progress = 5f;
                            break;

                        case UpdaterSubStatus.PreProcessing:
                            Progress = 10f;
                            break;

                        case UpdaterSubStatus.Download:
                        case UpdaterSubStatus.DownloadPractically:
                        case UpdaterSubStatus.Decompress:
                            // A rate of 0 or less keeps the current value, so the fixed-stage
                            // calls with rate 0 never reset download progress.
                            if (rate > 0)
                            {
                                // Example: rate 50 gives 50 / 100 * 80 = 40, so Progress is 50;
                                // rate 100 gives 90.
                                var afterCaculatePercent = rate / 100 * 80;
                                Progress = 10 + afterCaculatePercent;
                            }
                            break;

                        case UpdaterSubStatus.AddtionalProcessing:
                            Progress = 90f;
                            break;

                        case UpdaterSubStatus.CompleteRunApp:
                            Progress = 100f;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// 초기값 Init 세팅 
        /// </summary>
        private void Init()
        {
            // This DispatcherTimer constructor starts the timer at once, so it is stopped right
            // away. Ticks run once a second at Input priority on the dispatcher of the
            // constructing thread.
            _Timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Input, TimerTick,
                Dispatcher.CurrentDispatcher);
            _Timer.Stop();
        }

        /// <summary>
        /// 작업 처리를 실행하는 메소드
        /// </summary>
        private async void ExecuteWorking()
        {
            // Runs the app stage after StandbyRunApp. Install marks the installer as running for
            // 2.5 s, then completes the stage and steps, which turns the install into an update.
            // Update completes and steps to Complete. File-check statuses only publish
            // CompleteRunApp and take no step. Standby and Waiting do nothing.
            if (Status == UpdaterStatus.Standby || Status == UpdaterStatus.Waiting)
                return;

            await Task.Delay(DueTime);

            switch (Status)
            {
                case UpdaterStatus.InstallGame:
                    IsInstallerRunning = true;
                    await Task.Delay(2500);
                    IsInstallerRunning = false;
                    OnStatusChanged(Status, UpdaterSubStatus.CompleteRunApp);

                    await Task.Delay(DueTime);
                    MoveNextSubStatus();
                    break;

                case UpdaterStatus.UpdateGame:
                    OnStatusChanged(Status, UpdaterSubStatus.CompleteRunApp);

                    await Task.Delay(DueTime);
                    MoveNextSubStatus();
                    break;

                case UpdaterStatus.FileCheckComplete:
                    OnStatusChanged(Status, UpdaterSubStatus.CompleteRunApp);
                    await Task.Delay(DueTime);
                    break;

                case UpdaterStatus.FileCheck:
                    OnStatusChanged(Status, UpdaterSubStatus.CompleteRunApp);
                    await Task.Delay(DueTime);
                    break;
            }
        }

        /// <summary>
        /// 타이머가 호출되었을 때 실행되는 메소드입니다.
        /// </summary>
        private async void TimerTick(object sender, EventArgs e)
        {
            // Each tick is one second of simulated download: the sub-status becomes
            // DownloadPractically, the percentage grows by 5, and Progress follows through
            // SetProgress. Without pauses, 20 ticks reach 100.
            OnStatusChanged(Status, UpdaterSubStatus.DownloadPractically);
            _LocalProgress += 5f;

            SetProgress(Status, SubStatus, _LocalProgress);

            // Speed grows with the percentage: at 20 it is 20480 per tick, and after 20 ticks
            // CurrentDownloadSize has grown by 5 * 1024 * 210 = 1075200.
            DownloadSpeed = _LocalProgress * 1024;
            CurrentDownloadSize += DownloadSpeed;

            if (IsLevelUpdatePossibleGameStatus && Status == UpdaterStatus.UpdateGame)
            {
                // The marker is level 1's share of the total, scaled to the 80-wide download band;
                // with the aion sizes it is 314573 / 1258292 * 80 = 20. FirstOrDefault yields key
                // 0 when level 1 is missing, which puts the marker at 0.
                var totalSize = EachLevelSize.Sum(p => p.Value);
                var firstLevelItem = EachLevelSize.FirstOrDefault(p => p.Key == 1);
                var showLevelUpButtonAtPosition = Convert.ToDouble(firstLevelItem.Key == 0 ? 0 : firstLevelItem.Value) / totalSize * 80;

                ShowProgressIndicator = true;
                ProgressIndicatorPosition = showLevelUpButtonAtPosition;

                // The overall Progress, less the band's start of 10, is compared with the band
                // position. With the marker at 20, _LocalProgress 20 gives Progress 26 (not
                // reached) and 25 gives 30 (reached).
                if (Progress - 10 >= showLevelUpButtonAtPosition)
                {
                    if (LastDownloadLevelCompleted == 0)
                    {
                        _Timer.Stop();

                        OnStatusChanged(Status, UpdaterSubStatus.Decompress);
                        await Task.Delay(DueTime);

                        MoveNextSubStatus();
                        // The level pause holds the tick for DueTime plus five seconds; the timer
                        // is stopped during it so ticks do not pile up, and
                        // LastDownloadLevelCompleted is set to 1 only afterwards, so the pause
                        // runs once per download. A pause or cancel during it leaves the timer
                        // stopped; a resume starts it again.
                        await Task.Delay(5000);

                        LastDownloadLevelCompleted = 1;
                        if (SubStatus == UpdaterSubStatus.AddtionalProcessing)
                            _Timer.Start();
                    }
                    else
                    {
                        // After the first-level pause, every later tick at or past the marker
                        // raises CanStartGame again.
                        CanStartGame = true;
                        OnCommonEvent(CommonParameterType.CanStartGame);
                    }
                }
            }
            else
            {
                // Outside level-update mode, the marker is hidden and set to 0 on every tick.
                ShowProgressIndicator = false;
                ProgressIndicatorPosition = 0.0;
            }

            // Below 100 the tick ends here, and the timer keeps running.
            if (!(_LocalProgress >= 100))
                return;

            // Completion: the timer stops and Decompress is shown for 5 s. Updates then step to
            // AddtionalProcessing, wait another 5 s and publish CompleteRunApp directly, while
            // other runs step to StandbyRunApp, which starts ExecuteWorking. After a final 5 s
            // both progress values return to 0.
            _Timer.Stop();

            OnStatusChanged(Status, UpdaterSubStatus.Decompress);
            await Task.Delay(5000);

            if (Status == UpdaterStatus.UpdateGame)
            {
                MoveNextSubStatus();
                await Task.Delay(5000);
                OnStatusChanged(Status, UpdaterSubStatus.CompleteRunApp);
            }
            else
            {
                MoveNextSubStatus();
            }
            
            await Task.Delay(5000);
            _LocalProgress = Progress = 0f;
        }

        #region Messaging Relation

        /// <summary>
        /// Status 변경 이벤트가 발생했을 때 처리하는 메소드입니다. 
        /// </summary>
        /// <param name="status"></param>
        /// <param name="subStatus"></param>
        protected virtual void OnStatusChanged(UpdaterStatus status, UpdaterSubStatus subStatus)
        {
            // A request is dropped when it matches the pair saved by the previous applied change.
            if (PreStatus == status && PreSubStatus == subStatus)
                return;

            Logger.Instance.Debug(string.Format("{0}/{1}/{2}", GameId, status, subStatus));

            // The outgoing pair is saved before it is overwritten, so PreStatus and PreSubStatus
            // hold the state the next request is compared against.
            PreStatus = Status;
            PreSubStatus = SubStatus;

            Status = status;
            SubStatus = subStatus;

            // Listeners receive the pair just stored, tagged with GameId.
            base.OnStatusChanged(new StatusChangedArgs
            {
                GameId = GameId,
                Status = Status,
                SubStatus = SubStatus
            });
        }

        /// <summary>
        /// 다른 클래스에서 실행되었을 때 처리하는 메소드입니다. 
        /// </summary>
        /// <returns></returns>
        protected virtual void OnCommonEvent(CommonParameterType what)
        {
            // Wraps the event kind with GameId so listeners can tell which game raised it.
            var args = new CommonEventArgs
            {
                GameId = GameId,
                What = what
            };

            base.OnCommonEvent(args);
        }

        #endregion

        #endregion
    }
}
