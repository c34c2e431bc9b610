using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanleTroAPI.Mvvm
{
    /// <summary>
    /// A command that runs an action with its parameter
    /// </summary>
    /// <typeparam name="T">Parameter type</typeparam>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Create the command
        /// </summary>
        /// <param name="execute">Action</param>
        /// <param name="canExecute">Whether it can run; always when null</param>
        public RelayCommand(Action<T> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        /// <inheritdoc />
        public void Execute(object parameter) => _execute(parameter is T t ? t : default);
    }

    /// <summary>
    /// A command that runs an action
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// Create the command
        /// </summary>
        /// <param name="execute">Action</param>
        /// <param name="canExecute">Whether it can run; always when null</param>
        public RelayCommand(Action execute, Func<object, bool> canExecute = null)
            : base(_ => execute(), canExecute)
        {
        }
    }

    /// <summary>
    /// A command that runs a task with its parameter; it can't run again while the task runs
    /// </summary>
    /// <typeparam name="T">Parameter type</typeparam>
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;
        private bool _isExecuting;

        /// <summary>
        /// Create the command
        /// </summary>
        /// <param name="execute">Task</param>
        /// <param name="canExecute">Whether it can run; always when null</param>
        /// <param name="onException">What to do with an exception of the task; it is thrown on when null</param>
        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _onException = onException;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

        /// <inheritdoc />
        public async void Execute(object parameter) => await ExecuteAsync(parameter is T t ? t : default);

        /// <summary>
        /// Run the task
        /// </summary>
        public async Task ExecuteAsync(T parameter)
        {
            _isExecuting = true;
            try
            {
                await _execute(parameter);
            }
            catch (Exception exception) when (_onException != null)
            {
                _onException(exception);
            }
            finally
            {
                _isExecuting = false;
            }
        }
    }

    /// <summary>
    /// A command that runs a task; it can't run again while the task runs
    /// </summary>
    public class AsyncCommand : AsyncCommand<object>
    {
        /// <summary>
        /// Create the command
        /// </summary>
        /// <param name="execute">Task</param>
        /// <param name="canExecute">Whether it can run; always when null</param>
        /// <param name="onException">What to do with an exception of the task; it is thrown on when null</param>
        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null)
            : base(_ => execute(), canExecute, onException)
        {
        }
    }
}
