namespace DRATEREX.MVVM.Models
{
    public enum StatisticsType
    {
        KILLED
    }
}
