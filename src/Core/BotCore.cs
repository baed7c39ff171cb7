using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using DRATEREX.MVVM.Models;

namespace DRATEREX.Core
{
    /// <summary>
    /// Holds the daily actions in the order of their priorities, one for each dungeon.
    /// </summary>
    public class BotCore : BindableBase
    {
        public BotCore()
        {
            DailyActions = new ObservableCollection<BotAction>
            {
                new BotAction { Name = BotActionName.AndroidJunkyard, Priority = 1 },
                new BotAction { Name = BotActionName.SecretNemesisBase, Priority = 2 }
            };
        }

        private ObservableCollection<BotAction> _dailyActions;
        public ObservableCollection<BotAction> DailyActions
        {
            get { return _dailyActions; }
            set
            {
                if (Equals(_dailyActions, value)) return;
                _dailyActions = value;
                RaisePropertyChanged(nameof(DailyActions));
            }
        }
    }
}
