using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    /// <summary>
    /// The main window: the mode bar and the five modes. It starts the program through Start and
    /// brings itself to the front when a screen asks (Activate, Request Focus).
    /// </summary>
    public partial class MainWindow : Window, ILinker
    {
        FileSystemWatcher argsWatcher;

        public MainWindow()
        {
            Application.Current.MainWindow = this;
            Start.Settings(new DispatcherSynchronizationContext(Dispatcher),
                () => Dispatcher.Invoke(() => { }, DispatcherPriority.Background));
            // Hooked before any LinkCommand is made, so the screens see a key before the hot keys do.
            KeyDown += (s, e) => e.Handled = Start.KeyPress(e.Key);
            Application.Current.Resources.MergedDictionaries.Add(new Commands());
            FillConverters();
            // The mode commands, for the modes that tick their own (HistoryMode takes it from here).
            foreach (var key in new[] { "Works", "FullScreen", "infomode", "HistoryWorks" })
                QuickLinks.qLinks.Add((LinkCommand)Application.Current.FindResource(key));
            MessageRouter.Register(this);
            DataContext = new ViewModel();
            InitializeComponent();
            Loaded += (s, e) =>
            {
                Start.Messages(Environment.GetCommandLineArgs());
                argsWatcher = Start.WatchArgs();
            };
            Closing += (s, e) => Start.Close();
        }

        /// <summary>
        /// The converters a book can be saved through: zip, text, and one per converter folder whose
        /// tool is there. The list serves one book, the cache (CheckedBooks' menu) the checked ones.
        /// </summary>
        static void FillConverters()
        {
            var all = new ObservableCollection<ConvertBase> { new ZipPackaging.ZipConverter(), new EmbeddedStreams.StreamPassthrough() };
            foreach (var dir in Directory.GetDirectories(AppSettings.GetFolder("converters")))
            {
                var office = new ExternalTools.OfficeConverter(dir);
                if (office.IsOk)
                    all.Add(office);
            }
            AppSettings.converterList = new ObservableCollection<object>(all.Select(c => c.Clone(dataType.ConverterOne)));
            AppSettings.SetConverterCache(new ObservableCollection<object>(all.Select(c => c.Clone(dataType.ConverterAll))));
        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                // The source marker's menu is the mode bar's sources menu.
                case actType.MenuList:
                    if (msg.data == dataType.sourceData)
                        ((LinkCommand)Application.Current.FindResource("SourcesGroup")).Items = msg.param as List<object>;
                    break;
                case actType.Activate:
                    Activate();
                    break;
                case actType.Request:
                    if (msg.data == dataType.Focus)
                        msg.result = Activate();
                    break;
                // A help command opens the About window (About.xaml).
                case actType.CanExecute:
                    if (msg.data == dataType.help)
                        msg.result = true;
                    break;
                case actType.Execute:
                    if (msg.data == dataType.help)
                        new About { Owner = this }.ShowDialog();
                    break;
            }
        }
    }

    /// <summary>Commands.xaml, made by MainWindow.</summary>
    public partial class Commands : ResourceDictionary
    {
        public Commands()
        {
            InitializeComponent();
        }
    }
}
