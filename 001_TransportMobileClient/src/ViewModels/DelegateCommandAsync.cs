using Prism.Commands;
using System;
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// An <see cref="ICommand"/> whose delegates can be attached for <see cref="Execute(Object)"/> and <see cref="CanExecute(Object)"/>.
    /// </summary>
    public class DelegateCommandAsync : DelegateCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="DelegateCommandAsync"/> with the <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute(Object)"/> is called.
        /// </summary>
        /// <param name="executeMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute(object)"/> is called.</param>
        public DelegateCommandAsync(Func<Task> executeMethod)
            : base(async () => await executeMethod())
        {
            // Stored separately because the wrapped lambda given to the base class returns no Task
            // to await.
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="DelegateCommandAsync"/>, specifying both the execute action and the can execute function.
        /// </summary>
        /// <param name="executeMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute)"/> is called.</param>
        /// <param name="canExecuteMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.CanExecute(Object)"/> is called</param>
        public DelegateCommandAsync(Func<Task> executeMethod, Func<bool> canExecuteMethod)
            : base(async () => await executeMethod(), canExecuteMethod)
        {
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Executes the command Asynchronously and invokes any registered handlers.
        /// </summary>
        public Task ExecuteAsync()
        {
            return _executeMethod();
        }

        private readonly Func<Task> _executeMethod = null;
    }

    /// <summary>
    /// An <see cref="ICommand"/> whose delegates can be attached for <see cref="Execute(Object)"/> and <see cref="CanExecute(Object)"/>.
    /// </summary>
    /// <typeparam name="T">Type of the parameter passed to the delegates</typeparam>
    public class DelegateCommandAsync<T> : DelegateCommand<T>
    {
        /// <summary>
        /// Creates a new instance of <see cref="DelegateCommandAsync{T}"/> with the <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute(Object)"/> is called.
        /// </summary>
        /// <param name="executeMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute(object)"/> is called.</param>
        public DelegateCommandAsync(Func<T, Task> executeMethod)
             : base(async (t) => await executeMethod(t))
        {
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="DelegateCommandAsync{T}"/>, specifying both the execute action and the can execute function.
        /// </summary>
        /// <param name="executeMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.Execute)"/> is called.</param>
        /// <param name="canExecuteMethod">The <see cref="Func{TResult}"/> to invoke when <see cref="ICommand.CanExecute(Object)"/> is called</param>
        public DelegateCommandAsync(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod)
             : base(async (t) => await executeMethod(t), canExecuteMethod)
        {
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Executes the command Asynchronously and invokes any registered handlers.
        /// </summary>
        /// <param name="parameter">Command Parameter</param>
        public Task ExecuteAsync(T parameter)
        {
            // Like the non-generic ExecuteAsync, this ignores the can-execute delegate.
            return _executeMethod.Invoke(parameter);
        }

        private readonly Func<T, Task> _executeMethod = null;
    }
}
