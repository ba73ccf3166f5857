/*
 * Command objects for WPF binding. WrapLinkcommand wraps a LinkCommand and forwards its display
 * properties. It answers CanExecute and Execute by building a Message from the wrapped command,
 * dispatching it through MessageBus.MessageRouter and reading back any result a listener sets.
 * CheckingCommand and its two subclasses register as listeners when constructed and keep a toggle
 * flag in SettingsStore.AppSettings under ConfigPath: they answer CanExecute messages for their
 * own data and refresh IsChecked on Execute messages. RelayCommand is a plain delegate-backed
 * ICommand whose delegates can be replaced after construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace LightLib
{
    /// <summary>
    /// Exposes a LinkCommand as an ICommand with change notification; wrapcomm must be assigned
    /// before most members are used, since only Header and Owner tolerate a null wrapcomm.
    /// </summary>
    public class WrapLinkcommand : ICommand, System.ComponentModel.INotifyPropertyChanged
    {
        private dataType _wrapdata;
        public dataType wrapdata
        {
            get { return _wrapdata; }
            set { this._wrapdata = value; }
        }
        private LinkCommand _wrapcomm;
        public LinkCommand wrapcomm
        {
            get
            {
                return this._wrapcomm;
            }
            set
            {
                this._wrapcomm = value;
                // Subscribing here lets IsChecked changes on the wrapped command reach this
                // wrapper's listeners.
                if (_wrapcomm != null)
                    this._wrapcomm.PropertyChanged += OnPropertyChanged;
            }
        }
        public string Header
        {
            get
            {
                return wrapcomm?.Header;
            }
        }
        public object Owner
        {
            get
            {
                return wrapcomm?.Owner;
            }
        }
        public bool CanCheck = true;
        public bool IsChecked
        {
            // When CanCheck is false the wrapper reports unchecked, whatever the wrapped command
            // holds.
            get { if (!CanCheck) return false; return wrapcomm.IsChecked; }
            set
            {
                this.wrapcomm.IsChecked = value;
                this.SetProperty(nameof(this.IsChecked));
            }
        }
        public string ToolTip { get { return wrapcomm.ToolTip; } }
        public System.Windows.Visibility Visibility
        {
            get
            {
                return wrapcomm.Visibility;
            }
            set
            {
                wrapcomm.Visibility = value;
            }
        }
        public bool IsBold { get { return false; } }
        public object Icon
        {
            get { return wrapcomm.Icon; }
            set { wrapcomm.Icon = value; }
        }
        public System.Collections.Generic.IEnumerable<object> Items
        {
            get { return wrapcomm.Items; }
            set { wrapcomm.Items = value; }
        }

        protected Message prepareMsg(object param)
        {
            // The message starts as a CanExecute query, and Execute overwrites the action
            // afterwards; it carries both the wrapper and the wrapped command, so a listener can
            // reach either.
            var msg = new Message()
            {
                action = actType.CanExecute,
                actionComm = wrapcomm.actionComm,
                data = wrapcomm.data,
                Owner = wrapcomm.Owner,
                CommandParameter = param,
                ExeYes = wrapcomm.ExeYes,
                ExeNo = wrapcomm.ExeNo,
                InternalParameter = wrapcomm.InternalParameter,
                wrapData = this.wrapdata,
                wrapComm =this.wrapcomm
            };
            return msg;
        }
        public bool CanExecute(object param = null)
        {
            // When the global IsEnabled setting is off, or the wrapped command's data is none, the
            // command is enabled without asking any listener.
            if (!SettingsStore.AppSettings.IsEnabled) return true;
            if (wrapcomm.data == dataType.none) return true;

            Message msg = prepareMsg(param);
            MessageBus.MessageRouter.Dispatch(msg);
            // A listener answers by setting msg.result; a result left null counts as false, so a
            // command that no listener answers is disabled.
            return (bool)(msg.result == null ? false : msg.result);
        }

        public void Execute(object param = null)
        {
            if (wrapcomm.data == dataType.none) return;

            // Execute first asks CanExecute, which dispatches one message, and then dispatches a
            // second, freshly built message that carries the real action.
            if (!CanExecute(param)) return;

            Message msg = prepareMsg(param);
            // The wrapped command's actionComm is used as the action when it is set; otherwise a
            // plain Execute is sent.
            msg.action = wrapcomm.actionComm == actType.none ? actType.Execute : wrapcomm.actionComm;

            MessageBus.MessageRouter.Dispatch(msg);
        }

        /// <summary>
        /// Starting with an empty handler keeps the event non-null.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes under the default equality
        /// comparer, and reports whether it did.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
                return true;
            }
            return false;
        }

        public void SetProperty( string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own input
        /// and focus events, not on changes in this object.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        void OnPropertyChanged(object a, System.ComponentModel.PropertyChangedEventArgs b)
        {
            if (b.PropertyName == nameof(wrapcomm.IsChecked))
            {
                // Assigning through the IsChecked setter writes the value back into the wrapped
                // command and raises PropertyChanged for this wrapper, so bindings on the wrapper
                // refresh.
                IsChecked = wrapcomm.IsChecked;
            }
        }
    }

    // Объект с флагом вкл. - выкл. для команды. 
    // Меняет свойства команды который с ним связан, причем. всех его наследников может выполнить bool canExecute();
    #region CheckingCommand


    public class CheckingCommand : LinkCommand, ILinker
    {
        private string _ConfigPath;
        public string ConfigPath { get { return this._ConfigPath; } set { this._ConfigPath = value; } }
        protected virtual bool Checking { get; set; }
        protected virtual bool canExecute()
        {
            return false;
        }

        public CheckingCommand()
        {
            // Registration lets MsgListener receive dispatched messages. The first IsChecked sync
            // is queued through Post instead of running inside the constructor, where a ConfigPath
            // set by an object initializer would not yet be assigned.
            MessageBus.MessageRouter.Register(this);
            SettingsStore.AppSettings.UiContext.Post(DispInvoke, null);
        }
        public void MsgListener(Message msg)
        {
            // Only messages whose data matches this command's data are handled: an Execute message
            // refreshes IsChecked from the stored flag, and a CanExecute message marks the command
            // as enabled.
            switch (msg.action)
            {
                case actType.Execute:
                    if (msg.data == data)
                    {
                        IsChecked = Checking;
                    }
                    break;
                case actType.CanExecute:
                    if (msg.data == data)
                    {
                        msg.result = true;
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Execute(object parameter = null)
        {
            // Once Checking is true, Execute does nothing; otherwise the flag is stored before
            // base.Execute runs.
            if (Checking) return;
            Checking = true;
            base.Execute(parameter);
        }
        public override bool CanExecute(object parameter = null)
        {
            return base.CanExecute(parameter);
        }



        void DispInvoke(object a)
        {
            IsChecked = Checking;
        }
    }

    public class CheckingTrueCommand : CheckingCommand
    {
        public CheckingTrueCommand():base()
        {
        }
        protected override bool Checking
        {
            get
            {
                // When no value is stored, DefaultChecked is returned and also written back, so
                // the default is persisted on the first read. Example: with nothing stored and
                // DefaultChecked true, true is stored and returned; with DefaultChecked null,
                // nothing is stored and the result is false.
                var a = SettingsStore.AppSettings.ReadBool(ConfigPath, null);
                if (a == null)
                {
                    if (this.DefaultChecked != null)
                    {
                        a = DefaultChecked;
                        SettingsStore.AppSettings.SetValue(this.ConfigPath, a);
                    }
                    else
                     a = false;
                }
                return a == true;
            }
            set
            {
                // Only true is persisted; setting false leaves the stored value unchanged.
                if (value == true)
                    SettingsStore.AppSettings.SetValue(this.ConfigPath, true);
            }
        }
    }

    public class CheckingFalseCommand : CheckingCommand
    {
        public CheckingFalseCommand():base()
        {
        }
        protected override bool Checking
        {
            get
            {
                // Inverse of CheckingTrueCommand: Checking is true when the stored value is false,
                // and the negated default is stored on the first read. With DefaultChecked true,
                // false is stored and Checking is true; with DefaultChecked null, nothing is
                // stored and Checking is still true.
                var a = SettingsStore.AppSettings.ReadBool(ConfigPath, null);
                if (a == null)
                {
                    if (this.DefaultChecked != null)
                    {
                        a = DefaultChecked == null ? null : (bool?)!DefaultChecked;
                        SettingsStore.AppSettings.SetValue(this.ConfigPath, a);
                    }
                    else
                        a = false;
                }
                return a == false;
            }
            set
            {
                // Setting Checking to true stores false; setting it to false is ignored.
                if (value == true)
                    SettingsStore.AppSettings.SetValue(this.ConfigPath, false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Holds at most one execute delegate, either parameterless or taking the parameter, because
    /// the constructors and SetExecute clear the other form. The parameterless constructor leaves
    /// both null, so Execute does nothing until SetExecute is called.
    /// </summary>
    public class RelayCommand : ICommand
    {

        private System.Action    _execute;
        private System.Action<object>    _executeWithParameter;
        private System.Predicate<object> _canExecute;
        private string _Caption;
        public string Caption {
            get { return _Caption; }
            set { _Caption = value; }
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        public RelayCommand() { }
        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(System.Action<object> execute) : this(execute, null) { }
        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(System.Action<object> execute, System.Predicate<object> canExecute)
        {
            if (execute == null)
                throw new System.ArgumentNullException("execute");
            _execute = null;
            _executeWithParameter = execute;
            _canExecute = canExecute;

        }
        public RelayCommand(System.Action execute) : this(execute, null) { }
        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(System.Action execute, System.Predicate<object> canExecute)
        {
            if (execute == null)
                throw new System.ArgumentNullException("execute");
            _executeWithParameter = null;
            _execute = execute;
            _canExecute = canExecute;
        }
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute != null ? _canExecute(parameter) : true;
        }

        public void Execute(object parameter)
        {
            // Whichever delegate is set receives the call; the parameterless form drops the
            // parameter.
            _executeWithParameter?.Invoke(parameter);
            _execute?.Invoke();
        }


        /// <summary>
        /// Any other type, including null, matches neither check and leaves the current delegates
        /// as they are.
        /// </summary>
        public void SetExecute(object exe)
        {
            if (exe is System.Action)
            {
                _execute = (System.Action)exe;
                _executeWithParameter = null;

            }
            if (exe is System.Action<object>)
            {
                _execute = null;
                _executeWithParameter = (System.Action<object>)exe;
            }
        }
        public void SetCanExecute(System.Predicate<object> can)
        {
               _canExecute=can;
        }


        /// <summary>
        /// Replaces both delegates; a null predicate makes CanExecute return true.
        /// </summary>
        public void Set(System.Action exe, System.Predicate<object>can )
        {
            SetExecute(exe);
            SetCanExecute(can);
        }
        public void Set(System.Action<object> exe , System.Predicate<object> can)
        {
            SetExecute(exe);
            SetCanExecute(can);
        }





    }
}
