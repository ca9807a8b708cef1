// Stand-in for Altium.Controls.Wpf's SimpleCommand and WaitCursor.
using System;
using System.Windows.Input;

namespace Altium.Controls.Wpf
{
    public class SimpleCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public SimpleCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute();
            }
        }
    }

    // The host shows a busy cursor for the block; the stand-in has no cursor to change.
    public sealed class WaitCursor : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
