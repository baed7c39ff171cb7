using System.Windows;
using DRATEREX.MVVM.Services;
using DRATEREX.MVVM.ViewModels;

namespace DRATEREX
{
    public partial class MainWindow : Window
    {
        public MainWindow(GameService gameService, NavigationService navigationService, LogService logService)
        {
            GameService = gameService;
            NavigationService = navigationService;
            LogService = logService;
            InitializeComponent();
            DataContext = this;
        }

        public GameService GameService { get; }

        public NavigationService NavigationService { get; }

        public LogService LogService { get; }

        private void SetGameResolution_Click(object sender, RoutedEventArgs e)
        {
            GameService.SetGameResolution();
        }

        private void DailySettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.NavigateTo<DailySettingsViewModel>();
        }
    }
}
