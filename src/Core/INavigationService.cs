namespace DRATEREX.Core
{
    public interface INavigationService
    {
        ViewModel CurrentView { get; }

        void NavigateTo<TViewModel>() where TViewModel : ViewModel;
    }
}
