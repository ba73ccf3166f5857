/*
 * A user control that lists reading-history items in a DataGrid and lets the user open, move,
 * remove, load and save the books. The constructor loads a Base.History from config.historyFile,
 * binds the resource RelayCommands in initCommand, and restores the preview width and scale from
 * config; the Loaded handler binds the grid, restores column order and reselects the stored row.
 * The grid's default view can be sorted apart from history.Items, so every step that saves or
 * moves items first copies the view order back with currentViewItems or syncdataview. IsReplacing
 * is shared between the move and remove handlers and selectionChanged, so previews are not rebuilt
 * while the list is being changed.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Readers
{
    public partial class HistoryMode : UserControl
    {
        /// <summary>
        /// Dependency property, so XAML bindings update when selectionChanged disposes the old
        /// preview and assigns a new one.
        /// </summary>
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register("Preview", typeof(Base.PreviewBase), typeof(HistoryMode));
        /// <summary>
        /// Set while previewKey pumps the dispatcher, so a key event that arrives during that pump
        /// is marked handled and dropped rather than handled a second time.
        /// </summary>
        private bool IsKeyPressed = false;

        /// <summary>
        /// Its Items collection is the grid's source, and syncdataview and removeItems can replace
        /// it, so those paths set datagrid.ItemsSource again afterwards.
        /// </summary>
        public Base.History history { get; set; }

        /// <summary>
        /// Called by ReadBook when a built-in reader exists for the book; the bool is ReadBook's
        /// isblank argument.
        /// </summary>
        public Action<Base.HistoryItem, bool> Show { get; set; }

        /// <summary>
        /// Keeps keyboard navigation on the current row after list changes: it focuses the grid
        /// and, when a row is selected, scrolls to it and focuses that row.
        /// </summary>
        void setFocus()
        {
            datagrid.Focus();
            var selecteditem = datagrid.SelectedItem;
            if (selecteditem != null)
            {
                datagrid.ScrollIntoView(selecteditem);
                Base.sys.SetFocusRowItem(datagrid, selecteditem);
            }
        }

        public HistoryMode()
        {
            // Checked before InitializeComponent with a fresh DependencyObject, so the designer
            // never runs the control's setup.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;
            InitializeComponent();
            initCommand();
            config.IsRuntimeMode = !DesignerProperties.GetIsInDesignMode(this);
            if (!config.IsRuntimeMode)
                return;
            history = new Base.History(config.historyFile);
            history.Verify();
            // Gives History this control's dispatcher pump.
            history.DoEvents = DoEvents;
            // Defaults of 200 and 100 apply when config has no stored value.
            previewColumn.Width = new GridLength(config.GetDouble("preview\\width", 200.0));
            scaler.Value = config.GetDouble("scale", 100.0);
            // Binding and column setup wait for Loaded, because the columns and their configured
            // indexes must exist first.
            Loaded += (e, f) =>
            {
                datagrid.ItemsSource = history.Items;
                // Passes each DataGridExtColumn its own index and the last index; the ?. skips
                // plain columns.
                for (int n = 0; n < datagrid.Columns.Count; n++)
                {
                    (datagrid.Columns[n] as DataGridExtColumn)?.init(n, datagrid.Columns.Count - 1);
                }
                // For each display position n, the column whose stored configDisplayIndex is n is
                // moved there. For example, a column with configDisplayIndex 2 gets DisplayIndex 2
                // when n reaches 2.
                for (int n = 0; n < datagrid.Columns.Count;)
                {
                    var col = datagrid.Columns.FirstOrDefault(c => { return (c as DataGridExtColumn).configDisplayIndex == n; }) as DataGridExtColumn;
                    if (col != null)
                    {
                        col.DisplayIndex = n;
                    }
                    n++;
                }
                try
                {
                    // Restores the row saved by Close, defaulting to 0; a negative value such as
                    // -1 (nothing selected at close) skips the restore. Any error is swallowed,
                    // and setFocus still runs below.
                    int n = config.GetInt("selected", 0);
                    if (n >= 0)
                    {
                        try
                        {
                            datagrid.SelectedIndex = n;
                            setFocus();
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                setFocus();
            };
        }

        private void closeClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Must run before shutdown. It marks History as closing, saves the items in the order the
        /// grid currently shows (so a column sort persists), and stores the selected index that
        /// Loaded restores.
        /// </summary>
        public void Close()
        {
            history.CloseProgramm = true;
            history.Verify();
            history.SortSave(currentViewItems());
            config.SetData("selected", datagrid.SelectedIndex);
        }

        /// <summary>
        /// SelectedItems keeps the order of selection, so the list is first sorted by grid
        /// position. If rows 5 and then 2 are selected, the list becomes [2, 5], giving 2 for
        /// last=false and 5 for last=true; with no selection the result is -1.
        /// </summary>
        private int selectedEdgeIndex(bool last)
        {
            var list = datagrid.SelectedItems.Cast<object>().ToList();
            sortList(list);
            if (list.Count > 0)
            {
                return last ? datagrid.Items.IndexOf(list.Last()) : datagrid.Items.IndexOf(list.First());
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Selects only the history item for the given file, scrolls to it and focuses its row.
        /// When History has no item for it, History's LastError is shown with the file as the
        /// caption.
        /// </summary>
        public void openArgs(string file)
        {
            var hitem = history.getItem(file);
            if (hitem != null)
            {
                datagrid.UnselectAll();
                hitem.IsSelected = true;
                var index = datagrid.Items.IndexOf(hitem);
                datagrid.SelectedIndex = index;
                datagrid.ScrollIntoView(datagrid.SelectedItem);
                Base.sys.SetFocusRowIndex(datagrid, index);
                hitem.refresh(0);
            }
            else
            {
                MessageBox.Show("Ошибка при открытии файла:\r\n" + history.LastError, file);
            }
        }

        private void loadClick(object sender, RoutedEventArgs e)
        {
            // Saves the current view order first, because the list is reloaded from the file
            // below.
            history.SortSave(currentViewItems());
            Base.BaseLoader loader;
            // previewKey passes fileLoad or folderLoad as sender, so the same handler serves both
            // loaders.
            if (sender == fileLoad)
                loader = new Base.FileLoader(config.historyFile, config.GetString("catalog"), false);
            else
                loader = new Base.FolderLoader(config.historyFile, config.GetString("catalog"), false);
            Base.LoaderInfo n = null;
            try
            {
                n = loader.Load(null);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message, "LoaderInfo error");
            }

            // A null LoaderInfo (an exception above) or a null inidir ends here; otherwise inidir
            // becomes the next start folder.
            if (n?.inidir == null)
                return;
            config.SetData("catalog", n.inidir);
            history.loadItems();
            history.Verify();
            datagrid.ItemsSource = history.Items;
            // Lets the grid build its rows before the first loaded book is looked up, selected and
            // focused.
            DoEvents();
            var item = history.getItem(n.firstSelected?.FullFileName);
            if (item != null)
            {
                item.IsSelected = true;
                datagrid.ScrollIntoView(item);
                Base.sys.SetFocusRowItem(datagrid, item);
            }
        }

        /// <summary>
        /// With rw null it saves every selected row; with a BookInWindow it saves only that
        /// window's book. Files go to folder\author\series\name. Writing runs on a pool thread
        /// while the modal SaveBookWindow shows progress. failedList starts with every item and
        /// loses each one written, so skipped, cancelled and failed books are reported at the end.
        /// </summary>
        private void save(object rw = null)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.Title = "Сохранение " + datagrid.SelectedItems.Count.ToString() + " книг(и) в папку:";
            dlg.AllowNonFileSystemItems = true;
            dlg.IsFolderPicker = true;
            dlg.Multiselect = false;
            try
            {
                // A stored path that cannot be applied is ignored, and the dialog opens at its
                // default folder.
                dlg.InitialDirectory = config.GetString("savepath");
            }
            catch { }
            if (dlg.ShowDialog() != CommonFileDialogResult.Ok)
                return;
            config.SetData("savepath", dlg.FileName);
            var win = new Base.SaveBookWindow();
            win.Owner = (rw == null) ? Base.sys.FindVisualParent<Window>(this) : rw as Window;
            Base.HistoryItem[] items = null;
            if (rw == null)
            {
                items = new Base.HistoryItem[datagrid.SelectedItems.Count];
                datagrid.SelectedItems.CopyTo(items, 0);
            }
            else
            {
                items = new Base.HistoryItem[] { (rw as Base.BookInWindow).hitem };
            }
            win.Total = items.Length;
            var items2 = items.ToList();
            var failedList = new List<Base.HistoryItem>(items2);
            // The loop runs off the UI thread. Progress updates and the final Close are sent
            // through Dispatcher.BeginInvoke, and win.ShowDialog below blocks until that Close
            // runs.
            Task.Run(() =>
            {
                foreach (var hitem in items2)
                {
                    // Default name is the source file name, replaced below when the item has a
                    // Header.
                    string n = Base.sys.GetFileName(hitem.filePath);
                    n = Base.sys.removeInvalidChars(n, false);
                    string p = "";

                    try
                    {
                        // Author folder is the text before the first comma: Authors "Smith, Jones"
                        // gives "\Smith". A blank author adds no folder, and the catch covers a
                        // null Authors.
                        var il = hitem.Authors.IndexOf(",");
                        p = hitem.Authors.Substring(0, il == -1 ? hitem.Authors.Length : il);
                        if (!string.IsNullOrWhiteSpace(p))
                        {
                            p = Base.sys.removeInvalidChars(p, false).Insert(0, @"\");
                        }
                    }
                    catch { }

                    string s = "";

                    try
                    {
                        // Series folder built the same way; a blank series adds no level.
                        s = hitem.Seria;
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            s = Base.sys.removeInvalidChars(s, false).Insert(0, @"\");
                        }
                    }
                    catch { }

                    try
                    {
                        // With a Header the name becomes SeriaNum-Header.Ext, so SeriaNum "3",
                        // Header "Title" and Ext "fb2" give "3-Title.fb2"; without SeriaNum it is
                        // "Title.fb2".
                        if (!string.IsNullOrWhiteSpace(hitem.Header))
                        {
                            n = hitem.Header + "." + hitem.Ext;
                            if (!string.IsNullOrWhiteSpace(hitem.SeriaNum))
                            {
                                n = n.Insert(0, hitem.SeriaNum + "-");
                            }
                            n = Base.sys.removeInvalidChars(n, false);
                        }
                    }
                    catch { }

                    // For example, D:\Books + \Smith + \Saga + \ + 3-Title.fb2. Double quotes are
                    // stripped, then invalid characters are removed, with true for a whole path.
                    string filename = dlg.FileName + p + s + @"\" + n;
                    filename = filename.Replace("\"", "");
                    filename = Base.sys.removeInvalidChars(filename, true);
                    // A result that is not a MemoryStream becomes null, so that item is skipped
                    // and stays in failedList.
                    var ms = Base.Adapter.getStream(hitem.filePath, true) as MemoryStream;
                    if (ms != null)
                    {
                        // The user is asked only when an existing file has a different length; a
                        // file of the same length is overwritten silently. Cancel ends the loop,
                        // leaving the rest in failedList, and No skips this book.
                        if (File.Exists(filename) && (new FileInfo(filename)).Length != ms.Length)
                        {
                            var result = MessageBox.Show(n + "\r\n\r\nфайл с таким именем уже есть в папке !\r\n\r\nДа - перезаписать\r\n\r\nНет - пропустить\r\n\r\nОтмена - прервать все", "Файл с таким именем уже есть", MessageBoxButton.YesNoCancel);
                            if (result == MessageBoxResult.Cancel)
                                break;
                            if (result == MessageBoxResult.No)
                                continue;
                        }

                        try
                        {
                            // Delete errors are ignored; WriteAllBytes then replaces the file or
                            // throws into the catch below.
                            File.Delete(filename);
                        }
                        catch { }

                        try
                        {
                            string fdir = Path.GetDirectoryName(filename);
                            Directory.CreateDirectory(fdir);
                            File.WriteAllBytes(filename, ms.ToArray());
                            // Progress rises only after a successful write, together with removal
                            // from failedList.
                            Dispatcher.BeginInvoke(new Action(delegate
                            {
                                win.Progress++;
                            }));
                            failedList.Remove(hitem);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Keeps the finished progress visible for a moment before the window closes.
                Thread.Sleep(1200);
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    win.Close();
                }));
            });
            win.ShowDialog();
            if (failedList.Count > 0)
            {
                var s = new System.Text.StringBuilder();
                s.AppendLine("Некоторые книги не сохранены!");
                s.AppendLine();
                foreach (var b in failedList)
                {
                    var z = b.Header;
                    s.AppendLine(z);
                }
                MessageBox.Show(s.ToString(), "Пропуск сохранения", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// From the grid, exactly one selected row is required. With two or more selected, a
        /// message shows the count and nothing is saved.
        /// </summary>
        private void saveAs(object rw = null)
        {
            var cc = datagrid.SelectedItems;
            int? n = cc?.Count;
            if (rw == null && (n == null || n == 0))
                return;
            if (rw == null && n > 1)
            {
                MessageBox.Show($"Надо выбрать только одну книгу.\r\nСейчас выбрано {n} книги.", "Выбрано более одной книги");
                return;
            }
            // From an open book window (rw) its own book is saved, as in save.
            Base.HistoryItem hitem = (rw == null) ? datagrid.SelectedItem as Base.HistoryItem : (rw as Base.BookInWindow).hitem;
            if (hitem == null)
            {
                return;
            }
            // The stream is fetched before the dialog, so an unavailable source is reported before
            // the user picks a path.
            var ms = Base.Adapter.getStream(hitem.filePath, true) as MemoryStream;
            if (ms == null)
            {
                MessageBox.Show(hitem.filePath + "\r\nНе удалось получить этот файл.\r\nПроверьте наличие и доступность этого файла.", "Источник недоступен");
                return;
            }
            string filename = Base.sys.removeInvalidChars(Base.sys.GetFileName(hitem.filePath), false);
            var dlg = new SaveFileDialog();
            dlg.Title = "Сохранение";
            dlg.InitialDirectory = config.GetString("saveAsPath");
            dlg.FileName = filename;
            dlg.DefaultExt = "." + hitem.Ext;
            // The filter lists the book's own extension first, then all files.
            dlg.Filter = hitem.Ext + "|*." + hitem.Ext + "|все файлы|*.*";
            var result = dlg.ShowDialog();
            // ShowDialog returns bool?, and cancel gives false.
            if (!result.Value)
                return;
            filename = dlg.FileName;
            config.SetData("saveAsPath", Base.sys.GetDirectoryName(filename));
            // Same rule as in save: only a length mismatch asks, and an equal-length file is
            // replaced without a prompt.
            if (File.Exists(filename) && (new FileInfo(filename)).Length != ms.Length)
            {
                var result2 = MessageBox.Show(filename + "\r\n\r\nфайл с таким именем уже есть в папке !\r\n\r\nПерезаписать?", "Файл с таким именем уже есть", MessageBoxButton.YesNo);
                if (result2 == MessageBoxResult.No)
                    return;
            }

            try
            {
                File.Delete(filename);
            }
            catch { }

            try
            {
                string fdir = Path.GetDirectoryName(filename);
                Directory.CreateDirectory(fdir);
                File.WriteAllBytes(filename, ms.ToArray());
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Ошибка при сохранении", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds history.Items in the displayed order, so index-based Move calls match what the
        /// user sees. The new collection gets a fresh default view, which drops any column sort.
        /// </summary>
        private void syncdataview()
        {
            history.Items = new ObservableCollection<Base.HistoryItem>(currentViewItems());
            datagrid.ItemsSource = history.Items;
        }

        /// <summary>
        /// Returns the items as the default view orders them, including any sort set by sortColumn.
        /// </summary>
        private List<Base.HistoryItem> currentViewItems()
        {
            return CollectionViewSource.GetDefaultView(datagrid.ItemsSource).Cast<Base.HistoryItem>().ToList();
        }

        /// <summary>
        /// Moves the selected items up one row, top first, so the block keeps its shape: rows 3 and
        /// 4 become 2 and 3. IsReplacing stops selectionChanged from rebuilding the preview on each
        /// Move.
        /// </summary>
        private void upClick()
        {
            IsReplacing = true;
            var selected = datagrid.SelectedItems.Cast<object>().ToList();
            if (selected.Count == 0)
                return;
            syncdataview();
            sortList(selected);
            for (int n = 0; n < selected.Count; n++)
            {
                var item = selected[n];
                var i = datagrid.Items.IndexOf(item);
                // Once the top selected item is at row 0, nothing moves; the up command is
                // disabled in that case anyway.
                if (i == 0)
                    break;
                history.Items.Move(i, i - 1);
            }
            datagrid.ScrollIntoView(selected[0]);
            datagrid.Focus();
            IsReplacing = false;
        }

        /// <summary>
        /// Orders items by their current grid index, ascending.
        /// </summary>
        void sortList(List<object> list)
        {
            list.Sort((x, y) => { var xi = datagrid.Items.IndexOf(x); var yi = datagrid.Items.IndexOf(y); return xi - yi; });
        }

        /// <summary>
        /// Mirror of upClick: it walks from the bottom so each item moves into a row that is
        /// already free.
        /// </summary>
        private void downClick()
        {
            IsReplacing = true;
            var selected = datagrid.SelectedItems.Cast<object>().ToList();
            if (selected.Count == 0)
                return;
            syncdataview();
            sortList(selected);
            for (int n = selected.Count - 1; n >= 0; n--)
            {
                var item = selected[n];
                var i = datagrid.Items.IndexOf(item);
                // Stops when the bottom selected item is already in the last row.
                if (i == (datagrid.Items.Count - 1))
                    break;
                history.Items.Move(i, i + 1);
            }
            IsReplacing = false;
            datagrid.ScrollIntoView(selected[0]);
            datagrid.Focus();
        }

        private void removeClick()
        {
            var sel = datagrid.SelectedIndex;
            if (sel < 0)
                return;
            // Copied before the prompt, because removal changes SelectedItems.
            object[] items = new object[datagrid.SelectedItems.Count];
            datagrid.SelectedItems.CopyTo(items, 0);
            if (MessageBox.Show("Удалить " + datagrid.SelectedItems.Count.ToString() + " записей?", "Удаление записей", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
                return;
            IsReplacing = true;
            history.removeItems(items, false);
            datagrid.ItemsSource = history.Items;
            IsReplacing = false;
            // Disposes the preview of a removed book.
            Preview?.Dispose();
            Preview = null;
            // Clamps the old index to the shorter list: with 10 items and row 9 selected, removing
            // one leaves 9 items, so row 8 is selected.
            sel = sel >= history.Items.Count ? history.Items.Count - 1 : sel;
            if (sel >= 0)
            {
                datagrid.SelectedIndex = sel;
            }
            setFocus();
        }

        private void removeAllClick()
        {
            if (MessageBox.Show("Удалить все записи (" + datagrid.Items.Count.ToString() + ") ?", "Удаление всех записей (полная очистка)", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                IsReplacing = true;
                Base.HistoryItem[] items = new Base.HistoryItem[history.Items.Count];
                history.Items.CopyTo(items, 0);
                history.removeItems(items, true);
                // Clearing and resetting ItemsSource forces a rebind even when history.Items is
                // the same instance.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = history.Items;
                IsReplacing = false;
                setFocus();
            }
        }

        /// <summary>
        /// Returns the selected item. When its file is not on disk and showMessage is true, it
        /// offers to remove the entry and returns null either way. With showMessage false, no disk
        /// check is made.
        /// </summary>
        private Base.HistoryItem getSelectedHistory(bool showMessage)
        {
            var hitem = datagrid.SelectedItem as Base.HistoryItem;
            if (hitem == null)
                return null;
            if (!((new Base.FileRec(hitem.filePath, Base.RecOpt.Open | Base.RecOpt.Short | Base.RecOpt.KeepOpen)).ExistsOnDisk) && showMessage)
            {
                if (MessageBox.Show("Файл отсутствует:\r\n" + hitem.filePath + "\r\nУдалить его из списка?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var sel = datagrid.SelectedIndex;
                    history.remove(hitem, false);
                    // Keeps the selection in range after the removal, in the same way as
                    // removeClick.
                    sel = sel >= datagrid.Items.Count ? datagrid.Items.Count - 1 : sel;
                    datagrid.SelectedIndex = sel;
                    setFocus();
                }
                return null;
            }
            return hitem;
        }

        /// <summary>
        /// Save keys coming from an open book window: S saves into a folder and A saves to a chosen
        /// file; other keys do nothing.
        /// </summary>
        public void F5Action(Base.BookInWindow rw, Key key)
        {
            if (key == Key.S)
            {
                save(rw);
            }
            else if (key == Key.A)
            {
                saveAs(rw);
            }
        }

        /// <summary>
        /// Uses the built-in reader through Show when Adapter has one for the book name; otherwise
        /// it opens the book externally.
        /// </summary>
        private void ReadBook(bool isblank)
        {
            var hitem = getSelectedHistory(true);
            if (hitem != null && hitem.IsExists)
            {
                var fr = new Base.FileRec(hitem.filePath, Base.RecOpt.Open | Base.RecOpt.Short | Base.RecOpt.KeepOpen);
                if (Base.Adapter.HasReader(fr.bookName))
                {
                    Show?.Invoke(hitem, isblank);
                }
                else
                {
                    ReadExternal(false);
                }
            }
        }

        /// <summary>
        /// A single file on disk is opened in place. Other books are written from their stream to
        /// the temp folder first. openwith shows the program chooser; otherwise the shell opens the
        /// file, and readerExternal stays true until that process exits.
        /// </summary>
        private void ReadExternal(bool openwith)
        {
            var hitem = getSelectedHistory(true);
            if (hitem != null && hitem.IsExists)
            {
                var r = new Base.FileRec(hitem.filePath, Base.RecOpt.Open | Base.RecOpt.Short | Base.RecOpt.KeepOpen | Base.RecOpt.Temp);
                string filepath;
                if (r.IsSingle)
                {
                    filepath = r.bookName;
                }
                else
                {
                    if (r.bookStream == null)
                    {
                        MessageBox.Show("Не удалось прочитать файл:\r\n" + hitem.filePath + "\r\n" + r.ErrorMsg, "Данные недоступны");
                        return;
                    }
                    string filename = Base.sys.GetFileName(r.bookName);
                    filename = Base.sys.removeInvalidChars(filename, false);
                    filepath = config.TempDir + "\\" + filename;
                    filepath = Base.sys.removeInvalidChars(filepath, true);
                    // If a temp file of that name exists with different content, a random name
                    // with the book's extension is used, so the other file is kept.
                    if (File.Exists(filepath))
                    {
                        if (!Base.sys.EqualsFiles(r.bookStream, filepath))
                        {
                            filename = Path.GetRandomFileName() + r.bookExt;
                            filepath = config.TempDir + "\\" + filename;
                        }
                    }
                    try
                    {
                        // FileMode.Create overwrites an existing temp file of equal content; any
                        // failure ends the method silently.
                        var fileStream = new FileStream(filepath, FileMode.Create);
                        r.bookStream.CopyTo(fileStream);
                        fileStream.Close();
                        r.bookStream.Close();
                    }
                    catch { return; }
                }
                try
                {
                    if (openwith)
                    {
                        var dlg = new Base.OpenWithWindow(filepath);
                        dlg.ShowDialog();
                    }
                    else
                    {
                        // A book is no program: the shell opens it with the program of its type.
                        var process = Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
                        process.EnableRaisingEvents = true;
                        // Exited fires only because EnableRaisingEvents was set on the line
                        // before.
                        process.Exited += (e, f) =>
                        {
                            hitem.readerExternal = false;
                        };
                        hitem.readerExternal = true;
                    }
                }
                catch { }
            }
        }

        #region event

        /// <summary>
        /// Despite its name, only a single left click goes on, and the book is read only when the
        /// row under the pointer is already the selected one, so the first click selects and a
        /// later click opens.
        /// </summary>
        private void doubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 1)
                return;
            if (e != null)
            {
                if (e.ChangedButton != MouseButton.Left)
                    return;
                var dependencyObject = e.OriginalSource as DependencyObject;
                var dc = Base.sys.FindVisualParent<DataGridRow>(dependencyObject);
                if (dc?.Item == datagrid.SelectedItem)
                {
                    ReadBook(false);
                }
            }
        }

        private void previewKey(object sender, KeyEventArgs e)
        {
            // Drops key events while a previous one is still pumping the dispatcher, and drops
            // key-up events.
            if (IsKeyPressed || !e.IsDown)
            {
                e.Handled = true;
                return;
            }
            IsKeyPressed = true;
            config.DoEvents();
            IsKeyPressed = false;

            switch (e.Key)
            {
                // J/O and H/P open the file and folder loaders; F1/Enter read through the
                // command's CanExecute; Delete without Ctrl removes. Other keys stay unhandled for
                // the grid.
                case Key.J:
                case Key.O:
                    loadClick(fileLoad, null);
                    return;
                case Key.H:
                case Key.P:
                    loadClick(folderLoad, null);
                    return;
                case Key.F1:
                case Key.Enter:
                    {
                        e.Handled = true;
                        var rel = FindResource("readComm") as Base.RelayCommand;
                        if (rel.CanExecute(null))
                        {
                            rel.Execute(null);
                        }
                        break;
                    }
                case Key.Delete:
                    {
                        var control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                        if (!control)
                        {
                            e.Handled = true;
                            (FindResource("removeComm") as Base.RelayCommand).Execute(null);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gives a cell its text as a tooltip only when the TextBlock is wider than the cell,
        /// meaning the text is cut off; setting Handled suppresses the tooltip otherwise.
        /// </summary>
        private void toolTipOpened(object sender, ToolTipEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell == null)
            {
                return;
            }
            var textBlock = cell.Content as TextBlock;
            if (textBlock == null)
            {
                e.Handled = true;
                return;
            }
            if (cell.ActualWidth >= textBlock.ActualWidth)
            {
                e.Handled = true;
                return;
            }
            cell.ToolTip = textBlock.Text;
        }

        /// <summary>
        /// Suppresses the tooltip whenever the block's actual width is not greater than its desired
        /// width.
        /// </summary>
        private void infoOpened(object sender, ToolTipEventArgs e)
        {
            var ttb = sender as TextBlock;
            if (ttb.ActualWidth <= ttb.DesiredSize.Width)
            {
                e.Handled = true;
            }
        }

        private void bookContextClick(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region preview

        /// <summary>
        /// Guard shared by the list-changing handlers and selectionChanged; while it is true,
        /// selectionChanged only disposes the preview.
        /// </summary>
        bool IsReplacing { get; set; }

        /// <summary>
        /// Disposes the old preview and pumps the dispatcher, then builds a new preview only for a
        /// single selection. The scroll is posted through config.context, so it runs after this
        /// handler.
        /// </summary>
        private void selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            datagrid.SelectionMode = DataGridSelectionMode.Extended;
            if (Preview != null)
            {
                Preview?.Dispose();
                Preview = null;
                DoEvents();
            }
            if (IsReplacing)
                return;
            IsReplacing = true;
            var hitem = datagrid?.SelectedItem as Base.HistoryItem;
            if (hitem != null)
            {
                if (datagrid.SelectedItems.Count == 1)
                {
                    config.context.Post((f) =>
                    {
                        datagrid.ScrollIntoView(hitem);
                    }, null);
                }
            }
            string filepath = hitem?.filePath;
            if (datagrid.SelectedItems.Count == 1)
            {
                Preview = Base.Adapter.getPreview(ref filepath, null);
            }
            IsReplacing = false;
            // If the selection changed during the pump, the handler runs again later through the
            // dispatcher, with null arguments, for the newer selection.
            if (datagrid.SelectedItem != hitem)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    selectionChanged(null, null);
                }));
            }
        }

        public Base.PreviewBase Preview
        {
            get => (Base.PreviewBase)GetValue(PreviewProperty);
            set => SetValue(PreviewProperty, value);
        }

        /// <summary>
        /// Ignored before Loaded, so the first layout does not overwrite the stored width.
        /// </summary>
        private void previewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsLoaded)
                return;
            config.SetData("preview\\width", previewColumn.ActualWidth);
        }

        #endregion

        #region images

        private void image_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void imageClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows an ImageInfo's bitmap; any other argument is ignored.
        /// </summary>
        private void showImage(object img)
        {
            var im = img as Base.ImageInfo;
            if (im == null)
                return;
            Base.sys.showImage(im.BmpImage);
        }

        #endregion

        /// <summary>
        /// Binds the XAML command resources to handlers and CanExecute checks. Most commands need a
        /// selected row, and remove-all needs any rows. Up needs the top selected index above 0,
        /// and down needs the bottom one below the last row: with 5 rows and row 4 selected, down
        /// is disabled. The open-external check also updates that command's caption.
        /// </summary>
        private void initCommand()
        {
            bool IsSelected() => (datagrid?.SelectedItem != null);
            (FindResource("readComm") as Base.RelayCommand).setHandlers(() =>
            {
                ReadBook(false);
            }, IsSelected);
            (FindResource("removeComm") as Base.RelayCommand).setHandlers(removeClick, IsSelected);
            (FindResource("removeAllComm") as Base.RelayCommand).setHandlers(removeAllClick, () => { return datagrid.Items.Count > 0; });
            (FindResource("openExternalComm") as Base.RelayCommand).setHandlers(() => { ReadExternal(false); }, openCommCaption);
            (FindResource("openWithComm") as Base.RelayCommand).setHandlers(() => { ReadExternal(true); }, IsSelected);
            (FindResource("saveComm") as Base.RelayCommand).setHandlers(save, IsSelected);
            (FindResource("saveAsComm") as Base.RelayCommand).setHandlers(saveAs, IsSelected);
            (FindResource("upComm") as Base.RelayCommand).setHandlers(upClick, () => { return selectedEdgeIndex(false) > 0; });
            (FindResource("downComm") as Base.RelayCommand).setHandlers(downClick, () =>
            {
                var l = selectedEdgeIndex(true);
                return l >= 0 && l < datagrid.Items.Count - 1;
            });
        }

        /// <summary>
        /// Used as CanExecute. It asks the shell for the program tied to a dummy name with the
        /// book's extension: "pdf" gives "1.pdf", and the program path is shortened to its name
        /// without extension. The caption shows that name in quotes, or the default text when none
        /// is found. It returns true only when a row is selected.
        /// </summary>
        private bool openCommCaption()
        {
            var hitem = getSelectedHistory(false);
            if (hitem != null)
            {
                string defaultExeFound = null;
                if (!string.IsNullOrWhiteSpace(hitem.Ext))
                {
                    defaultExeFound = Base.NativeMethods.FindExecutable("1." + hitem.Ext);
                    if (!string.IsNullOrWhiteSpace(defaultExeFound))
                    {
                        defaultExeFound = Base.sys.GetFileNameWithoutExtension(defaultExeFound);
                    }
                }
                var comm = FindResource("openExternalComm") as Base.RelayCommand;
                if (string.IsNullOrWhiteSpace(defaultExeFound))
                {
                    comm.Caption = "Открыть";
                }
                else
                {
                    comm.Caption = "\"" + defaultExeFound + "\"";
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs pending dispatcher work inline: it pushes a nested frame and queues ExitFrame at
        /// Background priority, so the frame ends once higher-priority work such as layout,
        /// rendering and input has run. Exceptions are ignored.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void DoEvents()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ends the nested frame pushed by DoEvents.
        /// </summary>
        private object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Replaces the grid's own sort, so Handled is true. An unsorted column counts as
        /// Descending, so the first click sorts Ascending and each later click flips it. Header is
        /// the tiebreaker in the same direction. The sort lives only on the view, which is why
        /// saving uses currentViewItems.
        /// </summary>
        private void sortColumn(object sender, DataGridSortingEventArgs e)
        {
            var sortDir = (e.Column.SortDirection.HasValue) ? e.Column.SortDirection.Value : ListSortDirection.Descending;
            sortDir = (sortDir == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            ICollectionView dataView = CollectionViewSource.GetDefaultView(datagrid.ItemsSource);
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, sortDir));
            dataView.SortDescriptions.Add(new SortDescription("Header", sortDir));
            dataView.Refresh();
            e.Column.SortDirection = sortDir;
            config.DoEvents();
            setFocus();
            e.Handled = true;
        }

        private void scaleChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The rounded value is compared with the stored scale, and an unchanged value after
            // load is skipped. Font size uses the raw value: base 12 at 150 gives 18 in the grid
            // and 19 in the preview. The datagrid null check covers calls made before
            // InitializeComponent has created it.
            double scale = Math.Round(scaler.Value);
            if (datagrid != null)
            {
                double oldscale = config.GetDouble("scale", 100);
                if (scale == oldscale && IsLoaded)
                    return;
                datagrid.FontSize = this.FontSize * scaler.Value / 100.0;
                previewBox.FontSize = datagrid.FontSize + 1;
                config.SetData("scale", scale);
            }
        }
    }
}
