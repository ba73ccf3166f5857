/*
 * Shows a book catalog as a folder tree beside a record grid and a preview pane, and drives a
 * Model that loads, edits, saves, imports and exports the catalog data. The constructor creates
 * the Model in edit mode and sets Listener as its callback. Through Listener the Model asks the
 * view to refresh visible rows, scroll to a folder, show a busy cursor, select a record or return
 * the hosting window. The Loaded handler restores the layout from config and, when IsApp is set,
 * starts loading the catalog. Each command checks the Model's IsFree, IsLocked and IsCompleted
 * flags and whether Root holds any books. Selecting a record rebuilds Preview, and a book opens
 * either in one reused reader window or through the shell from a temp file; Closing and the
 * window's Closed handler tear these down.
 */
using Base.ConfigFileNamespace;
using static Base.recordStatusExt;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Editor
{
    public partial class View : UserControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Model), typeof(View), new PropertyMetadata(null));
        public static readonly DependencyProperty CatalogProperty = DependencyProperty.Register("Catalog", typeof(string), typeof(View), new PropertyMetadata(null));
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(View), new PropertyMetadata(null));
        /// <summary>
        /// The default must be the long literal 0L because WPF requires a default value to match
        /// the registered type; a plain int 0 would fail at registration.
        /// </summary>
        public static readonly DependencyProperty memoryBusyProperty = DependencyProperty.Register("memoryBusy", typeof(long), typeof(View), new PropertyMetadata(0L));
        public static readonly DependencyProperty TabsPageProperty = DependencyProperty.Register("TabsPage", typeof(int), typeof(View), new PropertyMetadata(0));
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register("Preview", typeof(Base.PreviewBase), typeof(View), new PropertyMetadata(null));

        /// <summary>
        /// _Loaded copies this flag into Model, so it must be set before the control loads. When it
        /// is true, loading also starts initCatalog, and a successful OK closes the view.
        /// </summary>
        public bool IsApp { get; set; }

        /// <summary>
        /// When true, _Loaded initializes config and assigns config.context and config.DoEvents.
        /// Listener marshals onto the UI thread through config.context, and recordChanged calls
        /// config.DoEvents.
        /// </summary>
        public bool IsSetting {
            get;
            set;
        }

        /// <summary>
        /// OkClick calls this twice. The first call passes false, before Model.Ok, and acts as a
        /// veto: returning false aborts the OK. The second call passes true, after the model has
        /// finished.
        /// </summary>
        public Func<bool, bool> OkAction {
            get;
            set;
        }

        /// <summary>
        /// Closing invokes this last, and only when the close is not vetoed by a busy or locked
        /// model.
        /// </summary>
        public Action CancelAction {
            get;
            set;
        }

        public Action<string> OpenBookAction {
            get;
            set;
        }

        /// <summary>
        /// Null when nothing is selected or the selected item is not a Record.
        /// </summary>
        public Record SelectedRecord => datagrid.SelectedItem as Record;

        /// <summary>
        /// Passed to Model.init as the entry to select after a load. recordChanged keeps it equal
        /// to the current record's full file name, so reloading the catalog reselects the same
        /// book.
        /// </summary>
        public string TrySelect {
            get;
            set;
        }

        /// <summary>
        /// The single reader window for books with a built-in reader. readBookClick reuses it for
        /// the same record and replaces it for a different one.
        /// </summary>
        private Base.BookInWindow winbook { get; set; }

        /// <summary>
        /// Clears recordInReader before closing, so a later readBookClick cannot try to activate a
        /// closed window. Nulling winbook makes repeated calls do nothing.
        /// </summary>
        public void CloseWinBook() {
            if (winbook != null) {
                winbook.IsClosing = true;
                recordInReader = null;
                winbook.Close();
                winbook = null;
            }
        }

        // CONSTRUCTOR
        public View() {
            // In the designer the method returns before hooking Loaded, so no config or disk work
            // runs at design time.
            config.IsRuntimeMode = !DesignerProperties.GetIsInDesignMode(this);
            // The Model, its listener and the command objects are created before
            // InitializeComponent, so bindings created from the markup find them already set. The
            // command properties have no change notification.
            this.Model = new Model() { IsEditMode = true };
            this.Model.ParentListener = Listener;
            this.initCommands();
            InitializeComponent();
            if (!config.IsRuntimeMode) {
                return;
            }
            Loaded += _Loaded;
        }

        /// <summary>
        /// Saves the preview row height as a fraction of dataviewGrid's height and the tree width
        /// in pixels; _Loaded reads both back. The temp directory is removed recursively, and any
        /// failure to delete it is ignored.
        /// </summary>
        private void _Closed(object sender, EventArgs e) {
            CloseWinBook();
            config.SetData(@"window\previewHeight", previewRow.ActualHeight / dataviewGrid.ActualHeight);
            config.SetData(@"window\treeWidth", treeColumn.ActualWidth);
            try {
                Directory.Delete(config.TempDir, true);
            } catch {
            }
        }
        /// <summary>
        /// Unsubscribes itself first, so the setup runs once even if the control is loaded again.
        /// </summary>
        private void _Loaded(object sender, RoutedEventArgs e) {
            Loaded -= _Loaded;
            Window.GetWindow(this).Closed += _Closed;
            Model.IsApp = IsApp;
            Model.IsSetting = IsSetting;
            if (IsSetting) {
                config.init();
                config.context = SynchronizationContext.Current;
                config.DoEvents = DoEvents;
                preview.configFile = config.configFile;
            }
            // Clears leftover temp files at startup. readBookClick reuses an existing temp file
            // without rewriting it, so stale copies from an earlier session would otherwise be
            // opened.
            try {
                Directory.Delete(config.TempDir, true);
            } catch (Exception) {
            }
            this.Catalog = config.GetString(@"catalog\path");
            // First tells every DataGridExtColumn its own index and the last index. The second
            // loop then places each column whose configDisplayIndex equals i at display position
            // i.
            for (int i = 0; i < datagrid.Columns.Count; i++) {
                (datagrid.Columns[i] as DataGridExtColumn)?.init(i, datagrid.Columns.Count - 1);
            }
            for (int i = 0; i < datagrid.Columns.Count; i++) {

                if (datagrid.Columns.FirstOrDefault((DataGridColumn col) => (col as DataGridExtColumn).configDisplayIndex == i) is DataGridExtColumn column) {
                    column.DisplayIndex = i;
                }
            }

            try {
                // The preview row gets a star height from config, defaulting to 0.33. If that
                // value is below 1, the grid row gets the rest, so the two stars sum to 1. For
                // example, a stored 0.4 gives 0.4* and 0.6*, and the preview takes 40 percent of
                // the height. An invalid stored value, such as a negative one, makes GridLength
                // throw; the exception is swallowed and the sizes from the markup stay.
                previewRow.Height = new GridLength(config.GetDouble(@"window\previewHeight", 0.33), GridUnitType.Star);
                if (previewRow.Height.Value < 1.0) {
                    datagridRow.Height = new GridLength(1.0 - previewRow.Height.Value, GridUnitType.Star);
                }
                treeColumn.Width = new GridLength(config.GetDouble(@"window\treeWidth", 150.0), GridUnitType.Pixel);
            } catch (Exception) {
            }
            debugGrid.Visibility = Visibility.Collapsed;
            if (IsApp) {
                initCatalog();
            }
            tabs.Focus();
        }

        /// <summary>
        /// Only deselects the current folder; the tree's selection-change event then reaches
        /// treeChanged with the new selection.
        /// </summary>
        private void allRecord() {
            if (tree.SelectedItem is BaseFolder folder) {
                folder.IsSelected = false;
            }
        }

        /// <summary>
        /// Passes the newly selected folder, or null when the selection is cleared, to Root. Before
        /// a catalog is loaded, Root is null and nothing happens.
        /// </summary>
        private void treeChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            Model?.Root?.loadRecordList(e.NewValue);
        }

        /// <summary>
        /// Asks for confirmation, with No as the default button. Model.Save returns null on success
        /// or error text on failure. Requery is then invalidated so that the enabled state of the
        /// buttons is recomputed after the async work.
        /// </summary>
        private async void Save() {
            if (MessageBox.Show("Сохранение данных.\r\n" +
                "Все прежние данные будут удалены и заменены новыми.\r\n" +
                "Продолжить?", "Сохранение данных",
                MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.No) {
                return;
            }
            string strres = await Model.Save();
            if (strres != null) {
                MessageBox.Show($"Попытка сохранения привела к ошибке:\r\n{strres}", "Ошибка при сохранении",
                      MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns false to veto closing while the model is busy or locked. Any editor window is
        /// closed first, even when the close is vetoed. GC.GetTotalMemory(true) forces a full
        /// collection after the model is closed.
        /// </summary>
        internal bool Closing() {
            Editor?.Close(false);
            if (Model is Model model) {
                if (model.IsBusy) {
                    return false;
                }
                if (model.IsLocked) {
                    return false;
                }
                this.Model?.Close();
                GC.GetTotalMemory(true);
            }
            CloseWinBook();
            CancelAction?.Invoke();
            return true;
        }

        /// <summary>
        /// The Model's callback. For updateDataGrid the work is done with Send, which runs it on
        /// the captured UI context and makes the caller wait until the visible rows are refreshed.
        /// </summary>
        private object Listener(BaseFolder sender, Msg msg, object param = null) {
            if (msg == Msg.updateDataGrid) {
                config.context.Send(c => {
                    if (Model.Root == null) {
                        return;
                    }
                    var selitem = datagrid.SelectedItem;
                    var scrollviewer = Base.sys.FindVisualChild<ScrollViewer>(this.datagrid);
                    if (scrollviewer == null) {
                        return;
                    }
                    // Refreshes only the rows in view and uses the scroll offset as a row index.
                    // For example, offset 40.6 and viewport 20.3 give rows 40 to 61, and with 50
                    // records the upper bound is clamped to 49. The loop returns at the first row
                    // with no generated container, which also skips restoring the focus.
                    int from = (int)scrollviewer.VerticalOffset;
                    int to = from + (int)scrollviewer.ViewportHeight + 1;
                    to = to < Model.Root.RecordList.Count ? to : Model.Root.RecordList.Count - 1;
                    for (int i = from; i <= to; i++) {
                        if (!(datagrid.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)) {
                            return;
                        }
                        var record = row.DataContext as Record;
                        int ind = Model.Root.RecordList.IndexOf(record);
                        // Setting a blank Record and then the same record back replaces the item
                        // at that index twice. This makes the grid rebuild the row; assigning the
                        // same object alone may not count as a change.
                        Model.Root.RecordList[ind] = new Record();
                        Model.Root.RecordList[ind] = record;
                    }
                    // Restores focus to the previously selected item after the rebuilt rows have
                    // been processed by the dispatcher.
                    Dispatcher.BeginInvoke(new Action(() => {
                        Base.sys.SetFocusRowItem(datagrid, selitem);
                    }));
                }, null);
            }
            if (msg == Msg.beginInitRecord) {
                var twitem = generateFolderItem(sender);
                config.context.Send(c => {
                    twitem?.BringIntoView();
                }, null);
            }
            // param must be a bool. ClearValue removes the local cursor, so the inherited or
            // styled cursor applies again instead of a forced arrow.
            if (msg == Msg.IsBusy) {
                if ((bool)param) {
                    viewGrid.Cursor = Cursors.Wait;
                }
                else {
                    viewGrid.ClearValue(CursorProperty);
                }
            }
            // Post is asynchronous, so the model does not wait for the selection. The view
            // switches to tab 1 only when a record was actually given.
            if (msg == Msg.tryselect) {
                config.context.Post(c => {
                    Base.sys.SetFocusRowItem(datagrid, param);
                    if (param != null) {
                        TabsPage = 1;
                    }
                }, null);
            }
            // Returns the hosting window; all other messages return null.
            if (msg == Msg.getWindow) {
                return Base.sys.FindVisualParent<Window>(this);
            }
            return null;
        }

        /// <summary>
        /// Walks down from the tree, getting each level's container from the previous container's
        /// generator, and returns the container that belongs to folder. The walk only works if
        /// FindParents lists the folders from the top level down to folder itself. It returns null
        /// when any level has no generated container, for example when an ancestor is collapsed.
        /// </summary>
        private TreeViewItem generateFolderItem(BaseFolder folder) {
            if (folder == null) {
                return null;
            }
            var listparent = new List<BaseFolder>();
            folder.FindParents(listparent);
            ItemsControl cont = tree;
            foreach (BaseFolder lp in listparent) {
                if (!(cont.ItemContainerGenerator.ContainerFromItem(lp) is TreeViewItem container)) {
                    return null;
                }
                cont = container;
                if (lp == folder) {
                    return container;
                }
            }
            return null;
        }

        /// <summary>
        /// Ignored while the model is busy. Otherwise it reloads Catalog and asks the model to
        /// reselect TrySelect.
        /// </summary>
        public void initCatalog() {
            if (Model.IsBusy) {
                return;
            }
            this.Model.init(Catalog, "all", TrySelect);
        }

        /// <summary>
        /// Disposes the old preview and pumps pending UI work before building the new one. There
        /// are three sources. A record with book and annotation status uses its own book body.
        /// Otherwise annotation data comes from the record or from FileRec.findAnno. Without any
        /// data, Adapter.getPreview works from the file name.
        /// </summary>
        private void recordChanged(object sender, SelectionChangedEventArgs e) {
            Preview?.Dispose(); Preview = null;
            config.DoEvents();
            var rec = SelectedRecord;
            TrySelect = rec?.FullFileName;
            if (rec == null) {
                return;
            }
            if (rec.Status == Base.recordStatus.bookAndAnno) {
                Preview = new Base.PreviewBase() { Anno = rec.bookReader(Base.desc.bookbody) };
                return;
            }
            string bookname = rec.FullFileName;
            var data = rec.HasAnno ? rec.annoData : null;
            if (data == null) {
                data = new Base.FileRec(bookname).findAnno();
            }
            if (data == null) {
                Preview = Base.Adapter.getPreview(ref bookname);
                return;
            }
            // The fixed name makes FlowFb2 treat the annotation data as fb2, whatever the real
            // file is.
            bookname = @"type.fb2";
            Preview = Base.FlowFb2.getPreview(ref bookname, data);
        }

        public Model Model {
            get {
                return (Model)GetValue(ModelProperty);
            }
            set {
                SetValue(ModelProperty, value);
            }
        }

        public string Catalog {
            get {
                return (string)GetValue(CatalogProperty);
            }
            set {
                SetValue(CatalogProperty, value);
            }
        }

        public string Caption {
            get {
                return (string)GetValue(CaptionProperty);
            }
            set {
                SetValue(CaptionProperty, value);
            }
        }

        public long memoryBusy {
            get {
                return (long)GetValue(memoryBusyProperty);
            }
            set {
                SetValue(memoryBusyProperty, value);
            }
        }

        public int TabsPage {
            get {
                return (int)GetValue(TabsPageProperty);
            }
            set {
                SetValue(TabsPageProperty, value);
            }
        }

        public Base.PreviewBase Preview {
            get {
                return (Base.PreviewBase)GetValue(PreviewProperty);
            }
            set {
                SetValue(PreviewProperty, value);
            }
        }

        /// <summary>
        /// Folder picker for the catalog root. Setting InitialDirectory sits in a try block because
        /// an invalid stored path can throw.
        /// </summary>
        private void catalogClick(object sender, RoutedEventArgs e) {
            var folderbrowser = new CommonOpenFileDialog {
                Title = "Папка с книгами",
                AllowNonFileSystemItems = true,
                IsFolderPicker = true,
                Multiselect = false,
                EnsurePathExists = true,
            };
            var prevfolder = config.GetString(@"catalog\path");
            try {
                folderbrowser.InitialDirectory = prevfolder;
            } catch {
            }
            if (folderbrowser.ShowDialog() == CommonFileDialogResult.Ok) {
                var folder = folderbrowser.FileName;
                // Non-file-system items are allowed, so the result may be a file; in that case its
                // directory is used.
                if (File.Exists(folder)) {
                    folder = Path.GetDirectoryName(folder);
                }
                config.SetData(@"catalog\path", folder);
                Catalog = folder;
                initCatalog();
            }
        }

        /// <summary>
        /// Handled stops the DataGrid's own sorting; Root.sort does the work instead. Clicks are
        /// ignored while the model is busy.
        /// </summary>
        private void datagrid_Sort(object sender, DataGridSortingEventArgs e) {
            e.Handled = true;
            if (Model.IsBusy) {
                return;
            }
            Model?.Root?.sort(e.Column);
        }

        /// <summary>
        /// At most one editor is open: ShowEditorClick closes the previous one before creating a
        /// new one.
        /// </summary>
        private EditorWindow Editor {
            get;
            set;
        }


        /// <summary>
        /// Remembers the last tab used in the editor, so the next editor window opens on the same
        /// tab.
        /// </summary>
        private int SelectedTabEditor {
            get;
            set;
        }

        /// <summary>
        /// e is null when this runs from EditBookCommand, which is reached through the Enter key.
        /// Mouse calls proceed only for the left button. A record must have a readable status
        /// before it can be edited.
        /// </summary>
        private void ShowEditorClick(object sender, MouseButtonEventArgs e) {
            if (e != null && e.ChangedButton != MouseButton.Left) {
                return;
            }
            if (Model.IsBusy || Model.IsLocked) {
                return;
            }
            var record = datagrid.SelectedItem as Record;
            if (record == null) {
                return;
            }
            if (record.Status.HasRecord() == false) {
                MessageBox.Show("Эта запись не прочитана (нажмите кнопку 'Создать')\r\nили содержит ошибку в файле..");
                return;
            }
            Editor?.Close(false);
            Editor = new EditorWindow(record);
            Editor.editor.SelectedIndex = SelectedTabEditor;
            // The view stays disabled while the editor is open, and this callback enables it
            // again. On a true result the edited row is rebuilt with the same replace trick as
            // Listener and then selected again.
            Editor.CloseAction = result => {
                SelectedTabEditor = Editor.editor.SelectedIndex;
                IsEnabled = true;
                if (result) {
                    int ind = Model.Root.RecordList.IndexOf(record);
                    Model.Root.RecordList[ind] = new Record();
                    Model.Root.RecordList[ind] = record;
                    datagrid.SelectedIndex = ind;
                }
            };
            // The grid is disabled, so its selection cannot change; readBookClick therefore opens
            // the record being edited.
            Editor.OpenBookAction = () => readBookClick(null, null);
            Editor.Show();
            IsEnabled = false;
        }

        /// <summary>
        /// Shows the cell text as a tooltip only when the text needs at least the width it was
        /// given. For example, desired 180 and actual 120 shows the tooltip, while desired 80 and
        /// actual 120 cancels it by marking the event handled.
        /// </summary>
        private void toolTipOpened(object sender, ToolTipEventArgs e) {
            DataGridCell cell;
            if (sender is DataGridCell) {
                cell = sender as DataGridCell;
            }
            else {
                cell = Base.sys.FindVisualParent<DataGridCell>(sender as DependencyObject);
            }
            if (cell == null) {
                return;
            }
            if (cell.DesiredSize.Width >= cell.ActualWidth) {
                (sender as FrameworkElement).ToolTip = (cell.Content as TextBlock)?.Text;
            }
            else {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Deselects any folder, swallowing the error when nothing is selected. It then clears the
        /// direction of the column sorted on "folder", passes that column to Root.sort and scrolls
        /// to the first record; the scroll is skipped silently when the list is empty.
        /// </summary>
        private void errorViewClick(object sender, EventArgs e) {
            if (Model.IsBusy) {
                return;
            }
            try {
                (tree.SelectedItem as BaseFolder).IsSelected = false;
            } catch {
            }
            var column = datagrid.Columns.FirstOrDefault(c => c.SortMemberPath == "folder");
            column.SortDirection = null;
            Model?.Root?.sort(column);
            try {
                datagrid.ScrollIntoView(Model.Root.RecordList[0]);
            } catch {
            }
        }


        /// <summary>
        /// The reader control inside winbook. ClearReader is called on it before it is replaced.
        /// </summary>
        private Base.IReader baseReader { get; set; } = null;

        /// <summary>
        /// Set only after a successful Load and cleared when winbook closes, so it names the book
        /// currently open in the reader window.
        /// </summary>
        private Record recordInReader { get; set; } = null;

        /// <summary>
        /// There are two paths. If Adapter has a reader for the book's extension, for example "fb2"
        /// giving "book.fb2", the book opens in winbook. Otherwise the book stream is written to a
        /// temp file and handed to the shell.
        /// </summary>
        private void readBookClick(object sender, RoutedEventArgs e) {
            var record = datagrid.SelectedItem as Record;
            if (record == null) {
                return;
            }
            string bookname = record.FullFileName;
            string strpath = @"book." + record.bookReader(Base.desc.ext);
            if (Base.Adapter.HasReader(strpath)) {
                // The same record with its window still open is only brought forward, not
                // reloaded.
                if (record == recordInReader && winbook != null) {
                    winbook.Activate();
                    return;
                }
                winbook?.Close(); baseReader?.ClearReader();
                baseReader = Base.Adapter.getReader(strpath);
                if (baseReader == null) {
                    return;
                }
                winbook = new Base.BookInWindow() {
                    config = new Base.ConfigFile(config.readersFile)
                };
                winbook.Content = baseReader;
                winbook.Title = "Книга: ...";
                winbook.IsClosing = true;
                winbook.Closed += (object c, EventArgs by) => {
                    recordInReader = null;
                };
                winbook.Show();
                // Each load gets a fresh history item built on an empty XML element that holds the
                // record.
                var arg = new Base.ReaderInfo() {
                    config = new Base.ConfigFile(config.readersFile),
                    file = bookname,
                    history = new Base.HistoryItem(new System.Xml.XmlDocument().CreateElement("root"))
                    {
                        record = record
                    }
                };
                // On failure the reader's error text is shown and the window closed; the Closed
                // handler then resets recordInReader.
                if (baseReader.Load(arg)) {
                    Keyboard.Focus(baseReader as IInputElement);
                    recordInReader = record;
                    winbook.Title = "Книга: " + record.bookReader(Base.desc.title);
                    winbook.ShowToFront();
                }
                else {
                    MessageBox.Show(arg.error, $"Ошибка в файле {Base.sys.GetFileName(arg.file)}");
                    winbook.Close();
                }
                return;
            }
            var recdata = new Base.FileRec(record.FullFileName, Base.RecOpt.onlybookstream);
            if (recdata.bookStream != null) {
                // The temp name joins the parent directory name, a tilde and the cleaned file
                // name, so "x/books/a.fb2" becomes "books~a.fb2". Books with the same name in
                // different folders therefore get separate temp files.
                string lnk = Base.sys.GetFileName(Base.sys.GetDirectoryName(recdata.bookName)) + "~" +
                    Base.sys.removeInvalidChars(Base.sys.GetFileName(recdata.bookName));
                string filetmp = config.TempDir + "\\" + lnk;
#pragma warning disable CA1416
                try {
                    // An existing temp file is reused as is.
                    if (!File.Exists(filetmp)) {
                        File.WriteAllBytes(filetmp, recdata.bookStream.ToArray());
                    }
                    var osfile = new Process {
                        StartInfo = { FileName = filetmp, UseShellExecute = true }
                    };
                    // Started through the shell, so a document path opens its associated
                    // program.
                    osfile.Start();
                    // All exceptions are swallowed, and the stream is closed only when the start
                    // succeeds.
                    recdata.bookStream.Close();
                } catch {
                }
#pragma warning restore CA1416
            }
        }

        private void datagridKeyDown(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// WPF evaluates each predicate on requery. Most actions require CanWork, meaning an idle,
        /// unlocked model with books. Create needs an unlocked, unfinished model and an existing
        /// catalog folder, and then switches to tab 1. Close is always allowed when nothing is
        /// loaded or no books were counted. ClearEditCommand needs an edited Record as its
        /// parameter.
        /// </summary>
        private void initCommands() {
            this.OkCommand = new Base.RelayCommand(() => {
                OkClick();
            }, () => (Model.IsFree && !Model.IsLocked) || (CanWork() && Model?.Root != null));
            this.UpdateCommand = new Base.RelayCommand(() => {
                initCatalog();
            }, () => Model.IsFree && !Model.IsLocked);
            this.EditBookCommand = new Base.RelayCommand(() => {
                ShowEditorClick(null, null);
            }, () => CanWork() && HasSelectedRecord());
            this.ReadBookCommand = new Base.RelayCommand(() => {
                readBookClick(null, null);
            }, () => CanWork() && HasSelectedRecord());
            this.CreateCommand = new Base.RelayCommand(() => {
                Model.initRecords();
                tabs.SelectedIndex = 1;
            }, () => !Model.IsLocked && !Model.IsCompleted && Directory.Exists(Catalog));
            this.SaveCommand = new Base.RelayCommand(() => {
                Save();
            }, () => CanWork());
            this.ShowErrorCommand = new Base.RelayCommand(() => {
                errorViewClick(null, null);
            }, () => CanWork());
            this.AllRecordCommand = new Base.RelayCommand(() => {
                allRecord();
            }, () => tree?.SelectedItem != null);
            this.CreateIndexCommand = new Base.RelayCommand(() => {
                CreateLocalIndex();
            }, () => CanWork() && IsSubFolderSelected());
            this.ReadInpxCommand = new Base.RelayCommand(() => {
                ReadInpx(Base.initMode.setdata);
            }, () => CanWork());
            this.ReadInpxDPCommand = new Base.RelayCommand(() => {
                ReadInpx(Base.initMode.setdpdata);
            }, () => CanWork());
            this.RestoreBooksCommand = new Base.RelayCommand(() => {
                Model?.RestoreBooks();
            }, () => CanWork());
            this.MakeInpxCommand = new Base.RelayCommand(() => {
                MakeInpx();
            }, () => CanWork());
            this.BookClearCommand = new Base.RelayCommand(() => {
                ClearData(Base.initMode.cleardata);
            }, () => CanWork());
            this.EditClearCommand = new Base.RelayCommand(() => {
                ClearData(Base.initMode.clearedit);
            }, () => CanWork());
            this.SortEditedCommand = new Base.RelayCommand(() => {
                SortEdited();
            }, () => CanWork());
            this.CloseCommand = new Base.RelayCommand(() => {
                Closing();
            }, () => (Model.Root == null || Model.Root.TotalBooks == 0) ? true : CanWork());
            this.ClearEditCommand = new Base.RelayCommand(param => ClearEditRecord(param), param => (param != null) && ((param as Record).IsEdited && CanWork()));
        }

        private void SortEdited() {
            Model?.Root?.SortEdited();
        }

        /// <summary>
        /// The OK action is aborted if OkAction vetoes it. After Model.Ok the view closes when
        /// IsApp is set. Whatever the result, OkAction is told with true, and the model and reader
        /// are closed and a collection is forced.
        /// </summary>
        private async void OkClick() {
            if (OkAction?.Invoke(false) == false) {
                return;
            }
            if (await Model?.Ok()) {
                if (IsApp) {
                    Closing();
                }
            }
            if (Model.IsCompleted) {
                if (IsApp) {
                    Model?.Close();
                }
            }
            OkAction?.Invoke(true);
            Model?.Close();
            CloseWinBook();
            GC.GetTotalMemory(true);
        }


        /// <summary>
        /// Picks the confirmation text for the mode; any other mode leaves it null. On Yes the data
        /// is cleared through Root.syncInpx with no file, and the visible rows are refreshed.
        /// </summary>
        private void ClearData(Base.initMode mode) {
            string str = null;
            switch (mode) {
                case Base.initMode.cleardata:
                    str = "Данные для книг будут удалены!!!\r\n" +
                        "Для их восстановления нажмите 'Создать' либо загрузите INPX файл.\r\n" +
                        "Начать удаление?";
                    break;
                case Base.initMode.clearedit:
                    str = "Редактируемые данные (аннотации и метаданные) будут удалены.\r\n" +
                        "Для окончательного (физичискего) удаления нажмите 'Сохранить'.\r\n" +
                        "Для отмены удаления и восстановления нажмите 'Обновить'.\r\n" +
                        "Начать удаление?";
                    break;
            }
            if (MessageBox.Show(str, "Удаление данных", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                Model?.Root.syncInpx(null, mode);
                Listener(null, Msg.updateDataGrid);
            }
        }

        /// <summary>
        /// Starts from the last saved path. The dialog asks before overwriting by default, and any
        /// existing file is then deleted before Model.MakeInpx writes it. Errors are ignored.
        /// </summary>
        private void MakeInpx() {
            var save = new SaveFileDialog {
                Filter = "файл .inpx|*.inpx",
                Title = "Объеденить и сохранить данные как файл .inpx"
            };
            try {
                save.InitialDirectory = Path.GetDirectoryName(config.GetString(@"inpx_saved\path"));
                save.FileName = Base.sys.GetFileName(config.GetString(@"inpx_saved\path"));
            } catch {
            }
            try {
                var sr = save.ShowDialog();
                if (sr.HasValue && sr.Value) {
                    config.SetData(@"inpx_saved\path", save.FileName);
                    try {
                        File.Delete(save.FileName);
                    } catch {
                    }
                    Model.MakeInpx(save.FileName);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Remembers the chosen file and passes it with mode, either setdata or setdpdata, to
        /// Model.ReadInpx.
        /// </summary>
        private void ReadInpx(Base.initMode mode) {
            var read = new OpenFileDialog {
                Filter = "file .inpx|*.inpx",
                Title = "Укажите файл .inpx с данными для книг",
                CheckFileExists = true,
                CheckPathExists = true
            };
            try {
                read.InitialDirectory = Path.GetDirectoryName(config.GetString(@"inpx_external\path"));
                read.FileName = Base.sys.GetFileName(config.GetString(@"inpx_external\path"));
            } catch {
            }
            try {
                var sr = read.ShowDialog();
                if (sr.HasValue && sr.Value) {
                    config.SetData(@"inpx_external\path", read.FileName);
                    Model.ReadInpx(read.FileName, mode);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Works only on a subfolder, not the root, and only when that folder has been read
        /// completely. The model is saved first, and any save error cancels the index.
        /// </summary>
        private async void CreateLocalIndex() {
            var folder = tree.SelectedItem as BaseFolder;
            if (folder == null || folder is RootFolder) {
                return;
            }
            if (folder.IsCompleted == false) {
                MessageBox.Show("Эта папка не прочитана полностью - нажмите кнопку 'Создать'", "");
                CommandManager.InvalidateRequerySuggested();
                return;
            }
            string strres = await Model.Save();
            if (strres != null) {
                MessageBox.Show($"Попытка сохранения данных привела к ошибке:{strres}", "Отмена операции",
                   MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            folder.CreateLocalIndex();
            CommandManager.InvalidateRequerySuggested();
        }

        public Base.RelayCommand OkCommand { get; set; }

        public Base.RelayCommand UpdateCommand { get; set; }

        public Base.RelayCommand EditBookCommand { get; set; }

        public Base.RelayCommand ReadBookCommand { get; set; }

        public Base.RelayCommand CreateCommand { get; set; }

        public Base.RelayCommand PauseCommand { get; set; }

        public Base.RelayCommand SaveCommand { get; set; }

        public Base.RelayCommand ShowErrorCommand { get; set; }

        public Base.RelayCommand AllRecordCommand { get; set; }

        public Base.RelayCommand CloseCommand {
            get;
            set;
        }

        public Base.RelayCommand CreateIndexCommand { get; set; }

        public Base.RelayCommand ReadInpxCommand { get; set; }

        public Base.RelayCommand ReadInpxDPCommand { get; set; }

        public Base.RelayCommand RestoreBooksCommand { get; set; }

        public Base.RelayCommand MakeInpxCommand { get; set; }

        public Base.RelayCommand BookClearCommand { get; set; }

        public Base.RelayCommand EditClearCommand { get; set; }

        public Base.RelayCommand SortEditedCommand { get; set; }

        public Base.RelayCommand ClearEditCommand { get; set; }

        /// <summary>
        /// Pushes a nested dispatcher frame whose Background-priority callback ends it. Work queued
        /// at higher priority, such as input and rendering, therefore runs before the method
        /// returns.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void DoEvents() {
            try {
                DispatcherFrame dispatcherFrame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), dispatcherFrame);
                Dispatcher.PushFrame(dispatcherFrame);
            } catch (Exception) {
            }
        }
        private object ExitFrame(object f) {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        private void treeSizeChanged(object sender, SizeChangedEventArgs e) {
        }



        private void previewSizeChanged(object sender, SizeChangedEventArgs e) {
        }

        private bool HasSelectedRecord() {
            return datagrid?.SelectedItem != null;
        }

        /// <summary>
        /// True only when a tree item is selected and it is not Root.
        /// </summary>
        private bool IsSubFolderSelected() {
            if (tree?.SelectedItem != null) {
                return !(tree?.SelectedItem == Model.Root);
            }
            return false;
        }

        /// <summary>
        /// Clears the edits on one record, then refreshes the visible rows.
        /// </summary>
        private void ClearEditRecord(object param) {
            (param as Record)?.TryInpx(null, Base.initMode.clearrecord);
            Listener(null, Msg.updateDataGrid);
        }

        /// <summary>
        /// Requires an idle, unlocked model with a Root that counts at least one book.
        /// </summary>
        private bool CanWork() {
            if (Model.IsFree && !Model.IsLocked && Model.Root != null) {
                return Model.Root.TotalBooks > 0;
            }
            return false;
        }

        /// <summary>
        /// Guards against re-entry, because the BringIntoView call inside the handler raises the
        /// same event again.
        /// </summary>
        private bool mSuppressRequestBringIntoView;

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
            if (mSuppressRequestBringIntoView) {
                return;
            }
            e.Handled = true;
            mSuppressRequestBringIntoView = true;
            TreeViewItem item = sender as TreeViewItem;
            if (item != null) {
                // Widens the target 1000 pixels to the left, so only vertical scrolling follows
                // the item and the view does not jump sideways to its indent. For example, an item
                // 200 wide gives x = -1000 and width 1200.
                Rect newTargetRect = new Rect(-1000, 0, item.ActualWidth + 1000, item.ActualHeight);
                item.BringIntoView(newTargetRect);
            }
            mSuppressRequestBringIntoView = false;
        }

        /// <summary>
        /// The shortcuts work only on tab 1. Enter is marked handled so that the grid does not also
        /// move to the next row.
        /// </summary>
        private void editorKeyDown(object sender, KeyEventArgs e) {
            if (tabs.SelectedIndex == 1) {
                if (e.Key == Key.F6) {
                    ReadBookCommand.Execute(null);
                }
                if (e.Key == Key.F5 && UpdateCommand.CanExecute(null)) {
                    UpdateCommand.Execute(null);
                }
                if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) != 0 && SaveCommand.CanExecute(null)) {
                    SaveCommand.Execute(null);
                }
                if (e.Key == Key.Return && EditBookCommand.CanExecute(null)) {
                    EditBookCommand.Execute(null);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from child selectors such as the grid and the tree, so only
        /// the tab control's own changes move focus to the selected tab.
        /// </summary>
        private void tabsChanged(object sender, SelectionChangedEventArgs e) {
            if (sender == e.OriginalSource) {
                (tabs.SelectedItem as FrameworkElement).Focus();
            }
        }

        /// <summary>
        /// Moving focus to the button makes the box lose focus, which runs catalogLostFocus.
        /// </summary>
        private void catalogKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                e.Handled = true;
                catalogButton.Focus();
            }
        }

        /// <summary>
        /// Reloads only when the text differs from Catalog, ignoring case.
        /// </summary>
        private void catalogLostFocus(object sender, RoutedEventArgs e) {
            if (string.Compare(Catalog, catalogBox.Text, true) == 0) {
                return;
            }
            Catalog = catalogBox.Text;
            initCatalog();
        }

    }

}
