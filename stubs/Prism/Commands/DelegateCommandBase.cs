// Stand-in for Prism.Core (Prism.Commands): the ICommand base of DelegateCommand, with ObservesProperty.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        // CanExecuteChanged is raised on the context the command was created on (the UI thread).
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        // The expression is () => Owner.Property; the owner must raise PropertyChanged.
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            // Prism throws ArgumentException if an expression is observed twice and tracks every
            // link of a chain like () => A.B.C; this stub subscribes again on each call and
            // evaluates the owner once, so replacing A.B later goes unnoticed.
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            if (!(body is MemberExpression member))
                throw new ArgumentException("The expression must be a property access.", nameof(propertyExpression));

            var owner = member.Expression is ConstantExpression constant
                ? constant.Value
                : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            if (!(owner is INotifyPropertyChanged notifier))
                throw new InvalidOperationException($"{owner?.GetType().Name ?? "null"} does not implement INotifyPropertyChanged, so {member.Member.Name} cannot be observed.");

            var propertyName = member.Member.Name;
            notifier.PropertyChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                    RaiseCanExecuteChanged();
            };
        }

        protected abstract bool CanExecuteParameter(object parameter);

        protected abstract void ExecuteParameter(object parameter);

        bool ICommand.CanExecute(object parameter) => CanExecuteParameter(parameter);

        void ICommand.Execute(object parameter) => ExecuteParameter(parameter);
    }
}
