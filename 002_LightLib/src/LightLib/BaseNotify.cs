/*
 * Holds a plain value wrapper and a base class that raises PropertyChanged for data binding. The
 * generic SetProperty stores a value and notifies only when it differs from the current one. The
 * parameterless overload raises the event for the calling member without storing anything.
 */
using System;
using System.Collections.Generic;

namespace LightLib
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class ResultQuery
    {
        object _value;
        public object value { get => _value; set => _value = value; }
    }

    public class BaseNotify : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty delegate so the event is not null until every handler is removed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;

                // The field is already assigned at this point, so false from this branch means no
                // notification was raised, not that the old value was kept.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                else
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// CallerMemberName fills propName with the caller's name, so calling it from a setter
        /// named Title raises a change for Title.
        /// </summary>
        public void SetProperty([CallerMemberName]string propName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
