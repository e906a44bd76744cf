using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using Prism.Mvvm;
using Prism.Navigation;
using Prism.Events;
using Prism.Services;

namespace Cyrotor.ViewModels
{
    /// <summary>
    /// View model base - not overly tied to Prism
    /// </summary>
	public class ViewModelBase : BindableBase, INavigationAware, INavigatedAware, INavigatingAware, IDestructible
    {
        #region data

        public bool _isBusy;

        private bool _isVisible = false;

        /// <summary>
        /// Cleared while a navigation is running, so a double tap cannot start a second one.
        /// </summary>
        private bool _canNavigate = true; // making sure double clicks navigate commands behave as expected

        protected INavigationService _navigationService;

        protected IEventAggregator _eventAggregator;

        protected IPageDialogService _pageDialogService;

        #endregion data

        public ViewModelBase()
        {
            _isBusy = false;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// Being async void, any exception here is not seen by the caller, and CanNavigate would
        /// stay false.
        /// </summary>
        private async void Navigate(string target)
        {
            CanNavigate = false;
            await _navigationService.NavigateAsync(target);
            CanNavigate = true;
        }
        /// <summary>
        /// Some items are not visible from initialization, like background panels,
        /// some updates may be skipped in those cases if the user returns from another
        /// page before the operation was complete 
        /// </summary>
        public bool VmIsVisible {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        /// <summary>
        /// Navigation callbacks called by Prism
        /// </summary>
        #region -------------- Overrides --------------------

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        #endregion


        /// <summary>
        /// Custom methods to enforce rules about when our page's viewmodels
        /// are handling events (or should during idle)
        /// </summary>
        #region -------------- Virtual methods -----------------
        public virtual void ViewIsAppearing(string page = "")
        {
            // The base marks the view model visible; an override has to call it or the
            // visibility-based skips go wrong.
            VmIsVisible = true;
        }

        public virtual void ViewIsDisappearing()
        {
            VmIsVisible = false;
        }

        /// <summary>
        /// Returning false leaves the back navigation to the default handling.
        /// </summary>
        public virtual bool DeviceNavigateBackRequest()
        {
            VmIsVisible = false;
            return false;
        }
        #endregion

        public virtual void Destroy()
        {
        }
    }
}
