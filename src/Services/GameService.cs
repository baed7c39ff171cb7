/*
 * Tracks running processes named "r2" that have a main window, and exposes them as a bindable game
 * list plus one selected game. UpdateGameListAsync loops forever on a background thread. Once a
 * second it rebuilds the list through GetGameListAsync, swaps it in only when the number of games
 * changes, and resets SelectedGame to an empty Game once no game remains. SetGameResolution
 * resizes the client area of the selected game's main window and ignores any failure.
 * Property-change notifications are raised from the polling thread, not the UI thread.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DRATEREX.Helpers;
using DRATEREX.MVVM.Models;
using DRATEREX.MVVM.ViewModels;

namespace DRATEREX.MVVM.Services
{
    public class GameService : BindableBase
    {
        public GameService()
        {
            GameList = new List<Game>();
        }

        /// <summary>
        /// Name used for the process lookup; any ".exe" in it is stripped before GetProcessesByName
        /// is called.
        /// </summary>
        private string _GameProcessName = "r2";
        private List<Game> _GameList = new List<Game>();
        /// <summary>
        /// Starts as a new Game instead of null, so SetGameResolution can read a handle before
        /// anything has been selected.
        /// </summary>
        private Game _SelectedGame = new Game();

        public List<Game> GameList
        {
            get => _GameList;
            set
            {
                // List equality here is by reference, so assigning the same instance raises
                // nothing and any new list always raises.
                if (Equals(_GameList, value)) return;
                _GameList = value;
                RaisePropertyChanged(nameof(GameList));
            }
        }

        public Game SelectedGame
        {
            get => _SelectedGame;
            set
            {
                if (Equals(_SelectedGame, value)) return;
                _SelectedGame = value;
                RaisePropertyChanged(nameof(SelectedGame));
            }
        }

        /// <summary>
        /// Reads processes on a task-pool thread and disposes each Process object after copying its
        /// handle, id and title. The list is filled only inside that task and returned after it
        /// completes.
        /// </summary>
        private async Task<List<Game>> GetGameListAsync()
        {
            var newList = new List<Game>();
            await Task.Factory.StartNew(() =>
            {
                foreach (Process process in Process.GetProcessesByName( _GameProcessName.Replace(".exe", string.Empty)))
                using (process)
                {
                    try
                    {
                        // Processes without a main window title are skipped, and so is one that
                        // exits or denies access while it is read; the others stay listed.
                        if (!string.IsNullOrEmpty(process.MainWindowTitle))
                        {
                            newList.Add(new Game
                            {
                                MainWindowHandle = process.MainWindowHandle,
                                ProcessId = process.Id,
                                MainWindowTitle = process.MainWindowTitle,
                                SubWindowHandle = IntPtr.Zero
                            });
                        }
                    }
                    catch { }
                }
            });

            return newList;
        }

        #region GameHandling
        /// <summary>
        /// The 1280x720 default is the client size the HP bar rectangle in ImageProcessingService
        /// is laid out for.
        /// </summary>
        public void SetGameResolution(int clientWidth = 1280, int clientHeight = 720)
        {
            try
            {
                WindowResizer.SetClientSize(SelectedGame.MainWindowHandle, clientWidth, clientHeight);
            }
            catch
            {
                // Ignoriere Fenstergrößen-Fehler
            }
        }

        public async Task UpdateGameListAsync()
        {
            // LongRunning gives the endless loop its own thread. The loop never exits, so the
            // returned task never completes and awaiting it never resumes.
            await Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        // Blocks this polling thread until the scan task has finished.
                        var newList = GetGameListAsync().GetAwaiter().GetResult();

                        // Only a change in count replaces the list, so games with equal counts
                        // keep the current list instance and SelectedGame.
                        if (newList.Count != GameList.Count)
                        {
                            GameList = newList;
                        }

                        // Once every game is gone, the selection is dropped so stale window
                        // handles are not used.
                        if (GameList.Count == 0)
                            SelectedGame = new Game();
                    }
                    catch { }

                    // Poll interval between process scans.
                    Thread.Sleep(1000);
                }
            }, TaskCreationOptions.LongRunning);
        }
        #endregion

        #region Game Window Detection

        #region P/Invoke Declarations

        // User32.dll function for enumerating windows
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd);

        // GetWindow command constants
        private enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        #endregion
        #endregion
    }
}
