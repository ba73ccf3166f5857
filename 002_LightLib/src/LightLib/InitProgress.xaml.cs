/*
 * Drives a progress overlay from message-router messages. It registers with MessageRouter when
 * constructed. An init message for Model resets and shows or hides the overlay, and an init
 * message for cancelAction installs the cancel callback. Update messages move the bar forward or
 * set a status text.
 */
using MessageBus;
using SettingsStore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LightLib
{
    /// <summary>
    /// Логика взаимодействия для InitProgress.xaml
    /// </summary>
    public partial class InitProgress : UserControl, ILinker
    {
        Action<int> cancelAction;
        public InitProgress()
        {
            MessageRouter.Register(this);
            InitializeComponent();
        }
        
        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.init:
                    if (msg.data == dataType.Model)
                    {
                        // An init/Model message must carry a bool, since the cast throws on any
                        // other value. The reset also drops the cancel callback, so a cancelAction
                        // init must follow to show the button again.
                        if ((bool)msg.param)
                            this.Visibility = Visibility.Visible;
                        else
                            this.Visibility = Visibility.Collapsed;
                        cancelButton.Visibility = Visibility.Collapsed;
                        cancelAction = null;
                        Progress.Value = 0;
                        progressText.Value(null);
                    }
                    if (msg.data == dataType.cancelAction)
                    {
                        cancelAction = msg.param as Action<int>;
                        cancelButton.Visibility = cancelAction == null ? Visibility.Collapsed : Visibility.Visible;
                    }
                    return;
                case actType.Update:
                    if (msg.data == dataType.Model)
                    {
                        if (msg.param is Double)
                        {
                            var d = (Double)msg.param;
                            // The bar moves only when the new value is more than one unit ahead,
                            // so smaller or backward values are ignored.
                            if (d > Progress.Value + 1)
                                Progress.Value = d.Round() + 1;
                            if (progressText.Value() != null)
                                progressText.Value(null);
                        }
                        else if (msg.param != null)
                            progressText.Value(msg.param.Localize());
                        AppSettings.GetChangedCallback().Invoke();
                    }
                    return;
            }

        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // This does nothing until a cancelAction message has supplied a callback, and it
            // always passes 1.
            cancelAction?.Invoke(1);
        }
    }
}
