using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Base
{
    /// <summary>
    /// A command built from delegates, either in code or in XAML (then given its handlers by
    /// setHandlers). A missing condition means the command can always run.
    /// </summary>
    public class RelayCommand : ICommand, INotifyPropertyChanged
    {
        Action<object> exe;
        Func<object, bool> can;
        string caption;

        public RelayCommand() { }
        public RelayCommand(Action<object> e, Func<object, bool> c) { exe = e; can = c; }
        public RelayCommand(Action e, Func<bool> c) { setHandlers(e, c); }

        public void setHandlers(Action e, Func<bool> c) => setHandlers(p => e(), c);

        public void setHandlers(Action<object> e, Func<bool> c)
        {
            exe = e;
            can = c == null ? null : p => c();
        }

        /// <summary>A caption that a menu item may show for the command.</summary>
        public string Caption
        {
            get => caption;
            set
            {
                caption = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Caption)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => can == null || can(parameter);

        public void Execute(object parameter) => exe?.Invoke(parameter);
    }
}
