/*
 * Wraps a delegate as an ICommand that can always run, handing the command parameter unchanged to
 * the delegate when executed.
 */
using System;

namespace audio485
{
    public class NGCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> ExecuteAction;

        public event EventHandler CanExecuteChanged;

        public NGCommand(Action<object> e)
        {
            ExecuteAction = e;
        }

        public bool CanExecute(object parameter)
        {
            // Always true, so CanExecuteChanged is never raised and bound controls stay enabled.
            return true;
        }

        public void Execute(object parameter)
        {
            ExecuteAction(parameter);
        }
    }
}
