/*
 * Window driven by an InpxMaker taken from its DataContext. Its close button and Escape share one
 * handler that closes when idle or else sets IsStopped; the maker's closeAction then closes the
 * window or relabels the button. Other buttons open lastinp's folder or write and open the missed
 * list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;

namespace LParser.View
{
    public partial class FullInpx : Window
    {
        public FullInpx()
        {
            InitializeComponent();
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(FullInpx_PreviewKeyDown);            
            this.Loaded+=new RoutedEventHandler(_Loaded);
        }
        void _Loaded(object sender, RoutedEventArgs e)
        {
            this.FontSize += 2.0;
            
            // The maker is read at Loaded, not in the constructor, so DataContext must hold an
            // InpxMaker by then or the next line throws.
            maker = DataContext as Model.InpxMaker;
            // closeAction may be raised off the UI thread, so the handler marshals through the
            // Dispatcher.
            maker.closeAction += new Action(() =>
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (maker.IsStopped) Close();
                        closeButton.Content = Properties.Resources.FullInpx_bt_Close;
                    }))
            );
        }
        LParser.Model.InpxMaker maker;
        private void closeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // While updating, a click only requests a stop.
            if (!maker.IsUpdating)
                Close();
            maker.IsStopped = true;
        }
        private void opensaveClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.GetDirectoryName(maker.lastinp)) { UseShellExecute = true });
        }
        private void missedClick(object sender, RoutedEventArgs e)
        {
            // Each click overwrites missed.txt in saveDir.
            string missedfile = System.IO.Path.Combine(maker.saveDir, "missed.txt");
            try
            {
                System.IO.File.WriteAllLines(missedfile, maker.missedList);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(missedfile) { UseShellExecute = true });
            }
            catch (Exception er)
            {
                MessageBox.Show("Error: " + er.Message);
            }
        }

        void FullInpx_PreviewKeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                closeClick(null, null);
        }
    }
}
