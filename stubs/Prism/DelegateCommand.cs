// Stand-in for Prism.Core's Prism.Commands (not served by the package registry here): only the
// command classes and members that CMControlLibrary calls. No WPF types, so view models using it
// run under Mono.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// An ICommand whose CanExecuteChanged is raised by RaiseCanExecuteChanged.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public override bool CanExecute(object parameter)
        {
            return canExecuteMethod();
        }

        public override void Execute(object parameter)
        {
            executeMethod();
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }
    }
}
