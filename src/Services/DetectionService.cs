using System.Drawing;

namespace DRATEREX.MVVM.Services
{
    /// <summary>
    /// Recognises the game's screens and elements by their templates in GameImageResource.
    /// </summary>
    public class DetectionService(ImageProcessingService imageProcessingService)
    {
        private readonly ImageProcessingService _imageProcessingService = imageProcessingService;

        public enum ElementName
        {
            IconX,
            IconExit,
            ButtonOk,
            MainScreen,
            PowerSaveScreen,
            StartScreen,
            AutoMoving,
            DeathScreen,
            IconTeleportToTown,
            Settlement
        }

        /// <summary>
        /// The main-menu button in the 1280x720 client.
        /// </summary>
        public Point PointMainMenu { get; } = new Point(1245, 35);

        /// <summary>
        /// True when the element's template is found once in its search area within waitMS;
        /// FoundCoords then holds a point on it.
        /// </summary>
        public bool Is(ElementName elementName, int waitMS = 0)
        {
            var (template, searchArea) = elementName switch
            {
                ElementName.IconX => (GameImageResource.icon_x, ImageProcessingService.SearchArea.RightTop),
                ElementName.IconExit => (GameImageResource.icon_exit, ImageProcessingService.SearchArea.RightTop),
                ElementName.ButtonOk => (GameImageResource.button_ok, ImageProcessingService.SearchArea.Bottom),
                ElementName.MainScreen => (GameImageResource.main_screen, ImageProcessingService.SearchArea.RightTop),
                ElementName.PowerSaveScreen => (GameImageResource.power_save_screen, ImageProcessingService.SearchArea.Center),
                ElementName.StartScreen => (GameImageResource.start_screen, ImageProcessingService.SearchArea.RightBottom),
                ElementName.AutoMoving => (GameImageResource.auto_moving, ImageProcessingService.SearchArea.Center),
                ElementName.DeathScreen => (GameImageResource.death_screen, ImageProcessingService.SearchArea.Center),
                ElementName.IconTeleportToTown => (GameImageResource.icon_teleport_to_town, ImageProcessingService.SearchArea.Full),
                _ => (GameImageResource.settlement, ImageProcessingService.SearchArea.RightTop)
            };

            return _imageProcessingService.SimpleImageSearch(template, searchArea, waitMS: waitMS);
        }
    }
}
