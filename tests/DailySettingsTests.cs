using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.Core;
using DRATEREX.MVVM.Models;
using DRATEREX.MVVM.Services;
using DRATEREX.MVVM.ViewModels;
using Xunit;

namespace DRATEREX.Tests
{
    public class DailySettingsTests
    {
        private readonly ServiceProvider _services = new ServiceCollection().AddBotServices().BuildServiceProvider();

        private DailySettingsViewModel ViewModel => _services.GetRequiredService<DailySettingsViewModel>();

        private BotCore BotCore => _services.GetRequiredService<BotCore>();

        [Fact]
        public async Task ActionUpAndDownSwapWithTheNeighbourAndKeepPriorities()
        {
            var first = BotCore.DailyActions[0];
            var second = BotCore.DailyActions[1];

            await ((AsyncCommand<BotAction>)ViewModel.ActionUpCommand).ExecuteAsync(second);
            Assert.Equal(new[] { second, first }, BotCore.DailyActions);
            Assert.Equal(new[] { 1, 2 }, BotCore.DailyActions.Select(a => a.Priority));

            await ((AsyncCommand<BotAction>)ViewModel.ActionDownCommand).ExecuteAsync(second);
            Assert.Equal(new[] { first, second }, BotCore.DailyActions);
            Assert.Equal(new[] { 1, 2 }, BotCore.DailyActions.Select(a => a.Priority));
        }

        [Fact]
        public void UpCannotRunForTheFirstActionNorDownForTheLast()
        {
            var first = BotCore.DailyActions.First();
            var last = BotCore.DailyActions.Last();

            Assert.False(ViewModel.ActionUpCommand.CanExecute(first));
            Assert.True(ViewModel.ActionUpCommand.CanExecute(last));
            Assert.False(ViewModel.ActionDownCommand.CanExecute(last));
            Assert.True(ViewModel.ActionDownCommand.CanExecute(first));
        }

        [Fact]
        public async Task OpeningAnActionShowsItOnTheItemScreen()
        {
            var action = BotCore.DailyActions.Last();

            await ((AsyncCommand<BotAction>)ViewModel.GoToActionItemCommand).ExecuteAsync(action);

            var item = Assert.IsType<DailySettingsItemViewModel>(_services.GetRequiredService<NavigationService>().CurrentView);
            Assert.Same(action, item.DailySettingsViewModel.SelectedAction);
        }
    }
}
