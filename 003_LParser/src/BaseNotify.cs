/*
 * Raises PropertyChanged for one property name or several in turn; subclasses call SetProperty
 * after changing a value, and nothing happens without subscribers.
 */
namespace LParser
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class BaseNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty([CallerMemberName] string prop = null)
        {
            // The local copy keeps an unsubscribe between the check and the call from leaving a
            // null delegate to invoke.
            var h = PropertyChanged;
            if (h == null)
                return;
            h(this, new PropertyChangedEventArgs(prop));
        }

        protected void SetProperty(params string[] props)
        {
            for (int i = 0; i < props.Length; i++)
            {
                var name = props[i];
                SetProperty(name);
            }
        }
    }
}
