using System.Windows;
using System.Windows.Controls;

namespace Editor
{
    /// <summary>
    /// The progress of writing a local index (ZipFolder.CreateLocalIndex): a list of messages and a
    /// bar. It can't be closed before the work sets CanClose.
    /// </summary>
    public class LocalProgressWindow : Window
    {
        readonly ListBox messages = new ListBox();
        readonly ProgressBar bar = new ProgressBar { Height = 16, Maximum = 100 };

        public bool CanClose { get; set; }

        public double Progress { get => bar.Value; set => bar.Value = value; }

        public LocalProgressWindow(Window owner)
        {
            Owner = owner;
            Width = 480;
            Height = 300;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(messages);
            Content = panel;
            Closing += (s, e) => e.Cancel = !CanClose;
        }

        /// <summary>Adds a line; it may be called from any thread.</summary>
        public void Message(string text)
        {
            Dispatcher.Invoke(() =>
            {
                messages.Items.Add(text);
                messages.ScrollIntoView(text);
            });
        }
    }

    /// <summary>
    /// The message boxes of the classes that work without a window (the index archives): kept
    /// here so that those classes load where WPF is absent.
    /// </summary>
    static class msgBox
    {
        public static void Show(string text, string caption) => MessageBox.Show(text, caption);

        public static bool YesNo(string text, string caption) => MessageBox.Show(text, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
    }
}
