using System.Windows;
using System.Windows.Threading;
using LParser.Model;

namespace LParser
{
    /// <summary>
    /// Starts the program: finds its folders, builds the library that LibControl shows (as the
    /// application resource "lib"), watches the network and keeps the window's place and size.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            config.init();
            config.context = new DispatcherSynchronizationContext(Dispatcher);
            Application.Current.Resources["lib"] = Librusec.create(config.ConfigDir, config.LibrusecDir);
            var place = new ProgramSetting(config.ConfigDir + "Program.xml");
            InitializeComponent();
            network.Start();
            if (!double.IsNaN(place.Left)) Left = place.Left;
            if (!double.IsNaN(place.Top)) Top = place.Top;
            if (!double.IsNaN(place.Width)) Width = place.Width;
            if (!double.IsNaN(place.Height)) Height = place.Height;
            Closing += (s, e) => { place.Left = Left; place.Top = Top; place.Width = Width; place.Height = Height; };
        }
    }
}
