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

    /// <summary>
    /// The commands below hand each call on to the CommunityToolkit command they wrap.
    /// </summary>
    public abstract class CommandWrapper : IRelayCommand
    {
        private readonly CommunityToolkit.Mvvm.Input.IRelayCommand _command;

        protected CommandWrapper(CommunityToolkit.Mvvm.Input.IRelayCommand command) => _command = command;

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);

        public void NotifyCanExecuteChanged() => _command.NotifyCanExecuteChanged();
    }

    public sealed class RelayCommand : CommandWrapper
    {
        public RelayCommand(Action execute) : base(new CommunityToolkit.Mvvm.Input.RelayCommand(execute)) { }

        public RelayCommand(Action execute, Func<bool> canExecute) : base(new CommunityToolkit.Mvvm.Input.RelayCommand(execute, canExecute)) { }
    }

    public sealed class RelayCommand<T> : CommandWrapper
    {
        public RelayCommand(Action<T> execute) : base(new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute)) { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute) : base(new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute, canExecute)) { }
    }

    public sealed class AsyncRelayCommand : CommandWrapper
    {
        public AsyncRelayCommand(Func<Task> execute) : base(new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute)) { }

        public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute) : base(new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute, canExecute)) { }

        public AsyncRelayCommand(Func<System.Threading.CancellationToken, Task> execute) : base(new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute)) { }

        public AsyncRelayCommand(Func<System.Threading.CancellationToken, Task> execute, Func<bool> canExecute) : base(new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(execute, canExecute)) { }
    }
}

namespace Microsoft.Toolkit.Mvvm.Messaging
{
    // The messenger that ObservableRecipient uses by default (010's SaveLayoutDialog.cs imports this namespace).
    public static class WeakReferenceMessenger
    {
        public static CommunityToolkit.Mvvm.Messaging.IMessenger Default => CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default;
    }
}
