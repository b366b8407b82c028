// Stand-in for MvvmLight (not served here): ViewModelBase, the WPF RelayCommand<T>, and SimpleIoc, a container that
// creates each registered class once through its public constructor, serving as the Common Service Locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace GalaSoft.MvvmLight.CommandWpf
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter is T t ? t : default);

        public void Execute(object parameter) => execute(parameter is T t ? t : default);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : IServiceLocator
    {
        public static SimpleIoc Default { get; } = new SimpleIoc();

        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly HashSet<Type> registered = new HashSet<Type>();

        public void Register<TClass>() where TClass : class
        {
            lock (instances)
                registered.Add(typeof(TClass));
        }

        public TService GetInstance<TService>()
        {
            lock (instances)
            {
                if (!registered.Contains(typeof(TService)))
                    throw new InvalidOperationException($"Type not found in cache: {typeof(TService).FullName}.");
                if (!instances.TryGetValue(typeof(TService), out var instance))
                    instances[typeof(TService)] = instance = Activator.CreateInstance(typeof(TService));
                return (TService)instance;
            }
        }
    }
}

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator
    {
        TService GetInstance<TService>();
    }

    public static class ServiceLocator
    {
        private static Func<IServiceLocator> provider;

        public static IServiceLocator Current => provider();

        public static void SetLocatorProvider(Func<IServiceLocator> newProvider) => provider = newProvider;
    }
}
