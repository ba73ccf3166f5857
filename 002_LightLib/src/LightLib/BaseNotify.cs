using System;
using System.Collections.Generic;

namespace LightLib
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Mutable box a receiver can fill to pass a value back.
    /// </summary>
    public class ResultQuery
    {
        object _value;
        public object value { get => _value; set => _value = value; }
    }

    public class BaseNotify : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty delegate so the field is not null until every handler is removed.
        /// </summary>
        private PropertyChangedEventHandler _PropertyChanged = delegate { };

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free subscribe: retries until no other thread replaced the delegate between
                // read and swap.
                var f1 = _PropertyChanged;
                PropertyChangedEventHandler f2;

                do
                {
                    f2 = f1;

                    PropertyChangedEventHandler f3 =
                            (PropertyChangedEventHandler)Delegate.Combine(f2, value);

                    f1 = System.Threading.Interlocked
                        .CompareExchange<PropertyChangedEventHandler>
                            (ref _PropertyChanged, f3, f2);
                }
                while (f1 != f2);
            }
            remove
            {
                // Same retry loop as add, removing instead of combining.
                var f1 = _PropertyChanged;
                PropertyChangedEventHandler f2;

                do
                {
                    f2 = f1;
                    PropertyChangedEventHandler f3 =
                        (PropertyChangedEventHandler)Delegate.Remove(f2, value);

                    f1 = System.Threading.Interlocked
                        .CompareExchange<PropertyChangedEventHandler>
                            (ref _PropertyChanged, f3, f2);
                }
                while (f1 != f2);
            }
        }

        /// <summary>
        /// Returns true only when the value changed and someone was notified; a change with no
        /// handlers still stores the value but returns false.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;

                if (_PropertyChanged != null)
                    _PropertyChanged(this, new PropertyChangedEventArgs(propName));
                else
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises a change for the calling member's name without touching any field.
        /// </summary>
        public void SetProperty([CallerMemberName]string propName = null)
        {
            if (_PropertyChanged != null)
                _PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
