// Replacement of Prism, written from how this app calls it: BindableBase and the view model locator.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Unity;
using Unity.Resolution;
using Prism.Navigation;
using Prism.Unity;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Pages with AutowireViewModel="True" get MELREVIO.ViewModels.XPageViewModel for MELREVIO.Views.XPage
    /// as BindingContext, resolved by the app's container with a navigation service bound to the page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = bindable as Page;
            var container = PrismApplication._current?._container;
            if (page == null || !(bool)newValue || container == null)
                return;
            var viewType = page.GetType();
            // Names ending in View also get ViewModel appended here, while Prism's default
            // convention appends only Model to them.
            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            var viewModelType = viewType.Assembly.GetType(viewModelName);
            if (viewModelType == null)
                return;
            page.BindingContext = container.Resolve(viewModelType, null,
                new DependencyOverride(typeof(INavigationService), new PageNavigationService(page)));
        }
    }
}
