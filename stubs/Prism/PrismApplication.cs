// Replacement of Prism, written from how this app calls it: the application base with its Unity container.
using System.ComponentModel;
using Xamarin.Forms;
using Unity;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;

namespace Prism
{
    public interface IPlatformInitializer
    {
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TPage>() where TPage : Page;
    }

    internal class ContainerRegistry : IContainerRegistry
    {
        readonly IUnityContainer _container;

        public ContainerRegistry(IUnityContainer container)
        {
            _container = container;
        }

        public void RegisterForNavigation<TPage>() where TPage : Page
        {
            _container.RegisterType(typeof(object), typeof(TPage), typeof(TPage).Name);
        }
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        internal static PrismApplication _current;

        internal readonly IUnityContainer _container;

        /// <summary>
        /// Parameters of the GoBackAsync under way, handed to the view models when its pop happens.
        /// </summary>
        internal NavigationParameters _backParameters;

        NavigationPage _navigationPage;

        /// <summary>
        /// The initializer is ignored, while Prism has it register the platform's types alongside
        /// RegisterTypes.
        /// </summary>
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            _current = this;
            _container = new UnityContainer();
            _container.RegisterInstance<IEventAggregator>(new EventAggregator());
            _container.RegisterInstance<IPageDialogService>(new PageDialogService());
            _container.RegisterFactory<INavigationService>(c => new PageNavigationService(null));
            PropertyChanged += OnApplicationPropertyChanged;
            ModalPopped += (sender, e) => OnPagePopped(e.Modal);
            RegisterTypes(new ContainerRegistry(_container));
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        internal NavigationPage CurrentNavigationPage()
        {
            return MainPage as NavigationPage;
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the NavigationPage's current page.
        /// </summary>
        internal Page TopPage()
        {
            if (MainPage == null)
                return null;
            var modalStack = MainPage.Navigation.ModalStack;
            if (modalStack.Count > 0)
                return modalStack[modalStack.Count - 1];
            return CurrentNavigationPage()?.CurrentPage ?? MainPage;
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainPage) || MainPage == _navigationPage)
                return;
            if (_navigationPage != null)
                _navigationPage.Popped -= OnNavigationPagePopped;
            _navigationPage = MainPage as NavigationPage;
            if (_navigationPage != null)
                _navigationPage.Popped += OnNavigationPagePopped;
        }

        void OnNavigationPagePopped(object sender, NavigationEventArgs e)
        {
            OnPagePopped(e.Page);
        }

        /// <summary>
        /// Every pop, by GoBackAsync or by the device's back button, comes here once.
        /// </summary>
        void OnPagePopped(Page popped)
        {
            var parameters = _backParameters ?? new NavigationParameters();
            _backParameters = null;
            parameters._mode = NavigationMode.Back;
            (popped.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            (TopPage()?.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
            (popped.BindingContext as IDestructible)?.Destroy();
        }
    }
}
