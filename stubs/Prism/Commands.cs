// Replacement of Prism, written from how this app calls it: commands over delegates.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action execute) : this(execute, () => true)
        {
        }

        /// <summary>
        /// There are no null checks here, while Prism throws ArgumentNullException for a null
        /// delegate.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            // Raised on the calling thread, while Prism posts it to the synchronization context it
            // captured when the command was created.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Observing a property a second time adds a second handler, while Prism throws
        /// ArgumentException.
        /// </summary>
        public DelegateCommand ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            PropertyObserver.Observe(propertyExpression, RaiseCanExecuteChanged);
            return this;
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> execute) : this(execute, p => true)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter == null ? default(T) : (T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            PropertyObserver.Observe(propertyExpression, RaiseCanExecuteChanged);
            return this;
        }
    }

    /// <summary>
    /// For () => Prop: runs the action whenever the object owning Prop raises PropertyChanged for it.
    /// </summary>
    internal static class PropertyObserver
    {
        public static void Observe<TProperty>(Expression<Func<TProperty>> propertyExpression, Action action)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = member.Expression is ConstantExpression constant
                ? constant.Value
                : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            var name = member.Member.Name;
            ((INotifyPropertyChanged)owner).PropertyChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    action();
            };
        }
    }
}
