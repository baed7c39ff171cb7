namespace DRATEREX.MVVM.Models
{
    public class BotAction
    {
        public BotActionName Name { get; set; }

        public int Priority { get; set; }
    }
}
