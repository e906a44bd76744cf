// Replacement of Prism, written from how this app calls it: page navigation by registered name.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Unity;
using Unity.Resolution;
using Prism.Unity;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        Task GoBackAsync(NavigationParameters parameters = null);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);

        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public enum NavigationMode
    {
        Back,
        New
    }

    public class NavigationParameters
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal NavigationMode _mode = NavigationMode.New;

        public object this[string key]
        {
            get { return _values.TryGetValue(key, out var value) ? value : null; }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public NavigationMode GetNavigationMode()
        {
            return _mode;
        }
    }

    /// <summary>
    /// Bound to the page whose view model it was handed to (null: the top page); the page's
    /// NavigationPage is looked up on each call, as the page may not be inside one yet when bound.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        internal Page _page;

        public PageNavigationService(Page page)
        {
            _page = page;
        }

        public async Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            var app = PrismApplication._current;
            parameters = parameters ?? new NavigationParameters();
            parameters._mode = NavigationMode.New;
            var navigation = new PageNavigationService(null);
            var page = (Page)app._container.Resolve(typeof(object), name,
                new DependencyOverride(typeof(INavigationService), navigation));
            navigation._page = page;
            var fromPage = app.TopPage();
            (page.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            if (useModalNavigation == true)
                await app.MainPage.Navigation.PushModalAsync(page, animated);
            else
                await ((_page?.Parent as NavigationPage) ?? app.CurrentNavigationPage()).PushAsync(page, animated);
            (fromPage?.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            (page.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Pops the top modal page, else the NavigationPage's current page. The view model calls are
        /// made by PrismApplication when the pop happens, as for a pop by the device's back button.
        /// </summary>
        public async Task GoBackAsync(NavigationParameters parameters = null)
        {
            var app = PrismApplication._current;
            app._backParameters = parameters ?? new NavigationParameters();
            try
            {
                if (app.MainPage.Navigation.ModalStack.Count > 0)
                    await app.MainPage.Navigation.PopModalAsync();
                else
                    await ((_page?.Parent as NavigationPage) ?? app.CurrentNavigationPage()).PopAsync();
            }
            finally
            {
                app._backParameters = null;
            }
        }
    }
}
