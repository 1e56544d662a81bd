/*
 * Wraps an action as an ICommand that can always execute, and keeps one static flag telling
 * whether a command's action is running.
 */
using System;
using System.Windows.Input;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// A command that runs an action; IsCommandRunning is true while one of them runs.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Static, so it is shared by every RelayCommand rather than kept per instance.
        /// </summary>
        public static bool IsCommandRunning { get; private set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            IsCommandRunning = true;
            try
            {
                execute(parameter);
            }
            finally
            {
                // This is in finally, so an action that throws still clears the flag.
                IsCommandRunning = false;
            }
        }
    }
}
