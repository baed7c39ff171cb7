using DRATEREX.Core;

namespace DRATEREX.MVVM.ViewModels
{
    /// <summary>
    /// The screen of one daily action: DailySettingsViewModel.SelectedAction.
    /// </summary>
    public class DailySettingsItemViewModel(DailySettingsViewModel dailySettingsViewModel) : ViewModel
    {
        public DailySettingsViewModel DailySettingsViewModel { get; } = dailySettingsViewModel;
    }
}
