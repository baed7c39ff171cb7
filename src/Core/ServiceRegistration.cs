using System;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.MVVM.Models.BotActions.HuntActions;
using DRATEREX.MVVM.Services;
using DRATEREX.MVVM.ViewModels;

namespace DRATEREX.Core
{
    public static class ServiceRegistration
    {
        /// <summary>
        /// Registers every service, view model and bot setting of the program as a singleton.
        /// </summary>
        public static IServiceCollection AddBotServices(this IServiceCollection services)
        {
            services.AddSingleton<GameService>();
            services.AddSingleton<ScreenCaptureService>();
            services.AddSingleton<LogService>();
            services.AddSingleton<ImageProcessingService>();
            services.AddSingleton<CancellationService>();
            services.AddSingleton<StatisticsService>();
            services.AddSingleton<InputService>();
            services.AddSingleton<DetectionService>();
            services.AddSingleton<MiniActionsService>();
            services.AddSingleton<BotCore>();
            services.AddSingleton<BookmarkLocation>();
            services.AddSingleton<Func<Type, ViewModel>>(provider => type => (ViewModel)provider.GetRequiredService(type));
            services.AddSingleton<NavigationService>();
            services.AddSingleton<DailySettingsViewModel>();
            services.AddSingleton<DailySettingsItemViewModel>();
            return services;
        }
    }
}
