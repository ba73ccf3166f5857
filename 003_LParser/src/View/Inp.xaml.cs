/*
 * Shows a list of INP entries in a grid and lets the user check them against a zip archive or a
 * folder, marking each entry as found or not. Matched entries can then be saved as INP lines or as
 * a plain list of file names, or an INPX can be built from a chosen folder. Entry state is
 * tri-state: HasArchive null means not synced, true means matched and false means not matched.
 * Sync runs on a background task, looks names up in fileDict (filled on Loaded) and then updates
 * the grid through the dispatcher. Items and setting must be assigned before the window loads,
 * because Loaded and the handlers read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LParser.Model;
using ZipArc;

namespace LParser.View {

    public partial class Inp : Window {
        /// <summary>
        /// fileDict is created after the Loaded handler is attached but before Loaded can fire, so
        /// the handler always finds it ready.
        /// </summary>
        public Inp() {
            InitializeComponent();
            Loaded += delegate {
                Title = inpType.ToString();
                FontSize = FontSize + 1;
                // A working status hides the INPX button; any other status hides the save, sync
                // and cancel-sync buttons instead.
                if(status == InpxStatus.working)
                    inpxButton.Visibility = Visibility.Collapsed;
                else {
                    inpsaveButton.Visibility = Visibility.Collapsed;
                    syncButton.Visibility = Visibility.Collapsed;
                    cancelSyncButton.Visibility = Visibility.Collapsed;
                }
                dgrid.ItemsSource = Items;
                countHasArchive();
                // Keys compare case-insensitively, so "A.fb2" and "a.fb2" share one key. Only the
                // first item with a given file name is stored. Later duplicates are never matched,
                // and a completed sync sets them to false.
                foreach(var it in Items) {
                    string name = it.item.InpFileName;
                    if(!fileDict.ContainsKey(name))
                        fileDict.Add(name, it);
                }
            };
            fileDict = new SortedDictionary<string, FInpItem>(StringComparer.OrdinalIgnoreCase);
            PreviewKeyDown += delegate(object s, KeyEventArgs e) {
                if(e.Key == Key.Escape)
                    Close();
            };
        }

        /// <summary>
        /// iszip selects the source. If true, zip is an archive path and only its central directory
        /// is read. If false, zip is a folder and only its top-level files are listed. Values set
        /// by an earlier sync are not cleared here.
        /// </summary>
        void sync(string zip, bool iszip) {
            IsSyncWork = true;
            Task.Factory.StartNew(delegate {
                try {
                    if(iszip) {
                        var archive = ZipSimple.Open(zip, System.IO.FileAccess.Read);
                        List<string> names = archive.ReadCentralDir().Select(en => en.FilenameInZip).ToList();
                        archive.Dispose();
                        string extPath = sys.GetFileName(zip);
                        foreach(string name in names) {
                            FInpItem it;
                            // Entries are matched by file name alone, so the same name in two
                            // subfolders of the archive updates the same item, and the last entry
                            // read wins.
                            if(!fileDict.TryGetValue(sys.GetFileName(name), out it))
                                continue;
                            it.item.extPath = extPath;
                            it.HasArchive = true;
                            string pth = sys.GetDirectoryName(name);
                            if(string.IsNullOrWhiteSpace(pth))
                                continue;
                            // The entry's folder is appended with leading and trailing slashes
                            // trimmed, so "/sub/" becomes "sub" and extPath ends in "\sub".
                            it.item.extPath += @"\" + pth.Trim('\\', '/');
                        }
                    }
                    else {
                        // Folder sync only sets HasArchive and leaves extPath unchanged.
                        foreach(string ss in System.IO.Directory.GetFiles(zip)) {
                            string key = System.IO.Path.GetFileName(ss);
                            FInpItem it;
                            if(fileDict.TryGetValue(key, out it))
                                it.HasArchive = true;
                        }
                    }
                    // After matching, every item still null becomes false, so a finished sync
                    // leaves only true or false. If an exception occurs, this step is skipped and
                    // unmatched items stay null.
                    foreach(FInpItem it in Items)
                        if(!it.HasArchive.HasValue)
                            it.HasArchive = false;
                }
                catch(Exception e) { MessageBox.Show(@"Ошибка:" + e.Message, @"Внимание"); }

                // Grid and dependency-property updates must run on the UI thread. This block runs
                // even after an exception, so IsSyncWork is always cleared and IsSync is set.
                Dispatcher.BeginInvoke(new Action(delegate {
                    IsSyncWork = false;
                    countHasArchive();
                    dgrid.Items.Refresh();
                    IsSync = true;
                }));
            });
        }

        private void inpSaveClick(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog fd = new Microsoft.Win32.SaveFileDialog();
            fd.InitialDirectory = setting.getStr("lastSaveF");
            fd.Filter = @"Inp files (*.inp)|*.inp";
            fd.Title = @"Сохраняем списки архивов *.inp";
            fd.DefaultExt = "txt";
            fd.FileName = saveName + "-archives";
            if(!(bool)fd.ShowDialog())
                return;
            setting.Set("lastSaveF", Path.GetDirectoryName(fd.FileName));
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            try {
                using(StreamWriter wrt = File.CreateText(fd.FileName))
                    foreach(FInpItem it in Items) {
                        // Only false is skipped, so unsynced (null) items are written too. Before
                        // any sync, every item is saved.
                        if(it.HasArchive == false)
                            continue;
                        // Each entry is written as a \x0004-separated line; "inp" keeps the folder
                        // a sync found.
                        wrt.WriteLine(it.item.currentOutputInp("inp"));
                    }
            }
            catch(Exception q) {
                MessageBox.Show(@"Ошибка:" + q.Message, @"Внимание");
            }
            watch.Stop();
            // Shows the elapsed time in seconds, formatted with the current culture. For example,
            // 1500 ms is shown as "1.5c".
            time.Text = (watch.ElapsedMilliseconds/1000.0).ToString() + 'c';
        }

        /// <summary>
        /// Same filter as the INP save, but each line holds only the INP file name. The folder is
        /// remembered under "lastFile", separately from "lastSaveF".
        /// </summary>
        private void listSaveClick(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog fd = new Microsoft.Win32.SaveFileDialog();
            fd.InitialDirectory = setting.getStr("lastFile");
            fd.Filter = @"txt files (*.txt)|*.txt";
            fd.Title = @"Сохраняем списки архивов *.txt";
            fd.DefaultExt = "txt";
            fd.FileName = saveName + "-archives";
            if(!(bool)fd.ShowDialog())
                return;
            setting.Set("lastFile", Path.GetDirectoryName(fd.FileName));
            try {
                using(var wr = File.CreateText(fd.FileName))
                    foreach(FInpItem it in Items) {
                        if(it.HasArchive == false)
                            continue;
                        wr.WriteLine(it.item.InpFileName);
                    }
            }
            catch(Exception ex) {
                MessageBox.Show(@"Ошибка:" + ex.Message, @"Внимание");
            }
        }
        
        private void syncClick(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();
            op.Title = @"Выберите Zip-файл для синхронизации";
            op.Filter = @"Zip files (*.zip)|*.zip";
            op.InitialDirectory = setting.getStr("syncF");
            if(!(bool)op.ShowDialog())
                return;
            // "syncF" is shared by zip sync, folder sync and INPX creation, so each opens where
            // the last one left off.
            setting.Set("syncF", Path.GetDirectoryName(op.FileName));
            sync(op.FileName, true);
        }

        private void synsFolderClick(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog op = new System.Windows.Forms.FolderBrowserDialog();
            op.Description = @"Выберите каталог для синхронизации";
            op.SelectedPath = setting.getStr("syncF");
            if(op.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            setting.Set("syncF", op.SelectedPath);
            sync(op.SelectedPath, false);
        }
        
        public bool IsSync {
            get { return (bool)GetValue(IsSyncProperty); }
            set { SetValue(IsSyncProperty, value); }
        }
        /// <summary>
        /// Number of items not marked false, meaning matched or not yet synced; it is recomputed by
        /// countHasArchive.
        /// </summary>
        public int HasArchive {
            get { return (int)GetValue(HasArchiveProperty); }
            set { SetValue(HasArchiveProperty, value); }
        }
        /// <summary>
        /// True while the background sync task runs; it is reset on the dispatcher when the task
        /// ends.
        /// </summary>
        public bool IsSyncWork {
            get { return (bool)GetValue(IsSyncWorkProperty); }
            set { SetValue(IsSyncWorkProperty, value); }
        }
        
        public InpxStatus status { get; set; }
        /// <summary>
        /// Enumerated many times (grid source, counting, saving, sync), so it should be a stable
        /// collection, not a one-shot query.
        /// </summary>
        internal IEnumerable<FInpItem> Items;
        internal InpType inpType { get; set; }
        internal string saveName;
        internal SectionSetting setting { get; set; }
        
        SortedDictionary<string, FInpItem> fileDict;
        
        public static readonly DependencyProperty IsSyncProperty = DependencyProperty.Register("IsSync", typeof(bool), typeof(Inp), new PropertyMetadata(false));
        public static readonly DependencyProperty HasArchiveProperty = DependencyProperty.Register("HasArchive", typeof(int), typeof(Inp), new PropertyMetadata(0));
        public static readonly DependencyProperty IsSyncWorkProperty = DependencyProperty.Register("IsSyncWork", typeof(bool), typeof(Inp), new PropertyMetadata(false));

        /// <summary>
        /// Returns every item to the unsynced state, so the count goes back to the full item total.
        /// Any extPath set by a zip sync is kept.
        /// </summary>
        private void cancelSyncClick(object sender, RoutedEventArgs e) {
            foreach(FInpItem it in Items)
                it.HasArchive = null;
            IsSync = false;
            countHasArchive();
        }

        private void countHasArchive() {
            // For example, with 10 items of which 7 are true and 3 are false, the count is 7.
            // Before any sync, all are null and the count is 10.
            HasArchive = Items.Count(it => it.HasArchive != false);
        }

        void dataSort(object sender, DataGridSortingEventArgs e) {
            // A column that is not currently ascending (unsorted or descending) becomes ascending;
            // an ascending column flips to descending.
            System.ComponentModel.ListSortDirection direction = (e.Column.SortDirection != System.ComponentModel.ListSortDirection.Ascending) ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
            // Marking the event handled stops the grid's own sort, so only the descriptions set
            // below apply.
            e.Handled = true;
            System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(dgrid.ItemsSource);
            // Clearing first means only the clicked column is sorted; earlier columns are not kept
            // as extra keys.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription(e.Column.SortMemberPath, direction));
            // The INP line is the tie-breaker, sorted in the same direction as the chosen column.
            dataView.SortDescriptions.Add(new System.ComponentModel.SortDescription("item.currentViewInp", direction));
            e.Column.SortDirection = direction;
        }
        
        private void closeClick(object sender, RoutedEventArgs e) {
            Close();
        }


        private void createInpx(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog op = new System.Windows.Forms.FolderBrowserDialog();
            op.Description = @"Выберите каталог для синхронизации";
            op.SelectedPath = setting.getStr("syncF");
            if(op.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            setting.Set("syncF", op.SelectedPath);
            // The maker receives the chosen folder and all items; it is run on a background task
            // and shown as the DataContext of a modal progress window.
            InpxMaker maker = new InpxMaker(inpType, Items, op.SelectedPath);
            FullInpx full = new FullInpx();
            full.DataContext = maker;
            Task.Factory.StartNew(() => maker.run());
            full.Owner = this;
            // ShowDialog blocks until the progress window closes, and only then are IsSync, the
            // count and the grid refreshed.
            full.ShowDialog();
            IsSync = true;

            countHasArchive();
            dgrid.Items.Refresh();
        }
    }
}
