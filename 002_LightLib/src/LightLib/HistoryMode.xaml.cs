/*
 * Shows the reading history in a data grid and drives it through MessageRouter messages. On Loaded
 * it builds a History from the settings file, trims it to a size limit, binds the grid and listens
 * for collection changes, which it then rebroadcasts as historyChanged requests. Mode messages
 * show or hide the control, and Request messages return history items for a record or a path.
 * Selecting a row publishes the book and loads its preview. The isChanged and selectionPaused
 * flags hold off selection handling during bulk removals and until the history reports it is
 * ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Base;
using GridHelpers;
using MessageBus;
using SettingsStore;
using static Base.Common;

namespace LightLib
{
    public partial class HistoryMode:UserControl,ILinker
    {
        dataType lastDataMode;
        Base.History history;
        BookItem selectedBook { get; set; }
        /// <summary>
        /// The quick-link entry for history mode; its IsChecked follows this control's visibility.
        /// </summary>
        LinkCommand QuickLink = QuickLinks.qLinks.FirstOrDefault(itm => itm.data ==dataType.HistoryMode);
        public HistoryMode()
        {
            // The command is assigned before InitializeComponent, so the property already holds it
            // when the XAML is loaded; the property raises no change notification.
            DelAllComm = new RelayCommand(DelAll, DelAllCanExec);
            MessageRouter.Register(this);
            InitializeComponent();
            this.IsVisibleChanged += HistoryMode_IsVisibleChanged;
            this.Loaded += HistoryMode_Loaded;
        }

        private void item_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are rebroadcast and trigger dbAccess.Set; Replace, Move and
            // Reset pass silently.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                MessageRouter.SendMessage(actType.Request, dataType.historyChanged, null, null, null);
                dbAccess.Set();
            }
        }

        public void MsgListener(Message msg)
        {
            // Before Loaded creates history, every message is handled; afterwards, messages are
            // ignored unless UsedData is true.
            if (history != null && !history.UsedData) return;
            switch (msg.action)
            {
                case actType.open:
                    if (msg.data == dataType.HistoryMode) msg.result = true;
                    break;
                case actType.selected:
                    if (msg.data == dataType.Book) {
                        var itm = msg.param as BookItem;
                        selectedBook = itm;
                    }
                    break;
                case actType.Modes:
                    // Switching to history mode shows the grid, re-sorts it and preselects the
                    // entry whose path matches the last selected book. Any other mode hides the
                    // grid and is remembered as the target for Escape.
                    if (msg.data == dataType.HistoryMode)
                    {
                        root.Visibility = Visibility.Visible;
                        updateHistory();
                        datagrid.SelectedItem = null;
                        // With no selected book the path is null, and the returned item decides
                        // whether anything gets selected.
                        var item = history.GetItem(selectedBook?.bookRecord.getFileRec(false).fullName, false);
                        if (item != null)
                        {
                            item.IsSelected=true;
                            datagrid.SelectedItem = item;
                            DataGridHelper.ScrollToItem(datagrid, datagrid.SelectedItem);
                            datagrid.CurrentItem=item;
                        }
                    }
                    else {
                        root.Visibility = Visibility.Collapsed;
                        lastDataMode = msg.data;
                    }
                    break;
                case actType.CanExecute:
                    if (msg.data == dataType.HistoryMode) msg.result = true;
                    break;
                case actType.Execute:
                    // Marks the history as closing, calls WhenReady, then closes it.
                    if (msg.data == dataType.CloseProgram) {
                        history.IsClosing = true;
                        history.WhenReady();
                        history?.Close();
                    }
                    break;
                case actType.KeyPress:
                    if (this.Visibility == Visibility.Visible && msg.param is Key && (Key)msg.param == Key.Escape)
                    {
                        // No other mode has been recorded yet (the enum default), so Escape falls
                        // back to library mode.
                        if (lastDataMode == default(dataType))
                            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                        else
                            MessageRouter.SendMessage(actType.Modes, lastDataMode, null, null, null);
                        msg.Handled = true;
                    }
                    break;
                case actType.Request:
                    if (msg.data == dataType.historyItemRec) {
                        var frec = msg.param as RecordBase;
                        // param1 must carry a bool here; the cast throws if it is null or not a
                        // bool.
                        var IsNew = (bool)msg.param1;
                        var res = history.GetItem(frec, IsNew);
                        msg.result = res;
                    }
                    if (msg.data == dataType.historyItemPath) {
                        var path = msg.param?.ToString();
                        var res = history.GetItem(path, false);
                        msg.result = res;
                    }
                    break;
                case actType.MenuList:
                    break;
                case actType.FileShow:
                    break;
                default:
                    break;
            }
        }

        private void datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The old preview is cleared on every selection change, even one that is then ignored
            // below.
            Preview?.CurrentPrev?.Clear();
            if (Preview?.CurrentPrev != null) Preview.CurrentPrev =null;
            // selectionPaused spans the interval from updateHistory until the history is ready;
            // isChanged spans bulk removals, so rows vanishing from the selection do not publish
            // books.
            if (selectionPaused) return;
            if (isChanged) return;
            var item = datagrid.SelectedItem as HistoryItem;
            if (item != null)
            {
                var book = new BookItem(item);
                // If publishing the selection throws, no preview is loaded.
                try { MessageRouter.SendMessage(actType.selected, dataType.Book, book, null, null); } catch { return; }
                string argLine=item.filePath;
                // getPreview takes the path by ref, so a local copy is passed and item.filePath
                // stays untouched.
                var Prev = Adapter.getPreview(ref argLine, null);
                Preview.CurrentPrev = Prev;
            }
        }

        #region ButClicks
        private void delButtonClick(object sender, RoutedEventArgs e)
        {
            // The old index is kept so that a neighbouring row can be reselected after the
            // deletion.
            int i = datagrid.SelectedIndex;
            // The selection is copied into an array first, because removing rows changes
            // SelectedItems.
            var rows = (new object[datagrid.SelectedItems.Count]); datagrid.SelectedItems.CopyTo(rows, 0);
            if (MessageBox.Show($"Метки чтения ({rows.Length} шт.) будут удалены. Продолжить?", "Вы уверены?", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Cancel) return;
            isChanged = true;
            history.RemoveRange(rows, false);
            isChanged = false;
            // The index is clamped to the shrunken list. Example: with 10 rows and index 9
            // selected, deleting that row leaves 9 rows, so index 8 is selected. If every row is
            // deleted, i becomes -1 and nothing is selected.
            i = i >= datagrid.Items.Count ? datagrid.Items.Count - 1 : i;
            if (i >= 0)
            {
                datagrid.SelectedIndex = i;
                var item1 = datagrid.SelectedItem;
                if (item1 == null) return;
                datagrid.CurrentItem = item1;
                datagrid.ScrollIntoView(item1);
            }

        }
        private void updateHistory()
        {
            var view = (CollectionViewSource.GetDefaultView(datagrid.ItemsSource));
            view.SortDescriptions.Clear();
            // The view is sorted by ID with the highest first, replacing any sort chosen by
            // clicking column headers.
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("ID", System.ComponentModel.ListSortDirection.Descending));
            view.Refresh();
            selectionPaused = true;
            // OnHistoryLoaded runs only after the WhenReady task completes; until then, selection
            // changes are ignored.
            history.WhenReady().GetAwaiter().OnCompleted(OnHistoryLoaded);
        }
        private void readButtonClick(object sender, RoutedEventArgs e)
        {
            // Three paths: the entry is missing, the sender is readButton (open in reader mode),
            // or any other sender (locate the book in the library).
            if ((datagrid.SelectedItem as HistoryItem) == null) return;
            var item = datagrid.SelectedItem as HistoryItem;
            var record = item.Record;
            if (record == null) return;

            // A missing file offers to drop its entry and never opens anything.
            if (!item.Exists) {
                if (MessageBox.Show($"Файл {record.fullName} удален или перемещен. Удалить эту запись из библиотеки?", Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes) history.Remove(item, false);
                return;
            }
            if (sender == readButton)
            {
                DataGridHelper.ScrollToItem(datagrid, datagrid.SelectedItem);
                MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, null, null, null);
                return;
            }
            string filename = record.fullName;
            var sourceData = MessageRouter.SendMessage(actType.Request, dataType.currentData, null, null, null) as SourceData;
            // The first catalog that prefixes the path (case-insensitive) is cut off, and the rest
            // goes through TrimPathChars. For example, catalog "C:\Books" and file
            // "C:\Books\a\b.fb2" leave "\a\b.fb2" before trimming.
            if (sourceData != null) foreach (var catalog in sourceData.catalogs)
                {
                    if (filename.StartsWith(catalog, StringComparison.OrdinalIgnoreCase))
                    {
                        filename = DataGridHelper.TrimPathChars(filename.Remove(0, catalog.Length));
                        break;
                    }
                }
            // ShowRecord must return a bool. If the current data shows the record, only library
            // mode is entered; otherwise, library mode is entered and OpenHistory is sent with the
            // book line and a flag telling whether gotoBookButton was the sender.
            if ((bool)MessageRouter.SendMessage(actType.ShowRecord, dataType.currentData, filename, null, null))
            {
                // Posted to the UI context, so this runs after the current click handler has
                // finished.
                AppSettings.UiContext.Post(delegate
                {
                    MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                    gotoBookButton.IsEnabled = true;
                }, null);
            }
            else
            {
                AppSettings.UiContext.Post(delegate
                {
                    MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                    AppSettings.GetChangedCallback().Invoke();
                    MessageRouter.SendMessage(actType.Execute, dataType.OpenHistory, new List<string>() { record.bookLine }, gotoBookButton == sender, null);
                }, null);
            }
        }
        private void dataGridRow_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 1) return;
            if (e != null)
            {
                if (e.ChangedButton != MouseButton.Left) return;
                var row = DataGridHelper.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
                // Only a left single click on the row that is already selected opens it. The first
                // click on a row just selects it.
                if (row?.DataContext != datagrid.SelectedItem) return;
            }
            readButtonClick(readButton, null);
        }
        private bool isChanged = false;
        private bool selectionPaused = false;
        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (datagrid.SelectedItem == null) return;
            // Return opens the selected entry in the reader; Delete removes the selected rows
            // after confirmation.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                readButtonClick(readButton, null);
            }
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                delButtonClick(null, null);
            }
        }
        #endregion

        #region ToolTip
        private void ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell == null) return;
            var Content = cell.Content as TextBlock;
            if (Content == null)
            {
                e.Handled = true;
                return;
            }
            // The tooltip is suppressed unless the text block is wider than its cell, that is,
            // unless the text is clipped; when it is shown, it carries the full text.
            if (cell.ActualWidth >= Content.ActualWidth)
            {
                e.Handled = true;
                return;
            }
            cell.ToolTip = (Content).Text;
        }
        private void Cell_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            var tw = textBlock.ActualWidth;
            var s = textBlock.DesiredSize;
            // The tooltip is suppressed when the text block is already as wide as it wants to be.
            if (tw <= s.Width) e.Handled = true;
        }
        #endregion

        #region DelAllComm
        public RelayCommand DelAllComm { get; set; }

        private void DelAll()
        {
            // Collects entries whose files no longer exist; the files themselves are not touched.
            List<HistoryItem> list = history.Source.Where(i => !i.Exists).ToList();
            if (list != null && list.Count() > 0)
            {
                var res = MessageBox.Show($"Будут удалены записи о несуществующих файлах. Удалить записи в количестве {list.Count} шт. без удаления файлов?", Title, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (res == MessageBoxResult.Cancel) return;
                isChanged = true;
                history.RemoveRange(list, false);
                isChanged = false;
            }

        }

        private bool DelAllCanExec(object canParam)
        {
            // The command is enabled only while at least one entry points to a missing file.
            if (history != null) return history.Source.Where(i => !i.Exists).Any();
            return false;
        }
        #endregion
        void HistoryMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QuickLink.IsChecked = Visibility == Visibility.Visible;
        }

        void HistoryMode_Loaded(object sender, RoutedEventArgs e)
        {
            history = new History(AppSettings.HistoryFile);
            history.Verify();
            history.OnChanged = AppSettings.GetChangedCallback();
            // A "historyTo" setting of 0 or absent means a limit of 500 entries.
            var HistoryTo = AppSettings.ReadInt("historyTo", 0);
            if (HistoryTo == 0) HistoryTo = 500;
            if (history.Source.Count > HistoryTo)
            {
                var list = history.Source.ToList();
                // Sorts by ticks divided by 1,000,000, newest first. For example, ticks 5,000,000
                // and 3,000,000 compare as 5 and 3, so the first comes earlier. With 520 entries
                // and a limit of 500, the 20 oldest are removed.
                list.Sort((i1, i2) => (int)(i2.ticks / 1000000) - (int)(i1.ticks / 1000000));
                // A failure while removing or saving is swallowed, and loading continues with
                // whatever remains.
                try
                {
                    for (int i = HistoryTo; i < list.Count; i++) history.Remove(list[i], false);
                    history.Save();
                }
                catch { }
            }
            datagrid.ItemsSource = history.Source;
            // The handler is attached after trimming, so the trimming removals are not
            // rebroadcast.
            history.Source.CollectionChanged += item_CollectionChanged;
            // Restores the preview column width that SizeChanged_Preview saves under
            // "historyPreview", defaulting to 133.
            previewColumn.Width = new GridLength(AppSettings.ReadDouble("historyPreview", 133));
            dbAccess.Set();
        }

        #region Size Changed
        private void SizeChanged_Preview(object sender, SizeChangedEventArgs e)
        {
            AppSettings.SetValue("historyPreview", previewColumn.ActualWidth);
        }
        #endregion

        /// <summary>
        /// Once the history is ready, selection handling is re-enabled, and the current selection
        /// is processed again through the same handler.
        /// </summary>
        private void OnHistoryLoaded()
        {
            selectionPaused = false;
            datagrid_SelectionChanged(null, null);
        }
    }
}
