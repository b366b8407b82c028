using System;
using Ixravo.Utils.Interfaces;

namespace Ixravo.Utils
{
    /// <summary>
    /// A value that announces a change before it happens (which a handler may cancel) and after.
    /// </summary>
    [Serializable]
    public class NotifiablePrimitive<T> : INotifiablePrimitive<T>
    {
        private T _value;

        public NotifiablePrimitive(T value)
        {
            _value = value;
        }

        [field: NonSerialized]
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        [field: NonSerialized]
        public event EventHandler<PreviewValueChangedEventArgs> PreviewValueChange;

        public T Value
        {
            get => _value;
            set
            {
                var preview = new PreviewValueChangedEventArgs(_value, value);
                PreviewValueChange?.Invoke(this, preview);
                if (preview.CancelChange)
                {
                    return;
                }
                T old = _value;
                _value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, value));
            }
        }

        object INotifiablePrimitive.Value
        {
            get => Value;
            set => Value = (T)Convert.ChangeType(value, typeof(T));
        }

        public static explicit operator T(NotifiablePrimitive<T> primitive) => primitive.Value;
    }
}
