/*
 * Drives the game client through a screen-recognition loop: each method polls DetectionService and
 * ImageProcessingService for known screen elements, then reacts with clicks or key presses through
 * InputService until a goal screen appears or a stopwatch limit passes. GoToMainScreen is the
 * shared recovery step that the other routines call to dismiss dialogs and leave power-save mode,
 * and DeathScreen is checked inside several waits so a death ends them early. EnterDungeon,
 * TeleportAndAutohunt and AutoHunt form a hunting sequence whose int results (0, 1, 2) let the
 * caller choose what to do next. Several clicks pass a default point right after an image search.
 */
using System.Diagnostics;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.MVVM.Models;
using DRATEREX.MVVM.Models.BotActions.HuntActions;

namespace DRATEREX.MVVM.Services
{
    public class MiniActionsService(
        ImageProcessingService imageProcessingService,
        LogService logService,
        DetectionService detectionService,
        InputService inputService,
        CancellationService cancellationService,
        StatisticsService statisticsService
        )
    {
        private readonly ImageProcessingService _imageProcessingService = imageProcessingService;
        private readonly LogService _logService = logService;
        private readonly DetectionService _detectionService = detectionService;
        private readonly InputService _inputService = inputService;
        private readonly CancellationService _cancellationService = cancellationService;
        private readonly StatisticsService _statisticsService = statisticsService;

        /// <summary>
        /// Polls until the main screen is shown without the power-save overlay, returning true
        /// then, or false on cancellation or once waitMilliseconds has elapsed. Each pass handles
        /// at most one element, in the fixed priority order of the chain below, so a close icon is
        /// always dismissed before the main screen is accepted.
        /// </summary>
        public bool GoToMainScreen(int waitMilliseconds = 60000)
        {
            bool Result = false;
            Stopwatch stopwatch = Stopwatch.StartNew();
            do
            {
                if (_cancellationService.NeedReturnToStart()) return false;

                // IconX, IconExit and ButtonOk are all dismissed by clicking FoundCoords, the
                // position left by the detection that just succeeded.
                if (_detectionService.Is(DetectionService.ElementName.IconX))
                {
                    _inputService.Click(_imageProcessingService.FoundCoords, 0, 1000, 3);
                }
                else if (_detectionService.Is(DetectionService.ElementName.IconExit))
                {
                    _inputService.Click(_imageProcessingService.FoundCoords, 0, 1000, 3);
                }
                else if (_detectionService.Is(DetectionService.ElementName.ButtonOk))
                {
                    _inputService.Click(_imageProcessingService.FoundCoords, 0, 1000, 3);
                }
                else if (_detectionService.Is(DetectionService.ElementName.MainScreen) && !_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                {
                    Result = true;
                    break;
                }
                else if (_imageProcessingService.SimpleImageSearch(GameImageResource.button_select, ImageProcessingService.SearchArea.RightBottom, 0.98, true, 0, null, true, 0, 255))
                {
                    _inputService.Click(default, 0, 3000, 3);
                }
                else if (_imageProcessingService.SimpleImageSearch(GameImageResource.button_confirm, ImageProcessingService.SearchArea.Bottom, 0.98, true, 0, null, true, 0, 255))
                {
                    _inputService.Click(default, 0, 3000, 3);
                }
                else if (_detectionService.Is(DetectionService.ElementName.StartScreen))
                {
                    // The click goes to a point offset from the detected start-screen marker; a
                    // marker found at (1000, 500) is clicked at (400, 340).
                    _inputService.Click(new System.Drawing.Point(_imageProcessingService.FoundCoords.X - 600, _imageProcessingService.FoundCoords.Y - 160), 0, 3000, 3);
                }
                else if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                {
                    _inputService.KeyboardInput(VirtualKeyCodeFA.F4, 0, 1000);
                }
                else if (_imageProcessingService.SimpleImageSearch(GameImageResource.button_reconnect, ImageProcessingService.SearchArea.Bottom, 0.98, true, 0, null, true, 0, 255))
                {
                    _inputService.Click(_imageProcessingService.FoundCoords, 0, 3000, 3);
                }
                else
                {
                    // When nothing else matched, a death screen is tried last; DeathScreen itself
                    // checks for it and does nothing if it is absent.
                    DeathScreen();
                }
            }
            while (stopwatch.ElapsedMilliseconds < waitMilliseconds);
            return Result;
        }

        /// <summary>
        /// Watches a stretch of auto-movement and returns true once the character stays idle on the
        /// main screen for autoMoving_FadeText ms, or false if auto-movement never starts or
        /// timeLimit (ms from method start) runs out.
        /// </summary>
        public bool TrackingAutoMoving(int timeLimit = 600000, int autoMoving_FadeText = 3000)
        {
            _logService.Log = MainResources.StartTrackingAutoMoving;
            Stopwatch stopwatch = Stopwatch.StartNew();
            Stopwatch newstopwatch = Stopwatch.StartNew();
            Stopwatch stopwatch0Hp = Stopwatch.StartNew();

            // Auto-movement has to be seen at the start, checked with a 20000 argument; otherwise
            // the screen is reset and the method gives up.
            if (!_detectionService.Is(DetectionService.ElementName.AutoMoving, 20000))
            {
                GoToMainScreen();

                return false;
            }

            while (true)
            {
                // While auto-movement is visible, poll every 100 ms; the overall timeLimit still
                // applies, so a 600000 limit ends tracking after ten minutes even if movement
                // continues.
                if (_detectionService.Is(DetectionService.ElementName.AutoMoving))
                {
                    _logService.Log = MainResources.StopTrackingAutoMoving;
                    if (stopwatch.ElapsedMilliseconds > timeLimit) return false;
                    Thread.Sleep(100);
                    continue;
                }

                bool autoMovingResumed = false;
                while (!autoMovingResumed && !_detectionService.Is(DetectionService.ElementName.AutoMoving))
                {
                    _logService.Log = MainResources.WaitingAutoMoving;
                    if (stopwatch.ElapsedMilliseconds > timeLimit) return false;

                    // stopwatch0Hp is restarted once per wait, so after 5 seconds off the main
                    // screen GoToMainScreen is called on every further 100 ms poll until the main
                    // screen returns.
                    stopwatch0Hp.Restart();
                    while (!_detectionService.Is(DetectionService.ElementName.MainScreen))
                    {
                        if (stopwatch.ElapsedMilliseconds > timeLimit) return false;
                        if (stopwatch0Hp.ElapsedMilliseconds > 5000) GoToMainScreen();
                        Thread.Sleep(100);
                    }

                    newstopwatch.Restart();
                    // Counts how long the main screen stays up without auto-movement; with the
                    // default 3000, three seconds of idle main screen mean the movement has
                    // finished and true is returned.
                    while (_detectionService.Is(DetectionService.ElementName.MainScreen))
                    {
                        if (_detectionService.Is(DetectionService.ElementName.AutoMoving))
                        {
                            autoMovingResumed = true;
                            break;
                        }

                        // Seconds are logged only after the first full second, so the log is not
                        // overwritten with 0.
                        if (newstopwatch.Elapsed.Seconds > 0) _logService.Log = newstopwatch.Elapsed.Seconds.ToString();

                        if (newstopwatch.ElapsedMilliseconds > autoMoving_FadeText) return true;

                        Thread.Sleep(100);
                    }
                }

                // Auto-movement came back during the idle wait, so the outer loop resumes watching
                // it.
                if (autoMovingResumed) continue;

                if (!_detectionService.Is(DetectionService.ElementName.AutoMoving))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the death screen was found and the click dismissing it succeeded;
        /// any exception yields false, so callers can use it as a plain check inside their polling
        /// loops.
        /// </summary>
        public bool DeathScreen()
        {
            try
            {
                if (_detectionService.Is(DetectionService.ElementName.DeathScreen))
                {
                    _logService.Log = MainResources.Died;

                    _statisticsService.CountPlus(StatisticsType.KILLED);

                    if (!_inputService.Click(default, 0, 1000, 3))
                        return false;

                    // Death counting applies only while the current action is BookmarkLocation;
                    // its DeathCount is raised and, on reaching DeathLimit, reset and a stop
                    // requested. With DeathLimit 3 the third death sets NeedToStop.
                    if (_logService.CurrentAction == BotActionName.BookmarkLocation)
                    {
                        var bl = App.Current.Services.GetRequiredService<BookmarkLocation>();

                        bl.DeathCount += 1;

                        if (App.Current.Services.GetRequiredService<BookmarkLocation>().DeathCount >= App.Current.Services.GetRequiredService<BookmarkLocation>().DeathLimit)
                        {
                            App.Current.Services.GetRequiredService<BookmarkLocation>().DeathCount = 0;
                            _cancellationService.NeedToStop = true;
                        }
                    }
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Телепорт в город
        /// </summary>
        public bool TeleportToTown()
        {
            _logService.Log = MainResources.TeleportToTown;
            // The power-save overlay has to be cleared before the teleport icon can be found, so
            // F4 is pressed and the main screen awaited for up to 10 seconds, with one more F4 if
            // the overlay remains.
            if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
            {
                _logService.Log = MainResources.LostPowerSaveMode;
                _inputService.KeyboardInput(VirtualKeyCodeFA.F4, 1000, 0);

                Stopwatch stopwatch = Stopwatch.StartNew();
                while (stopwatch.Elapsed.TotalSeconds < 10)
                {
                    _logService.Log = MainResources.MainScreenLostPowerSaveMode;
                    if (_detectionService.Is(DetectionService.ElementName.MainScreen) && !_detectionService.Is(DetectionService.ElementName.PowerSaveScreen)) break;
                }
                if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                {
                    _logService.Log = MainResources.StillPowerSaveModeLookAtDetection;
                    _inputService.KeyboardInput(VirtualKeyCodeFA.F4, 1000, 0);
                }
            }

            // Without the teleport icon the method returns false without doing anything else.
            if (_detectionService.Is(DetectionService.ElementName.IconTeleportToTown, 3000))
            {
                _logService.Log = MainResources.MapTeleportIsChoosen;
                if (!_inputService.Click(default, 100, 100, 3))
                    return false;

                Stopwatch stopwatch = Stopwatch.StartNew();
                // For up to 10 seconds, wait for the main screen inside a settlement, clicking
                // again each time the teleport icon is still visible, since the first click may
                // not have taken effect.
                while (stopwatch.Elapsed.TotalSeconds < 10)
                {
                    if (_detectionService.Is(DetectionService.ElementName.MainScreen) && _detectionService.Is(DetectionService.ElementName.Settlement))
                    {
                        _logService.Log = MainResources.GoingToCity;
                        break;
                    }
                    else if (_detectionService.Is(DetectionService.ElementName.IconTeleportToTown))
                    {
                        _logService.Log = MainResources.StillOnMapStage2 + stopwatch.Elapsed.Seconds.ToString() + MainResources.Seconds;

                        if (!_inputService.Click(default, 0, 100, 3))
                            return false;
                    }
                    Thread.Sleep(100);
                }

                Stopwatch stopWatch2 = Stopwatch.StartNew();
                // Loading can take a while, so the main screen is awaited for up to 5 minutes; a
                // death during the wait aborts with false, after DeathScreen has already handled
                // that screen.
                while (!_detectionService.Is(DetectionService.ElementName.MainScreen))
                {
                    if (stopWatch2.Elapsed.TotalMinutes > 5)
                        return false;

                    if (DeathScreen())
                        return false;

                    Thread.Sleep(100);
                }

                if (_detectionService.Is(DetectionService.ElementName.MainScreen) && _detectionService.Is(DetectionService.ElementName.Settlement))
                {
                    _logService.Log = MainResources.ArrivedInTown;
                }

                // A close icon that appears after arrival is dismissed before the final
                // GoToMainScreen, which here is allowed 300000 ms.
                if (_detectionService.Is(DetectionService.ElementName.IconX, 5000))
                {
                    if (!_inputService.Click(default, 0, 1000, 3))
                        return false;
                }

                if (!GoToMainScreen(300000))
                    return false;

                _logService.Log = string.Empty;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the dungeon menu and enters the dungeon for botActionName. Returns 1 when the
        /// character arrives and the main screen is restored, 2 when the entry is blocked and the
        /// dialog is closed with ClickQuit, and 0 when any step fails.
        /// </summary>
        public int EnterDungeon(BotActionName botActionName, int difficult)
        {
            // Only the difficulty row position depends on the action: SecretNemesisBase uses y
            // 254, while AndroidJunkyard and every other action use y 167.
            System.Drawing.Point DifficultPoint = new(128, 167);

            if (botActionName == BotActionName.AndroidJunkyard)
            {
                DifficultPoint = new(128, 167);
            }
            else if (botActionName == BotActionName.SecretNemesisBase)
            {
                DifficultPoint = new(128, 254);
            }

            _logService.Log = MainResources.MenuWaiting;
            if (!GoToMainScreen()) return 0;
            _logService.Log = string.Empty;

            _logService.Log = MainResources.GoToMenu;
            if (!_inputService.Click(_detectionService.PointMainMenu, 1000, 1000, 3))
                return 0;

            _logService.Log = MainResources.SelectDungeonMenu;
            // If the dungeon menu icon is not found, a fixed screen position is clicked instead of
            // failing.
            if (!_imageProcessingService.SimpleImageSearch(GameImageResource.icon_menu_dungeons, ImageProcessingService.SearchArea.Right, 0.98, true, 5000, null, true, 50, 255))
            {
                if (!_inputService.Click(new System.Drawing.Point(948, 382), 0, 3000, 3))
                    return 0;
            }
            else
            {
                if (!_inputService.Click(default, 0, 3000, 3))
                    return 0;
            }
            _logService.Log = string.Empty;

            _logService.Log = MainResources.WaitingEnterToLocation;
            // The dungeon window is recognised by its exit icon, which has to appear both after
            // opening the menu and after selecting the tab.
            if (!_detectionService.Is(DetectionService.ElementName.IconExit, 10000)) return 0;

            if (!_inputService.Click(new System.Drawing.Point(371, 79), 0, 3000, 3))
                return 0;

            _logService.Log = botActionName.ToString();
            if (!_detectionService.Is(DetectionService.ElementName.IconExit, 10000)) return 0;

            if (!_inputService.Click(DifficultPoint, 0, 3000, 3))
                return 0;

            if (!_imageProcessingService.SimpleImageSearch(GameImageResource.button_enter, ImageProcessingService.SearchArea.RightBottom, 0.98, true, 5000, null, true, 0, 255))
                return 0;
            if (!_inputService.Click(default, 0, 3000, 3)) return 0;

            _logService.Log = MainResources.ClosingWindowForChoosingTeleportPoint;
            // Escape closes the teleport-point chooser that opens after pressing enter, before
            // looking for the go button.
            _inputService.KeyboardInput(VirtualKeyCodeFA.ESCAPE, 1000, 5000);

            if (_imageProcessingService.SimpleImageSearch(GameImageResource.button_go, ImageProcessingService.SearchArea.Bottom, 0.98, true, 0, null, true, 0, 255))
            {
                if (!_inputService.Click(default, 0, 5000, 3))
                    return 0;
            }

            // A close icon still showing after entry means the entry was refused; if the go button
            // is also still present, the dialog is closed and 2 is returned so the caller can
            // treat it apart from a failure.
            if (_detectionService.Is(DetectionService.ElementName.IconX))
            {
                if (_imageProcessingService.SimpleImageSearch(GameImageResource.button_go, ImageProcessingService.SearchArea.Bottom, 0.98, true, 0, null, true, 0, 255))
                {
                    _logService.Log = MainResources.ButtonOkFoundAppOnCd;

                    if (_detectionService.Is(DetectionService.ElementName.IconX))
                    {
                        _inputService.Click(_imageProcessingService.FoundCoords, 0, 1000, 3);
                    }

                    if (!_inputService.ClickQuit(0, 3000)) return 0;

                    return 2;
                }
                else
                {
                    _logService.Log = MainResources.ButtonOkDidntFoundAppOnCd;
                    return 0;
                }
            }
            else
            {
                _logService.Log = MainResources.ArrivedToLocationWaitForMainScreen;
                // Arrival is awaited for up to 300000 (five minutes at 1000 per second) before the
                // screen is cleaned up.
                if (!_detectionService.Is(DetectionService.ElementName.MainScreen, 300000)) return 0;

                if (_detectionService.Is(DetectionService.ElementName.IconX, 5000))
                {
                    if (!_inputService.Click(default, 0, 1000, 3))
                        return 0;
                }

                if (!GoToMainScreen(300000))
                    return 0;

                _logService.Log = string.Empty;

                return 1;
            }
        }

        /// <summary>
        /// Uses a teleport scroll if one is visible, waits for the main screen, then presses Y and
        /// F4. Returns false only if the main screen never appears; the power-save check that
        /// follows is retried once with F4, and its result does not change the return value.
        /// </summary>
        public bool TeleportAndAutohunt()
        {
            _logService.Log = MainResources.TeleportToPoint;
            if (_imageProcessingService.SimpleImageSearch(GameImageResource.icon_scroll_teleport, ImageProcessingService.SearchArea.Bottom, 0.98, true, 5000, null, true, 0, 255))
            {
                if (!_inputService.Click(default, 1000, 5000, 3))
                    return false;
            }

            _logService.Log = MainResources.WaitingForLoad;
            if (!GoToMainScreen()) return false;
            _logService.Log = string.Empty;


            _logService.Log = MainResources.AutoHuntEnable;
            _inputService.KeyboardInput(VirtualKeyCodeFA.Y, 1000, 0);

            _logService.Log = string.Empty;
            _logService.Log = MainResources.OnPowerMode;
            _inputService.KeyboardInput(VirtualKeyCodeFA.F4, 2000, 0);

            if (!_detectionService.Is(DetectionService.ElementName.PowerSaveScreen, 10000))
            {
                _logService.Log = MainResources.OnPowerModeWaitResult;
                _inputService.KeyboardInput(VirtualKeyCodeFA.F4, 2000, 0);

                _detectionService.Is(DetectionService.ElementName.PowerSaveScreen, 5000);
            }
            _logService.Log = string.Empty;

            return true;
        }
        /// <summary>
        /// Runs the hunting watch loop every 300 ms. Returns 0 on cancellation or a failed
        /// recovery, 1 when hunting ended normally (reset request, time limit, missing dungeon
        /// timer, already in a settlement), and 2 after a death, after teleporting out of a
        /// non-settlement main screen, or after an HP exit. stopwatch is the caller's running timer
        /// and is only read here.
        /// </summary>
        public int AutoHunt(ref Stopwatch stopwatch, int timeLimitMin, int minimumHpPercent)
        {
            _logService.Log = MainResources.AutohuntIsOn;
            Stopwatch stopwatch5min = Stopwatch.StartNew();
            while (true)
            {
                if (_cancellationService.NeedReturnToStart())
                {
                    _logService.ShowHpPercent = false;
                    return 0;
                }
                if (_logService.NeedActionsReset)
                {
                    _logService.ShowHpPercent = false;

                    TeleportToTown(); // * if stopping autohunt for fast stop

                    return 1;
                }

                // After 5 minutes, a click at a fixed point is made while power save is on, and
                // the 5-minute timer restarts; if power save is off then, the check repeats on
                // every pass until it is on.
                if (stopwatch5min.Elapsed.TotalMinutes >= 5)
                {
                    if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                    {
                        _logService.Log = MainResources.Hungoutcheck;
                        if (!_inputService.Click(new System.Drawing.Point(645, 318), 0, 0, 3))
                            return 0;

                        stopwatch5min.Restart();
                        _logService.Log = MainResources.AutohuntIsOn;
                    }
                }

                // Seeing the main screen without power save means hunting has stopped: inside a
                // settlement that counts as done (1), elsewhere the character is sent to town and
                // 2 is returned.
                if (!_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                {
                    if (_detectionService.Is(DetectionService.ElementName.MainScreen))
                    {
                        _logService.ShowHpPercent = false;

                        if (_detectionService.Is(DetectionService.ElementName.Settlement))
                        {
                            return 1;
                        }
                        else
                        {
                            TeleportToTown();

                            return 2;
                        }
                    }
                }

                if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen))
                {
                    // The display uses the Hours and Minutes components of the elapsed time, so 1
                    // hour 5 minutes shows as 1 and 5.
                    _logService.Log = $"{MainResources.AutohuntWorks} " +
                        $"{stopwatch.Elapsed.Hours}{MainResources.Hours} " +
                        $"{stopwatch.Elapsed.Minutes}{MainResources.Minutes}";

                    _imageProcessingService.HPPercent();

                    _logService.ShowHpPercent = true;

                    // The effective threshold is the larger of minimumHpPercent and 20; with a
                    // minimum of 10 the character still leaves at 20 percent, with 35 it leaves at
                    // 35. The break leads to the final return of 2.
                    if (_logService.HpPercent <= minimumHpPercent || _logService.HpPercent <= 20)
                    {
                        _logService.ShowHpPercent = false;
                        TeleportToTown();
                        break;
                    }
                    if (stopwatch.Elapsed.TotalMinutes >= timeLimitMin)
                    {
                        _logService.ShowHpPercent = false;
                        TeleportToTown();
                        return 1;
                    }
                }

                // While in power save, a missing dungeon timer icon is treated as the dungeon
                // having ended, and the character returns to town.
                if (_detectionService.Is(DetectionService.ElementName.PowerSaveScreen) && !_imageProcessingService.SimpleImageSearch(GameImageResource.icon_dungeon_timer, ImageProcessingService.SearchArea.Right, 0.97, true, 100, null, true, 0, 255))
                {
                    TeleportToTown();
                    return 1;
                }

                if (DeathScreen())
                {
                    _logService.ShowHpPercent = false;
                    return 2;
                }

                // Neither power save nor main screen means some dialog or transition is showing,
                // so GoToMainScreen is given up to 600000 to recover before the loop continues.
                if (!_detectionService.Is(DetectionService.ElementName.PowerSaveScreen) && !_detectionService.Is(DetectionService.ElementName.MainScreen))
                {
                    if (!GoToMainScreen(600000))
                        return 0;
                }

                Thread.Sleep(300);
            }
            return 2;
        }
    }
}
