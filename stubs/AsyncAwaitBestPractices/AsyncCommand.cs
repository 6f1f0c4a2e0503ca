// Stand-in for AsyncAwaitBestPractices.MVVM AsyncCommand / AsyncCommand<T> (the members the SmartCheck app calls):
// an ICommand that runs an async method without awaiting it (SafeFireAndForget) and can be awaited through ExecuteAsync.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM
{
    /// <summary>
    /// Wraps an async delegate as an ICommand: Execute starts it without awaiting and hands any
    /// exception to onException, while ExecuteAsync returns the task to await.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        void RaiseCanExecuteChanged();
    }

    public class AsyncCommand : IAsyncCommand
    {
        readonly Func<Task> execute;
        readonly Func<object, bool> canExecute;
        readonly Action<Exception> onException;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            this.onException = onException;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public Task ExecuteAsync() => execute();
        public void Execute(object parameter) => execute().SafeFireAndForget(onException);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly Func<object, bool> canExecute;
        readonly Action<Exception> onException;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            this.onException = onException;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public Task ExecuteAsync(T parameter) => execute(parameter);
        /// <summary>
        /// A parameter that is not a T runs the command with default in this stub, whereas the
        /// library throws InvalidCommandParameterException for a mistyped non-null value.
        /// </summary>
        public void Execute(object parameter) => execute(parameter is T value ? value : default).SafeFireAndForget(onException);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
