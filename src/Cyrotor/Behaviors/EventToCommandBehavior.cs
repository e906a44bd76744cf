/*
 * Bridges a view event to an ICommand through reflection. On attach, the behaviour copies the
 * view's BindingContext, follows its changes, and subscribes a delegate built from OnEvent to the
 * event named by EventName. When that event fires, OnEvent converts the args through
 * EventArgsConverter when one is set, and runs Command only if CanExecute allows. Changing
 * EventName while attached moves the subscription from the old event to the new one. Detaching
 * unsubscribes, unhooks the context handler and clears both references.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the attached view fires. The parameter is the event
    /// args passed through EventArgsConverter when one is set. The behaviour takes the view's
    /// BindingContext, so its properties bind against the page's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        /// <summary>
        /// Its change callback re-subscribes only while attached; before that, OnAttachedTo
        /// registers whatever name is set by then.
        /// </summary>
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null,
                propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsConverterProperty =
            BindableProperty.Create("EventArgsConverter", typeof(IValueConverter), typeof(EventToCommandBehavior));

        View _associatedObject;
        /// <summary>
        /// The delegate actually added to the event; RemoveEventHandler needs this same instance,
        /// so it is kept until deregistration.
        /// </summary>
        Delegate _eventHandler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IValueConverter EventArgsConverter
        {
            get { return (IValueConverter)GetValue(EventArgsConverterProperty); }
            set { SetValue(EventArgsConverterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            // Behaviours do not pick up the view's BindingContext by themselves, so it is copied
            // here and refreshed by OnBindingContextChanged, letting bindings on Command and
            // EventArgsConverter resolve against the view's data.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Unsubscribe before _associatedObject is cleared, because DeregisterEvent returns
            // early without it.
            DeregisterEvent(EventName);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            BindingContext = null;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject.BindingContext;
        }

        void RegisterEvent(string name)
        {
            // An empty or whitespace name, or a detached behaviour, does nothing; a name the
            // view's runtime type has no event for throws ArgumentException.
            if (string.IsNullOrWhiteSpace(name) || (_associatedObject == null))
                return;

            EventInfo eventInfo = _associatedObject.GetType().GetRuntimeEvent(name);
            if (eventInfo == null)
                throw new ArgumentException(string.Format("EventToCommandBehavior: no event '{0}' on {1}", name, _associatedObject.GetType().Name));

            MethodInfo methodInfo = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod("OnEvent");
            // OnEvent takes (object, object), so the delegate can be bound to any handler type
            // whose sender and args are reference types, such as
            // EventHandler<ItemTappedEventArgs>, through delegate parameter contravariance.
            _eventHandler = methodInfo.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(_associatedObject, _eventHandler);
        }

        void DeregisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || (_associatedObject == null) || (_eventHandler == null))
                return;

            EventInfo eventInfo = _associatedObject.GetType().GetRuntimeEvent(name);
            eventInfo.RemoveEventHandler(_associatedObject, _eventHandler);
            // Cleared so that a second call, or a later detach, does nothing.
            _eventHandler = null;
        }

        void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
                return;

            object parameter = eventArgs;
            if (EventArgsConverter != null)
                parameter = EventArgsConverter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);

            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }

        static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior._associatedObject == null)
                return;

            // Old subscription first: _eventHandler holds a single delegate, and RegisterEvent
            // overwrites it.
            behavior.DeregisterEvent((string)oldValue);
            behavior.RegisterEvent((string)newValue);
        }
    }
}
