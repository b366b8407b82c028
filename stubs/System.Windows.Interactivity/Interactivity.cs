// Stand-in for System.Windows.Interactivity (Blend SDK), which no registry here serves: the bases of a behaviour and of a
// trigger action, attached to one element.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        protected abstract void Invoke(object parameter);
    }
}
