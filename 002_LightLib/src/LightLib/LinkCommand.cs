/*
 * Binds a menu or toolbar command to the message bus. CanExecute and Execute build a Message from
 * the command's actionComm, data, Owner and parameters, then hand it to MessageRouter.Dispatch,
 * where registered listeners answer. When the settings flag is enabled at construction, each
 * instance hooks the main window's KeyDown, so its two key-and-modifier shortcuts run the same
 * CanExecute and Execute path. Close unhooks that handler; until then the window's event keeps the
 * instance referenced. Header, Icon, IsChecked, IsBold, Visibility and Items raise PropertyChanged
 * for binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MessageBus;

namespace LightLib
{
    public class LinkCommand : ICommand, INotifyPropertyChanged
    {
        private actType _actionComm;
        private dataType _data;
        private dataType _ExeYes;
        private dataType _ExeNo;
        private object _Owner;
        private bool _IsBold;

        public string _header;
        protected object _icon;
        public bool _IsChecked;
        private Key _Key;
        private ModifierKeys _ModKey;
        private Key _Key2;
        private ModifierKeys _ModKey2;
        private string _ToolTip;
        private object _InternalParameter;
        private bool? _DefaultChecked;

        public void Close()
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
                Application.Current.MainWindow.KeyDown -= MainWindow_KeyDown;
        }

        public actType actionComm { get => _actionComm; set => _actionComm = value; }
        public dataType data { get => _data; set => _data = value; }
        public dataType ExeYes { get => _ExeYes; set => _ExeYes = value; }
        public dataType ExeNo { get => _ExeNo; set => _ExeNo = value; }
        public object Owner { get => _Owner; set => _Owner = value; }
        public bool IsBold { get => _IsBold; set => SetProperty(ref _IsBold, value, nameof(IsBold)); }

        public virtual string Header { get => _header; set => SetProperty(ref _header, value, nameof(Header)); }
        public object Icon { get => _icon; set => SetProperty(ref _icon, value, nameof(Icon)); }
        public bool IsChecked { get => _IsChecked; set => SetProperty(ref _IsChecked, value, nameof(IsChecked)); }
        public Key Key { get => _Key; set => _Key = value; }
        public ModifierKeys ModKey { get => _ModKey; set => _ModKey = value; }
        public Key Key2 { get => _Key2; set => _Key2 = value; }
        public ModifierKeys ModKey2 { get => _ModKey2; set => _ModKey2 = value; }
        public string ToolTip { get => _ToolTip; set => _ToolTip = value; }
        public virtual object InternalParameter { get => _InternalParameter; set => _InternalParameter = value; }
        public virtual bool? DefaultChecked { get => _DefaultChecked; set => _DefaultChecked = value; }
        public Visibility Visibility { get => _Visibility; set => SetProperty(ref _Visibility, value, nameof(Visibility)); }
        public IEnumerable<object> Items { get => _Items; set => SetProperty(ref _Items, value, nameof(Items)); }
        public LinkCommand parentCommand { get => _parentCommand; set => _parentCommand = value; }

        public Visibility _Visibility;
        public IEnumerable<object> _Items;
        private LinkCommand _parentCommand;

        /// <summary>
        /// The shortcut handler is attached only if the main window already exists here, so
        /// commands created before it is set get no keyboard shortcuts.
        /// </summary>
        public LinkCommand()
        {
            if (SettingsStore.AppSettings.IsEnabled)
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                    Application.Current.MainWindow.KeyDown += MainWindow_KeyDown;
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // A key a screen already took (KeyPress, see MainWindow) is no shortcut.
            if (e.Handled)
                return;

            // Keyboard.Modifiers must equal the stored modifiers exactly, so Ctrl+Shift+S does not
            // fire a shortcut set to Ctrl+S. Either of the two key pairs is enough.
            if ((e.Key == Key && Keyboard.Modifiers == ModKey) || (e.Key == Key2 && Keyboard.Modifiers == ModKey2))
            {
                if (CanExecute())
                {
                    Execute();
                }
            }
        }

        /// <summary>
        /// Every message starts as a CanExecute query, and Execute overwrites the action
        /// afterwards.
        /// </summary>
        protected Message prepareMsg(object param)
        {
            return new Message
            {
                action = actType.CanExecute,
                actionComm = actionComm,
                data = data,
                Owner = Owner,
                CommandParameter = param,
                ExeYes = ExeYes,
                ExeNo = ExeNo,
                InternalParameter = InternalParameter
            };
        }

        /// <summary>
        /// With the settings flag off, every command counts as enabled. A command whose data is
        /// none never reaches the bus.
        /// </summary>
        public virtual bool CanExecute(object param = null)
        {
            if (!SettingsStore.AppSettings.IsEnabled)
                return true;

            if (data == dataType.none)
                return true;

            var msg = prepareMsg(param);
            MessageRouter.Dispatch(msg);

            // A listener answers by setting result to a bool, and no answer (null) leaves the
            // command disabled.
            return (bool)(msg.result == null ? false : msg.result);
        }

        /// <summary>
        /// Execute re-checks CanExecute itself, so the bus sees a CanExecute message and then the
        /// action message. Commands with data none do nothing, even though CanExecute reports them
        /// enabled.
        /// </summary>
        public virtual void Execute(object param = null)
        {
            if (data == dataType.none)
                return;

            if (!CanExecute(param))
                return;

            Message msg = prepareMsg(param);
            // actionComm chooses the action sent, and none falls back to the generic Execute. For
            // example, actionComm Modes with data ReaderMode first passes the router's reader-mode
            // request.
            msg.action = actionComm == actType.none ? actType.Execute : actionComm;

            MessageRouter.Dispatch(msg);
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Unlike BaseNotify.SetProperty, this returns true whenever the value changed, whether or
        /// not anyone listens.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute, and with it the bus, whenever a requery is suggested. Nothing in this class
        /// raises the event directly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
