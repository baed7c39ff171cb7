/*
 * Lets the user reorder the bot's daily actions and open one for editing. The up and down commands
 * shift an action's Priority by one against its neighbour, rebuild BotCore.DailyActions as a new
 * ObservableCollection sorted by Priority, then renumber every priority from 1. GoToActionItem
 * sets SelectedAction before navigating to DailySettingsItemViewModel. Each read of a command
 * property builds a new AsyncCommand whose CanExecute check calls the matching Can method.
 */
using DevExpress.Mvvm;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRATEREX.Core;
using DRATEREX.MVVM.Models;
using DRATEREX.MVVM.Services;

namespace DRATEREX.MVVM.ViewModels
{
    public class DailySettingsViewModel : ViewModel
    {
        private NavigationService _navigationService;

        public DailySettingsViewModel(BotCore botCore, LogService logService, NavigationService navigationService)
        {
            BotCore = botCore;
            LogService = logService;
            _navigationService = navigationService;
        }

        private BotCore _botCore;
        public BotCore BotCore
        {
            get { return _botCore; }
            set
            {
                if (Equals(_botCore, value)) return;
                _botCore = value;
                RaisePropertyChanged("CaptchaProperties");
                RaisePropertyChanged("MainProperties");
                RaisePropertyChanged("DailyProperties");
            }
        }

        private LogService _logService;
        public LogService LogService
        {
            get { return _logService; }
            set
            {
                if (Equals(_logService, value)) return;
                _logService = value;
                RaisePropertyChanged(nameof(LogService));
            }
        }

        private BotAction _selectedAction;
        public BotAction SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                if (Equals(_selectedAction, value)) return;
                _selectedAction = value;
                RaisePropertyChanged(nameof(SelectedAction));
            }
        }

        public ICommand ActionUpCommand
        {
            get
            {
                return new AsyncCommand<BotAction>(
                    p =>
                    {
                        return ActionUp(p);
                    },
                    p =>
                    {
                        return CanActionUp(p);
                    }
                    );
            }
        }

        /// <summary>
        /// True only when the action sits at index 1 or later; IndexOf returns -1 for an action not
        /// in the list, so that case is also false. Any exception, such as BotCore or DailyActions
        /// being null, yields false.
        /// </summary>
        private bool CanActionUp(BotAction actionParam)
        {
            try
            {
                var index = BotCore.DailyActions.IndexOf(actionParam);
                if (index < 1) return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public ICommand ActionDownCommand
        {
            get
            {
                return new AsyncCommand<BotAction>(
                    p =>
                    {
                        return ActionDown(p);
                    },
                    p =>
                    {
                        return CanActionDown(p);
                    }
                    );
            }
        }

        /// <summary>
        /// False for the last item. On an empty list Count-1 is -1, so index -1 gives false. For a
        /// missing action in a non-empty list, -1 is below Count-1 and this returns true;
        /// ActionDown's Contains check then makes the move a no-op.
        /// </summary>
        private bool CanActionDown(BotAction actionParam)
        {
            try
            {
                var index = BotCore.DailyActions.IndexOf(actionParam);
                if (index >= BotCore.DailyActions.Count-1) return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public ICommand GoToActionItemCommand
        {
            get {
                return new AsyncCommand<BotAction>(
                    p => { return GoToActionItem(p); }
                    );
            }
        }



        /// <summary>
        /// The whole move runs on a thread-pool thread through Task.Run.
        /// </summary>
        private async Task ActionUp(BotAction actionParam)
        {
            await Task.Run(() =>
            {
                if (!BotCore.DailyActions.Contains(actionParam)) return;
                var index = BotCore.DailyActions.IndexOf(actionParam);
                if (index < 1) return;

                // change priority
                BotCore.DailyActions.ElementAt(index).Priority--;
                // With priorities kept at 1..n, this swaps the two neighbours after sorting:
                // moving index 2 of [a1,b2,c3] gives a1,b2,c2 then b3, so OrderBy yields [a,c,b].
                BotCore.DailyActions.ElementAt(index - 1).Priority++;

                // Replaces the collection instance instead of moving items within it; the new list
                // is built from the old one ordered by Priority.
                BotCore.DailyActions = new System.Collections.ObjectModel.ObservableCollection<BotAction>(BotCore.DailyActions.OrderBy(x => x.Priority));

                // Renumbering to 1..n keeps priorities consecutive, which the next one-step swap
                // relies on to exchange exactly two neighbours.
                for(int i = 0; i<BotCore.DailyActions.Count; i++)
                {
                    BotCore.DailyActions.ElementAt(i).Priority = i + 1;
                }
            });
        }

        private async Task ActionDown(BotAction actionParam)
        {
            await Task.Run(() =>
            {
                if (!BotCore.DailyActions.Contains(actionParam)) return;
                var index = BotCore.DailyActions.IndexOf(actionParam);
                if (index >= BotCore.DailyActions.Count-1) return;

                // change priority
                BotCore.DailyActions.ElementAt(index).Priority++;
                // Mirror of ActionUp: moving index 0 of [a1,b2,c3] gives a2 and b1, so sorting
                // yields [b,a,c].
                BotCore.DailyActions.ElementAt(index + 1).Priority--;

                BotCore.DailyActions = new System.Collections.ObjectModel.ObservableCollection<BotAction>(BotCore.DailyActions.OrderBy(x => x.Priority));

                for (int i = 0; i < BotCore.DailyActions.Count; i++)
                {
                    BotCore.DailyActions.ElementAt(i).Priority = i + 1;
                }
            });

        }

        private async Task GoToActionItem(BotAction actionParam)
        {
            // SelectedAction is assigned on the calling thread before navigation starts on the
            // thread pool.
            SelectedAction = actionParam;
            await Task.Run(() =>
            {
                _navigationService.NavigateTo<DailySettingsItemViewModel>();
            });
        }
    }
}
