// Stand-in for Microsoft.Toolkit.Mvvm 7, which no registry here serves: the types the project uses, each handing
// on to its successor in CommunityToolkit.Mvvm.
using System;
using System.Threading.Tasks;

namespace Microsoft.Toolkit.Mvvm.ComponentModel
{
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }

    public abstract class ObservableRecipient : CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient
    {
    }
}

namespace Microsoft.Toolkit.Mvvm.Input
{
    public interface IRelayCommand : CommunityToolkit.Mvvm.Input.IRelayCommand
    {
    }

    public sealed class RelayCommand : IRelayCommand
    {
        private readonly CommunityToolkit.Mvvm.Input.RelayCommand _command;

        public RelayCommand(Action execute) => _command = new CommunityToolkit.Mvvm.Input.RelayCommand(execute);

        public RelayCommand(Action execute, Func<bool> canExecute) => _command = new CommunityToolkit.Mvvm.Input.RelayCommand(execute, canExecute);

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);

        public void NotifyCanExecuteChanged() => _command.NotifyCanExecuteChanged();
    }

    public sealed class RelayCommand<T> : IRelayCommand
    {
        private readonly CommunityToolkit.Mvvm.Input.RelayCommand<T> _command;

        public RelayCommand(Action<T> execute) => _command = new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute);

        public RelayCommand(Action<T> execute, Predicate<T> canExecute) => _command = new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute, canExecute);

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);

        public void NotifyCanExecuteChanged() => _command.NotifyCanExecuteChanged();
    }

    public sealed class AsyncRelayCommand : IRelayCommand
    {
        private readonly CommunityToolkit.Mvvm.Input.AsyncRelayCommand _command;

        public AsyncRelayCommand(Func<Task> execute) => _command = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute);

        public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute) => _command = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute, canExecute);

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);

        public void NotifyCanExecuteChanged() => _command.NotifyCanExecuteChanged();
    }
}
