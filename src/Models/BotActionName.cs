namespace DRATEREX.MVVM.Models
{
    public enum BotActionName
    {
        BookmarkLocation,
        AndroidJunkyard,
        SecretNemesisBase
    }
}
