namespace DRATEREX.MVVM.Services
{
    public class CancellationService
    {
        public bool NeedToStop { get; set; }

        /// <summary>
        /// True while a stop is asked for.
        /// </summary>
        public bool NeedReturnToStart()
        {
            return NeedToStop;
        }
    }
}
