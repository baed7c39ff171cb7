using System.Drawing;
using Microsoft.Extensions.DependencyInjection;
using DRATEREX.Core;
using DRATEREX.MVVM.Services;
using Xunit;
using SearchArea = DRATEREX.MVVM.Services.ImageProcessingService.SearchArea;

namespace DRATEREX.Tests
{
    /// <summary>
    /// No game window is selected, so the picture drawn here stands in for the game screen.
    /// </summary>
    public class ImageSearchTests
    {
        private readonly ServiceProvider _services = new ServiceCollection().AddBotServices().BuildServiceProvider();

        private ImageProcessingService ImageProcessing => _services.GetRequiredService<ImageProcessingService>();

        private readonly Bitmap _template = GameImageResource.button_ok;

        private void SetPicture(Bitmap image, params Point[] places)
        {
            var picture = new Bitmap(1280, 720);
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                graphics.Clear(Color.SlateGray);
                foreach (var place in places)
                    graphics.DrawImage(image, new Rectangle(place, image.Size));
            }
            _services.GetRequiredService<ScreenCaptureService>().Picture = picture;
        }

        private void AssertInMiddleHalf(Point point, Point leftTop)
        {
            Assert.InRange(point.X, leftTop.X + _template.Width / 4, leftTop.X + _template.Width - _template.Width / 4);
            Assert.InRange(point.Y, leftTop.Y + _template.Height / 4, leftTop.Y + _template.Height - _template.Height / 4);
        }

        [Theory]
        [InlineData(SearchArea.Full)]
        [InlineData(SearchArea.Right)]
        public void ATemplateDrawnOnceIsFoundInCapturePixels(SearchArea searchArea)
        {
            var place = new Point(900, 500);
            SetPicture(_template, place);

            Assert.True(ImageProcessing.SimpleImageSearch(_template, searchArea));

            Assert.Equal(place, ImageProcessing.FoundCoordsLT);
            Assert.Equal(place + _template.Size, ImageProcessing.FoundCoordsRB);
            AssertInMiddleHalf(ImageProcessing.FoundCoords, place);
        }

        [Fact]
        public void ATemplateDrawnTwiceFailsAsOnlyMatchAndGivesBothPlacesOtherwise()
        {
            var first = new Point(100, 100);
            var second = new Point(700, 400);
            SetPicture(_template, first, second);

            Assert.False(ImageProcessing.SimpleImageSearch(_template, onlyOneMatch: true));
            Assert.True(ImageProcessing.SimpleImageSearch(_template, onlyOneMatch: false));

            Assert.Equal(2, ImageProcessing.FoundMultiCoords.Count);
            var (near, far) = ImageProcessing.FoundMultiCoords[0].X < 400
                ? (ImageProcessing.FoundMultiCoords[0], ImageProcessing.FoundMultiCoords[1])
                : (ImageProcessing.FoundMultiCoords[1], ImageProcessing.FoundMultiCoords[0]);
            AssertInMiddleHalf(near, first);
            AssertInMiddleHalf(far, second);
        }

        [Fact]
        public void CustomCoordinatesOutsideThePictureFail()
        {
            SetPicture(_template, new Point(1100, 650));

            Assert.True(ImageProcessing.SimpleImageSearch(_template, SearchArea.Custom, customCoords: new[] { 1000, 600, 1280, 720 }));
            Assert.False(ImageProcessing.SimpleImageSearch(_template, SearchArea.Custom, customCoords: new[] { 1000, 600, 1400, 800 }));
        }

        [Fact]
        public void MaskMaxWhiteLeavesTheTemplatesBrightPixelsOutOfTheMatch()
        {
            // A white frame around a grey pattern; on screen the pattern sits on the background.
            var template = new Bitmap(40, 40);
            var picture = new Bitmap(1280, 720);
            var random = new System.Random(1);
            using (Graphics graphics = Graphics.FromImage(picture))
                graphics.Clear(Color.SlateGray);
            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 40; y++)
                {
                    bool inner = x >= 10 && x < 30 && y >= 10 && y < 30;
                    int value = random.Next(30, 200);
                    template.SetPixel(x, y, inner ? Color.FromArgb(value, value, value) : Color.White);
                    if (inner)
                        picture.SetPixel(500 + x, 300 + y, template.GetPixel(x, y));
                }
            _services.GetRequiredService<ScreenCaptureService>().Picture = picture;

            Assert.False(ImageProcessing.SimpleImageSearch(template));
            Assert.True(ImageProcessing.SimpleImageSearch(template, maskMinBlack: 20, maskMaxWhite: 220));
            Assert.Equal(new Point(500, 300), ImageProcessing.FoundCoordsLT);
            Assert.True(ImageProcessing.SimpleImageSearch(template, maskMaxWhite: 220));
        }

        [Fact]
        public void HPPercentReadsTheRedShareOfTheBar()
        {
            var picture = new Bitmap(1280, 720);
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                graphics.Clear(Color.Black);
                graphics.FillRectangle(Brushes.Red, 20, 15, 144, 10);
            }
            _services.GetRequiredService<ScreenCaptureService>().Picture = picture;

            ImageProcessing.HPPercent();

            Assert.Equal(60, _services.GetRequiredService<LogService>().HpPercent);
        }

        [Fact]
        public void IsFindsAnElementWhereItIsDrawnAndNotOnABlankPicture()
        {
            var detection = _services.GetRequiredService<DetectionService>();
            Assert.False(detection.Is(DetectionService.ElementName.IconX));

            SetPicture(GameImageResource.icon_x, new Point(1200, 20));

            Assert.True(detection.Is(DetectionService.ElementName.IconX));
            Assert.Equal(new Point(1200, 20), ImageProcessing.FoundCoordsLT);
            Assert.False(detection.Is(DetectionService.ElementName.MainScreen));
        }

        [Fact]
        public void GoToMainScreenEndsAtOnceOnTheMainScreen()
        {
            SetPicture(GameImageResource.main_screen, new Point(1100, 40));

            Assert.True(_services.GetRequiredService<MiniActionsService>().GoToMainScreen(1000));
        }
    }
}
