using System;
using System.Reflection;
using System.Windows.Input;

namespace Shared.Command
{
    /// <summary>
    /// Команда, выполняющая заданные делегаты.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Команда, доступная всегда.
        /// </summary>
        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Команда с условием доступности.
        /// </summary>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Команда из обработчиков маршрутизируемой команды; они получают аргументы с этой командой и параметром.
        /// </summary>
        public DelegateCommand(ExecutedRoutedEventHandler execute, CanExecuteRoutedEventHandler canExecute)
        {
            this.execute = p => execute(this, CreateArgs<ExecutedRoutedEventArgs>(p));
            this.canExecute = p =>
            {
                var args = CreateArgs<CanExecuteRoutedEventArgs>(p);
                canExecute(this, args);
                return args.CanExecute;
            };
        }

        /// <summary>
        /// Доступность команды пересматривается вместе с командами WPF.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// Аргументы маршрутизируемой команды (у WPF их конструктор (ICommand, object) закрыт).
        /// </summary>
        private T CreateArgs<T>(object parameter)
        {
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { this, parameter }, null);
        }
    }
}
