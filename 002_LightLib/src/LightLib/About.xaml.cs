/*
 * Code-behind for an about window: the constructor shows the assembly version and makes Escape
 * close the window, while the other handlers open or copy the site and mail text or close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightLib
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            versionBox.Text = $"{v.Major}.{v.Minor}" + (v.Build > 0 ? $".{v.Build}" : string.Empty);
            // PreviewKeyDown tunnels, so Escape reaches the window before a focused child can
            // handle it.
            PreviewKeyDown += AboutWindow_KeyDown;
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Cursor = e.RoutedEvent == Mouse.MouseEnterEvent ? Cursors.Hand : null;
        }

        private void OnMouseWebClick(object sender, MouseButtonEventArgs e)
        {
            // Only the first click of a double click launches, not the second.
            if (e.ClickCount != 1)
                return;
            new System.Diagnostics.Process { StartInfo = new System.Diagnostics.ProcessStartInfo("https://", siteBlock.Text) { UseShellExecute = true } }.Start();
        }

        private void OpenWeb(object sender, RoutedEventArgs e)
        {
            // Copies the site text as shown, with no scheme added.
            Clipboard.SetText(siteBlock.Text);
        }

        private void OnMouseMailClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 1)
                return;
            new System.Diagnostics.Process { StartInfo = new System.Diagnostics.ProcessStartInfo(@"mailto:", @"mailto:" + (sender as TextBlock).Text) { UseShellExecute = true } }.Start();
        }

        private void CopyMail(object sender, RoutedEventArgs e)
        {
            // Unlike the site copy, the address is copied with a mailto: prefix.
            Clipboard.SetText(@"mailto:" + mailBlock.Text);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AboutWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
