// Stand-in for DevExpress.Mvvm's commands: DelegateCommand, DelegateCommand<T> and AsyncCommand<T>.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;
        private readonly bool useCommandManager;
        private EventHandler canExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null, bool? useCommandManager = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            this.useCommandManager = useCommandManager != false;
        }

        // Unless told otherwise, WPF's command manager asks the command again after each user input.
        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged += value;
                if (useCommandManager)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                canExecuteChanged -= value;
                if (useCommandManager)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                execute(parameter);
            }
        }

        public void RaiseCanExecuteChanged() => canExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute(Convert(parameter));

        void ICommand.Execute(object parameter) => Execute(Convert(parameter));

        /// <summary>
        /// A parameter that is not already a T becomes default(T) here, so a string given to
        /// DelegateCommand&lt;int&gt; runs with 0. DevExpress's commands try to convert such a
        /// parameter first.
        /// </summary>
        internal static T Convert(object parameter) => parameter is T value ? value : default;
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null, bool? useCommandManager = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute(), useCommandManager)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public bool CanExecute() => CanExecute(null);

        public void Execute() => Execute(null);
    }

    /// <summary>
    /// CanExecuteChanged here fires only when IsExecuting changes, and there is no cancellation.
    /// DevExpress's AsyncCommand also ties CanExecuteChanged to WPF's command manager and offers
    /// CancelCommand.
    /// </summary>
    public class AsyncCommand<T> : BindableBase, ICommand
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;
        private bool isExecuting;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting
        {
            get => isExecuting;
            private set
            {
                if (SetProperty(ref isExecuting, value))
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(T parameter) => !IsExecuting && (canExecute?.Invoke(parameter) ?? true);

        public async Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            IsExecuting = true;
            try
            {
                await execute(parameter);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecute(DelegateCommand<T>.Convert(parameter));

        async void ICommand.Execute(object parameter) => await ExecuteAsync(DelegateCommand<T>.Convert(parameter));
    }
}
