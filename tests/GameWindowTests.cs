using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.Core;
using DRATEREX.MVVM.Models;
using DRATEREX.MVVM.Services;
using Xunit;

namespace DRATEREX.Tests
{
    public class GameWindowTests
    {
        private readonly ServiceProvider _services = new ServiceCollection().AddBotServices().BuildServiceProvider();

        [Fact]
        public async Task UpdateGameListKeepsTheListAndDropsAClosedSelectionWithoutClients()
        {
            var gameService = _services.GetRequiredService<GameService>();
            var closed = new Game { MainWindowHandle = new IntPtr(42), MainWindowTitle = "closed" };
            gameService.SelectedGame = closed;
            var changes = new ConcurrentQueue<string>();
            gameService.PropertyChanged += (sender, e) => changes.Enqueue(e.PropertyName);

            _ = gameService.UpdateGameListAsync();
            await Task.Delay(2500);

            Assert.DoesNotContain(nameof(GameService.GameList), changes);
            Assert.Contains(nameof(GameService.SelectedGame), changes);
            Assert.Equal(IntPtr.Zero, gameService.SelectedGame.MainWindowHandle);
        }

        [Fact]
        public void InputStopsWithoutPostingWhenAStopIsAskedForDuringTheWait()
        {
            var input = _services.GetRequiredService<InputService>();
            var cancellation = _services.GetRequiredService<CancellationService>();
            var stopwatch = Stopwatch.StartNew();
            _ = Task.Delay(200).ContinueWith(_ => cancellation.NeedToStop = true);

            // Posting would call user32, which is not here: reaching it would throw.
            Assert.False(input.Click(new Point(10, 10), 5000, 0, 3));
            Assert.False(input.KeyboardInput(VirtualKeyCodeFA.Y, 5000, 0));
            Assert.False(input.ClickQuit(0, 0));
            Assert.InRange(stopwatch.ElapsedMilliseconds, 200, 2000);
        }
    }
}
