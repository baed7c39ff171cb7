/*
 * Holds the currently shown view model and swaps it on request, building each new one through an
 * injected factory; CurrentView raises change notification only when it actually changes.
 */
using System;
using DevExpress.Mvvm;
using DRATEREX.Core;

namespace DRATEREX.MVVM.Services
{
    public class NavigationService : BindableBase, INavigationService
    {
        /// <summary>
        /// Maps a view model type to an instance, so the container decides lifetimes.
        /// </summary>
        private readonly Func<Type, ViewModel> _viewModelFactory;
        private ViewModel _currentView;

        //генерация фабрикой (необходимо для Scoped и Singleton)
        public NavigationService(Func<Type, ViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public ViewModel CurrentView
        {
            get => _currentView;
            set
            {
                // Assigning the same view again raises no notification.
                if (Equals(_currentView, value))
                    return;

                _currentView = value;
                RaisePropertyChanged(nameof(CurrentView));
            }
        }


        public void NavigateTo<TViewModel>() where TViewModel : ViewModel
        {
            // The factory is called on every navigation.
            var viewModel = _viewModelFactory(typeof(TViewModel));
            CurrentView = viewModel;
        }
    }
}
