using System.Collections.Generic;
using DRATEREX.MVVM.Models;

namespace DRATEREX.MVVM.Services
{
    public class StatisticsService
    {
        public Dictionary<StatisticsType, int> Counts { get; } = new Dictionary<StatisticsType, int>();

        public void CountPlus(StatisticsType statisticsType)
        {
            Counts.TryGetValue(statisticsType, out int count);
            Counts[statisticsType] = count + 1;
        }
    }
}
