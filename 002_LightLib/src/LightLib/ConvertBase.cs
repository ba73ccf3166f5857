using System;
using System.Windows;

namespace LightLib
{
    /// <summary>
    /// Base for one conversion target; subclasses override ConvertTo and Clone, and the defaults
    /// here return null.
    /// </summary>
    public class ConvertBase : LinkCommand
    {
        public override string Header
        {
            // Ext is appended upper-cased after the name part; a null Ext adds nothing to the
            // header.
            get => NameWithoutExt + Ext?.ToUpper();

            set => base.Header = value;
        }

        /// <summary>
        /// Converting Managed Stream To Another
        /// </summary>
        public virtual System.IO.Stream ConvertTo(System.IO.MemoryStream rawdata, ref string filename)
        {
            return null;
        }

        public ConvertBase()
        {
            ExeYes = dataType.LibraryMode;
            _ = SettingsStore.AppSettings.IsEnabled;
        }

        public override void Execute(object param = null)
        {
            if (!CanExecute(param))
                return;

            var message = prepareMsg(param);
            // An action left as none falls back to Execute, as in LinkCommand, so a bare command
            // still dispatches as an execution.
            message.action = actionComm == actType.none ? actType.Execute : actionComm;
            message.Owner = this;

            MessageBus.MessageRouter.Dispatch(message);
        }

        public virtual ConvertBase Clone(dataType newdata)
        {
            return null;
        }

        public bool IsOk { get; set; }
        public string Dir { get; set; }
        public string Ext { get; set; }

        /// <summary>
        /// Set only when the folder name has a dot, and then keeps the trailing dot.
        /// </summary>
        public string NameWithoutExt;
        public string FullName;
    }
}
