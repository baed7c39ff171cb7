using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.Core;
using DRATEREX.MVVM.Services;
using DRATEREX.MVVM.ViewModels;

namespace DRATEREX
{
    public partial class App : Application
    {
        public new static App Current => (App)Application.Current;

        public IServiceProvider Services { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var services = new ServiceCollection();
            services.AddBotServices();
            services.AddSingleton<MainWindow>();
            Services = services.BuildServiceProvider();

            _ = Services.GetRequiredService<GameService>().UpdateGameListAsync();
            Services.GetRequiredService<NavigationService>().NavigateTo<DailySettingsViewModel>();
            Services.GetRequiredService<MainWindow>().Show();
        }
    }
}
