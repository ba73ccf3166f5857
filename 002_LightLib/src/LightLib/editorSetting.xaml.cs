/*
 * Drives a source-settings panel that stays hidden until a settingOpen message carries bound
 * source data. It then fills the editor view with that data's caption and folder, plus the source
 * of the currently selected record. The view calls back into OkAction, CancelAction and
 * OpenBookAction. A confirming OK writes the edited values back into the shared SourceData, and a
 * finishing OK broadcasts settingCompleted, which this control also receives to hide itself. After
 * finishing, sending the marker and showing the record are queued on the UI thread rather than run
 * at once.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Editor;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    /// <summary>
    /// editorSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class editorSetting : UserControl, ILinker
    {
        /// <summary>
        /// Holds the data from the most recent settingOpen; OkAction writes into it and getSelect
        /// sends it.
        /// </summary>
        SourceData sd;
        public editorSetting()
        {
            MessageRouter.Register(this);
            InitializeComponent();
            view.OkAction = OkAction;
            view.CancelAction = CancelAction;
            view.OpenBookAction = OpenBookAction;
            // Starts hidden; only a settingOpen with bound source data makes it visible.
            this.Visibility = Visibility.Collapsed;
        }
        public void MsgListener(Message msg)
        {
            
            switch (msg.action)
            {
                case actType.settingOpen:
                    sd = msg.param as SourceData;
                    // The data check comes first, so sd.IsBind is read only for sourceData
                    // messages.
                    if (msg.data == dataType.sourceData && sd.IsBind)
                    {
                        // AddBindFolder and PropSource both show the editor view, which holds the
                        // caption, the folder, OK and Close. Any other mode keeps the previous layout.
                        if (sd.Mode == dataType.AddBindFolder || sd.Mode == dataType.PropSource)
                        {
                            this.addPanel.Visibility = Visibility.Collapsed;
                            this.propPanel.Visibility = Visibility.Visible;
                        }
                        view.Caption = sd.Caption;
                        view.Catalog = sd.BindFolder;
                        this.Visibility = Visibility.Visible;
                        this.IsEnabled = true;
                        // The null-conditional chain leaves TrySelect null when no record is
                        // selected or it has no extRecord; showRecord relies on that.
                        view.TrySelect = (MessageRouter.SendMessage(actType.Request, dataType.selectedRecord, null, null, null) as Record)?.extRecord?.Source;
                        view.Focus();
                    }
                    break;
                case actType.settingCompleted:
                    if (msg.data == dataType.sourceData)
                    {
                        // Runs for every settingCompleted on source data, whether it came from OK
                        // or from cancel.
                        this.Visibility = Visibility.Collapsed;
                        this.IsEnabled = false;
                    }
                    break;
                case actType.Execute:
                    if (msg.data == dataType.CloseProgram)
                    {
                        view.CloseCommand.Execute(null);
                    }
                    break;
                case actType.KeyPress:
                    if ((Key)msg.param == Key.Escape)
                    {
                        // Escape cancels only while this control shows. Marking it Handled
                        // stops other listeners from acting on the same key.
                        if (IsVisible)
                        {
                            msg.Handled = true;
                            CancelAction();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// With IsFinish the edit is already accepted: this broadcasts completion and queues
        /// follow-up work. Without it, the method validates. An empty caption fails, and so does a
        /// bound source whose folder is missing. Otherwise it copies the values and returns what
        /// TryCompleted reports.
        /// </summary>
        bool OkAction(bool IsFinish)
        {
            if (IsFinish)
            {
                MessageRouter.SendMessage(actType.settingCompleted, dataType.sourceData, null, null, null);
                // Posting and BeginInvoke defer getSelect and showRecord until the current call
                // returns, rather than running them inside it.
                AppSettings.UiContext.Post(getSelect, null);
                Dispatcher.BeginInvoke(new Action(showRecord), null);
                return true;
            }
            if (string.IsNullOrEmpty(view.Caption))
            {
                MessageBox.Show("エラーを解消してください.", "");
                return false;
            }
            // The folder must exist only for bound sources.
            if (sd.IsBind && !System.IO.Directory.Exists(view.Catalog))
            {
                MessageBox.Show("保存に失敗しました.\nフォルダ名を確認してください.", "");
                return false;
            }
            // Values reach sd only after both checks pass, so a rejected edit leaves sd unchanged.
            sd.BindFolder = view.Catalog;
            sd.Caption = view.Caption;
            if (!sd.TryCompleted())
            {
                return false;
            }
            return true;
        }
        void CancelAction()
        {
            MessageRouter.SendMessage(actType.settingCompleted, dataType.sourceData, null, null, null);
        }
        /// <summary>
        /// Starts a process from the fixed command string with the book path in quotes, so a path
        /// with spaces stays one argument; any start failure is shown in a message box titled with
        /// the command.
        /// </summary>
        void OpenBookAction(string filename)
        {
            string command = "AAXRBucpP3lWsnYWvDRusEdMjKWyXYWBmIfVYW/sUn+NETq9N8CSwQXAr50FYmAIhr23pTY9KGoszm/1MNB3HzOVbUF6VZOoxCXAkLIuK7T8AUeC6aEpmq2r5zoEmtJ2JyQtXCELoyqhuINfazaa97eRmpmMwPIynq9L4IHuYOcXUDWzBWFglsyD9nk=";
            try
            {
                var p = new Process();
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = "\"" + filename + "\"";
                p.Start();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("エラー" + ex.Message, command);
            }
        }
        private void getSelect(object a)
        {
            MessageRouter.SendMessage(actType.selectedMarker, dataType.sourceData, sd, null, null);
        }

        private void showRecord()
        {
            // The +1 skips the separator. For example, TrySelect "C:\lib\notes\a" with Catalog
            // "C:\lib\notes" gives "a"; a book outside the folder gives no name.
            string noteName = view?.TrySelect != null && view.TrySelect.StartsWith(view.Catalog + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                ? view.TrySelect.Substring(view.Catalog.Length + 1) : null;
            MessageRouter.SendMessage(actType.ShowRecord, dataType.currentData, noteName, null, null);
        }
    }
}
