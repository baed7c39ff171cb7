using DevExpress.Mvvm;
using DRATEREX.MVVM.Models;

namespace DRATEREX.MVVM.Services
{
    /// <summary>
    /// What the bot is doing, shown by the UI.
    /// </summary>
    public class LogService : BindableBase
    {
        private string _Log = string.Empty;

        public string Log
        {
            get => _Log;
            set
            {
                if (_Log == value) return;
                _Log = value;
                RaisePropertyChanged(nameof(Log));
            }
        }

        private BotActionName _CurrentAction;

        public BotActionName CurrentAction
        {
            get => _CurrentAction;
            set
            {
                if (_CurrentAction == value) return;
                _CurrentAction = value;
                RaisePropertyChanged(nameof(CurrentAction));
            }
        }

        private bool _ShowHpPercent;

        public bool ShowHpPercent
        {
            get => _ShowHpPercent;
            set
            {
                if (_ShowHpPercent == value) return;
                _ShowHpPercent = value;
                RaisePropertyChanged(nameof(ShowHpPercent));
            }
        }

        private int _HpPercent;

        public int HpPercent
        {
            get => _HpPercent;
            set
            {
                if (_HpPercent == value) return;
                _HpPercent = value;
                RaisePropertyChanged(nameof(HpPercent));
            }
        }

        private bool _NeedActionsReset;

        public bool NeedActionsReset
        {
            get => _NeedActionsReset;
            set
            {
                if (_NeedActionsReset == value) return;
                _NeedActionsReset = value;
                RaisePropertyChanged(nameof(NeedActionsReset));
            }
        }
    }
}
