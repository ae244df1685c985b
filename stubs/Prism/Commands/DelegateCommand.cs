// Stand-in for Prism.Commands.DelegateCommand and DelegateCommand<T> (Prism.Core), written for
// MelroNex: the app builds them from one action only, with no CanExecute predicate.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command that runs an action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        // Never raised: without a predicate the answer of CanExecute never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute()
        {
            _executeMethod();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    /// <summary>
    /// A command that runs an action with the command parameter. A parameter that is not a T
    /// (for instance the event args an EventToCommandBehavior hands on) arrives as default(T).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter is T value ? value : default(T));
        }
    }
}
