using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Reflection;

namespace WindowsCommon.Actions
{
    public class SetPropertyAction : TriggerAction<FrameworkElement>
    {
        // Using a DependencyProperty as the backing store for Property.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register("Property", typeof(string), typeof(SetPropertyAction), new PropertyMetadata(null));

        public string Property
        {
            get { return (string)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(SetPropertyAction), new PropertyMetadata(null));

        public object Value
        {
            get { return (object)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Target.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(SetPropertyAction), new PropertyMetadata(null));

        public object Target
        {
            get { return (object)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            object target = (this.Target == null) ? this.AssociatedObject : this.Target;
            PropertyInfo propInfo = target.GetType().GetProperty(this.Property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod);
            object convertedValue = (propInfo.PropertyType.IsEnum && this.Value is string) ? Enum.Parse(propInfo.PropertyType, (string)this.Value) : Convert.ChangeType(this.Value, propInfo.PropertyType);
            propInfo.SetValue(target, convertedValue);
        }
    }
}
