/*
 * Dialog that takes an http address, shows its last path segment as a file name while the user
 * types, and on OK stores the trimmed address in Url once it passes the same check. Setting Url
 * before the window loads fills the box, because the Loaded handler first fixes the window size
 * and then posts that text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace LParser.View
{
    /// <summary>
    /// Логика взаимодействия для UrlWindow.xaml
    /// </summary>
    public partial class UrlWindow : Window
    {
        public UrlWindow()
        {
            // Hooked before InitializeComponent and run after layout: the laid-out width becomes
            // the minimum, and the height is locked to the current height plus 2.5 text box
            // heights.
            Loaded += (c, e) =>
            {
                SizeToContent = System.Windows.SizeToContent.Height;
                MinWidth = ActualWidth;
                double height = ActualHeight + urlBox.ActualHeight * 2.5;
                MaxHeight = height;
                MinHeight = height;

                // Queued so the text is set after the resize; the text change then runs checkUrl,
                // which fills the file box for a preset address.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    urlBox.Text = Url;
                }), null);
                return;
            };
            InitializeComponent();
        }

        void urlChanged(object sender, TextChangedEventArgs e)
        {
            checkUrl();
        }

        void okClick(object sender, RoutedEventArgs e)
        {
            if (!checkUrl())
            {
                MessageBox.Show("Укажите верный Url, принадлежащий Flibusta", "Url вводится без http://");
                return;
            }
            Url = curUrl;
            DialogResult = true;
        }

        string _url;
        internal string Url { get { return _url; } set { _url = value; } }

        private string curUrl
        {
            get
            {
                return urlBox.Text?.TrimEnd(new char[] { '\\', '/' }).Trim();
            }
        }

        bool checkUrl()
        {
            if (!IsLoaded) return false;
            // Cleared first so a failed check leaves the file box empty.
            if (IsLoaded) fileBox.Text = "";
            try
            {
                // A relative or malformed address throws and counts as invalid below.
                Uri url = new Uri(curUrl);
                if (url.HostNameType != UriHostNameType.Dns)
                    return false;
                // Only the http scheme passes, in any letter case; https is rejected.
                if (String.Compare(url.Scheme, "http", true) != 0)
                    return false;

                string filename = System.IO.Path.GetFileName(curUrl);
                if (string.IsNullOrWhiteSpace(filename)) return false;
                else fileBox.Text = filename;
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
