namespace DRATEREX.MVVM.Models.BotActions.HuntActions
{
    /// <summary>
    /// Hunting at a bookmarked location; the bot stops once DeathCount reaches DeathLimit.
    /// </summary>
    public class BookmarkLocation : BotAction
    {
        public BookmarkLocation()
        {
            Name = BotActionName.BookmarkLocation;
        }

        public int DeathCount { get; set; }

        public int DeathLimit { get; set; } = 3;
    }
}
