/*
 * A command that runs a delegate, enabled while its canExecute delegate allows; and the check of
 * the basket's requisites, which ends the basket's hold on its pay ids.
 */
using System;
using System.Windows.Input;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public static class RequisitesValidator
    {
        /// <summary>The paid basket lets go of its pay ids, so nothing is paid again under them.</summary>
        public static void CloseKioskLock()
        {
            PageVM.ClientServiceManager.ClientServices.Foreach(s => s.KioskLockId = 0);
        }
    }
}
