/*
 * Shows the author, series and book rows of the Authors collection in a data grid and serves as
 * this view's endpoint on the MessageRouter bus. Setting Authors runs ModelUpdate, which hooks the
 * grid's scroll viewer and starts the collection; from then on MsgListener dispatches each message
 * first on its action and then on its data type, answering through msg.result. Books the user
 * checks are kept in checkedBooksCollection, and every change to it is reported to the menu as a
 * count-change message. The same state drives saving books to a destination folder on a background
 * task behind a modal progress window, opening books through a temporary copy, and the selection,
 * keyboard and context-menu handling. Caption rows get extra event hooks and a details template;
 * the hooks are removed when a row is unloaded or reused for a non-caption item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
//
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
//
using Base;
//
using Microsoft.Win32;//SaveFileDialog
using Microsoft.WindowsAPICodePack.Dialogs;
//
using MessageBus;
using SettingsStore;
using GridHelpers;

namespace LightLib
{
    /// <summary>
    /// Логика взаимодействия для ViewerModel.xaml
    /// </summary>
    public partial class ViewerModel : UserControl , IModelAction, ILinker
    {
        /// <summary>
        /// Books the user has checked; the Checked/Book branch of MsgListener adds and removes
        /// entries, and a Count above zero is what enables most of the bulk commands in the
        /// CanExecute branch.
        /// </summary>
        public ObservableCollection<BaseItem> checkedBooksCollection { get; set; }

        /// <summary>
        /// Settings key under which the folder for Save and Save Checked is stored;
        /// SelectDataFolder writes it and TestDestination checks it.
        /// </summary>
        private const string DestinationFolderKey = "DestinationFolder";
        /// <summary>
        /// Settings key for the last folder used by Save As, which becomes the dialog's starting
        /// folder the next time.
        /// </summary>
        private const string SaveAsFolderKey = "SaveAsFolder";
        /// <summary>
        /// Settings key read as a bool (default true) in SaveData; when true, the book's series
        /// title becomes a subfolder under the author folder.
        /// </summary>
        private const string SaveWithSeriesKey = "SaveWithAuthors";

        /// <summary>
        /// Set once by ModelUpdate, the first time Authors is assigned, and reused by the Left key
        /// check and RefreshCaptionRows.
        /// </summary>
        private ScrollViewer dataGridScrollViewer { get; set; }

        /// <summary>
        /// Row background from the PropBackground message; null means rows clear their local
        /// Background. It is kept so that rows created later in DataGridLoadingRow get the same
        /// brush.
        /// </summary>
        private Brush FONTS_BACKGROUND { get; set; }

        /// <summary>
        /// Текущий элемент списка: установка выделяет и прокручивает до него
        /// </summary>
        private BaseItem CurrentItem
        {
            get
            {
                // Returns null when nothing is selected or the selected object is not a BaseItem.
                return datagrid.SelectedItem as BaseItem;
            }
            set
            {
                // Assigning null is ignored, so the grid keeps whatever row it had.
                if (value != null)
                {
                    // SelectedItem and the grid's CurrentItem are both set so that selection and
                    // keyboard focus row agree before the row is scrolled into view.
                    datagrid.SelectedItem = value;
                    datagrid.CurrentItem = value;
                    datagrid.ScrollIntoView(value);
                }
            }
        }

        #region properies

        /************* CHECKED BOOKS ***********************/
        public static readonly DependencyProperty checkedBooksListProperty =
         DependencyProperty.Register("checkedBooksList", typeof(List<BaseItem>),typeof(ViewerModel),
             new PropertyMetadata(null));

        /// <summary>
        /// Wrapper over a dependency property with no change callback, so assigning it only stores
        /// the list.
        /// </summary>
        public List<BaseItem> checkedBooksList
        {
            get
            {
                return (List<BaseItem>)GetValue(checkedBooksListProperty);
            }

            set
            {
                SetValue(checkedBooksListProperty, value);
            }

        }


        /************* AUTHORS ***********************/
        public static readonly DependencyProperty AuthorsProperty =
         DependencyProperty.Register("Authors", typeof(AuthorsCollection),
             typeof(ViewerModel),
             new PropertyMetadata(null,
             AuthorsListChanged));

        /// <summary>
        /// Свойство Authors - зарегестрированные объекты
        /// </summary>
        public AuthorsCollection Authors
        {
            get
            {
                return (AuthorsCollection)GetValue(AuthorsProperty);
            }

            set
            {
                SetValue(AuthorsProperty, value);
            }

        }
        /// <summary>
        /// возникает при установке значения свойства Authors. 
        /// Инициирует сбор коллекции авторов.
        /// </summary>
        static private void AuthorsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the new Authors value differs from the old one; a null
            // value still reaches ModelUpdate, which checks for it.
            var mod = d as ViewerModel;
            mod.ModelUpdate();
        }

        /*********** SourceData **********************/
        public static readonly DependencyProperty sourceDataProperty =
          DependencyProperty.Register("sourceData", typeof(LightLib.BaseData),
              typeof(ViewerModel),
              new PropertyMetadata(null));


        /// <summary>
        /// Свойство sourceData : хранилище или поиск  - BaseData
        /// </summary>
        public LightLib.BaseData sourceData
        {
            get
            {
                // Read as the data source; whether it or its parentSourceData is FavoriteData
                // decides which remove and favorite commands are enabled and how they are
                // labelled.
                return (LightLib.BaseData)GetValue(sourceDataProperty);
            }

            set
            {
                SetValue(sourceDataProperty, value);
            }

        }
        #endregion properties

        #region  CONSTRUCTOR : LISTENING SELECTED BOOK

        /// <summary>
        /// Конструктор : подключаем слушателя изменения коллекции выбранных книг
        /// </summary>
        public ViewerModel()
        {
            // Registers this control with MessageRouter as a receiver, which is how MsgListener is
            // reached.
            MessageRouter.Register(this);

            checkedBooksCollection = new ObservableCollection<BaseItem>();
            // Maps the change kind to a number: Add has NewStartingIndex 0 or more and
            // OldStartingIndex -1, giving 1; Remove has only OldStartingIndex set, giving -1;
            // Clear (Reset) has both at -1, giving 0. A Replace has both set, and the second test
            // makes it -1.
            checkedBooksCollection.CollectionChanged += delegate(object a, NotifyCollectionChangedEventArgs b)
            {
                var num = 0; //0-CLEAR,1-ADD,-1-REMOVE
                if (b.NewStartingIndex >= 0)
                {
                    num = 1;
                }
                if (b.OldStartingIndex >= 0)
                {
                    num = -1;
                }

                // The number travels as the message param, so the menu learns whether a book was
                // added, removed or all were cleared.
                MessageRouter.SendMessage(actType.MenuList, dataType.Book, num, null, null);
            };

            InitializeComponent();

            datagrid.Focus();

            // Loaded can fire each time the control enters the visual tree; ModelLoad removes
            // itself, so the column setup below runs only once.
            this.Loaded += ModelLoad;

        }


        private void ModelLoad(object sender, RoutedEventArgs e)
        {
            this.Loaded -= ModelLoad;

            // Every column is cast to GridTemplateColumn and initialised with its own index and
            // the last index; with four columns the calls are init(0,3) through init(3,3).
            for (var i = 0; i < datagrid.Columns.Count; i++)
            {
                (datagrid.Columns[i] as GridTemplateColumn).init(i, datagrid.Columns.Count - 1);
            }


            // Restores the stored column order: for each position i the column whose
            // configDisplayIndex equals i is moved there. For columns A, B, C with
            // configDisplayIndex 2, 0, 1, pass 0 places B first, pass 1 places C second and pass 2
            // places A third. Positions with no matching column are left alone.
            for(int i = 0; i < datagrid.Columns.Count; i++)
            {
                var col = datagrid.Columns.FirstOrDefault(column => (column as GridTemplateColumn).configDisplayIndex == i) as GridTemplateColumn;
                if (col != null) 
                {
                    col.DisplayIndex = i;
                }
            }

            // Hands the grid's column collection to the menu list through the router.
            MessageRouter.SendMessage(actType.MenuList, dataType.GridColumns, datagrid.Columns, null, null);
        }

        /// <summary>
        /// Подключение к новой коллекции авторов
        /// </summary>
        private void ModelUpdate()
        {
            // The scroll viewer lives in the grid's template, so it is looked up here rather than
            // in the constructor; the null check keeps ScrollChanged from being subscribed again
            // on each new Authors value.
            if (dataGridScrollViewer == null)
            {
                dataGridScrollViewer = DataGridHelper.FindVisualChild<ScrollViewer>(datagrid);
                dataGridScrollViewer.ScrollChanged += ScrollViewerScrollChanged;
            }

            // A Checked/Book message with a null param is the case MsgListener treats as clearing
            // all checked books.
            MessageRouter.SendMessage(actType.Checked, dataType.Book, null, null, null);

            if (Authors != null)
            {
                Authors.StartCollection();
                Authors.model = this;
            }
        }

        #endregion EVENT : LISTENING SELECTED BOOK

        #region LISTENING GRID

        /// <summary>
        /// Единый слушатель IModelAction
        /// </summary>
        public void MsgListener(Message msg)
        {
            // Each branch answers through msg.result or acts on the message; action and data
            // combinations not listed are left untouched.
            switch (msg.action)
            {
                case actType.Modes:
                    {
                        if (msg.data == dataType.LibraryMode)
                        {
                            // Re-announces the current row (and its record, if it is a book) when
                            // the library mode comes back; the layout update and scroll are posted
                            // so they run after the current message handling has returned.
                            MessageRouter.SendMessage(actType.selected, dataType.Book, CurrentItem, (CurrentItem as BookItem)?.bookRecord, null);

                            AppSettings.UiContext.Post(delegate
                            {
                                datagrid.UpdateLayout();
                                DataGridHelper.ScrollToItem(datagrid, CurrentItem);
                            }, null);
                        }

                        break;
                    }
                case actType.ShowRecord:
                    /// <summary>
                    /// ПОИСК ЗАПИСИ - найти по ключу и выделить в списке
                    /// msg.param : Record или ключ
                    /// msg.result : если запись найдена
                    /// </summary>
                    {
                        // msg.param may be a Record, in which case its fullKey is used, or any
                        // other value whose ToString() is the key; a null param gives a null key.
                        if (msg.data == dataType.currentData) 
                        {
                            BaseItem item = null;
                            var record = msg.param as Record;
                            string key = record != null ? record.fullKey : msg.param?.ToString();
                            item = Authors?.FindByKey(key);

                            if (item != null) 
                            {
                                // A found item is announced as a LibCollection selection, the
                                // message that the selected branch below turns into a row
                                // selection.
                                MessageRouter.SendMessage(actType.selected, dataType.LibCollection, item, null, null);
                                msg.result = true;
                            }
                            else 
                            {
                                msg.result = false;
                            }
                        }

                        break;
                    }
                case actType.CanExecute :
                    {

                        // Each case sets msg.result to enable or disable a command; several also
                        // rewrite the Header or Visibility of a LinkCommand resource as a side
                        // effect.
                        switch(msg.data)
                        {
                            case dataType.SaveChecked:
                            case dataType.ConverterAll:
                            case dataType.UncheckSelectedBooks:
                            case dataType.ListCheckedFavorite:
                                {
                                    // All four commands share the check for checked books, and
                                    // each query also relabels the SaveChecked command according
                                    // to whether the source is favorites.
                                    msg.result = checkedBooksCollection.Count > 0;
                                    var Command = FindResource("SaveChecked") as LinkCommand;
                                    if (sourceData is FavoriteData)
                                    {
                                        Command.Header = "Кроме выделенных";
                                    }
                                    else
                                    {
                                        Command.Header = "Сохранить выделенные книги";
                                    }
                                    break;
                                }
                            case dataType.RemoveCheckedBooks:
                                {
                                    // Removing checked books is allowed only when sourceData
                                    // itself or its parentSourceData is FavoriteData.
                                    if (sourceData is FavoriteData || sourceData?.parentSourceData is FavoriteData)
                                    {
                                        msg.result = checkedBooksCollection.Count > 0;
                                    }
                                    else
                                        msg.result = false;

                                    break;
                                }
                            case dataType.RemoveOneBook:
                                {
                                    // This case stops without setting msg.result when the
                                    // RemoveOneBook resource is not a LinkCommand.
                                    var Command = FindResource("RemoveOneBook") as LinkCommand;
                                    if (Command == null) break;

                                    if (sourceData is FavoriteData || sourceData?.parentSourceData is FavoriteData)
                                    {
                                        Command.Visibility = Visibility.Visible;

                                        // The caption comes from whichever of the two is the
                                        // FavoriteData; when sourceData is not, the parent's
                                        // caption is used.
                                        var srcData = (sourceData is FavoriteData)? sourceData.Caption : sourceData?.parentSourceData?.Caption;
                                        Command.Header = "Удалить книги из '" + srcData + "'";
                                        msg.result = CurrentItem != null;
                                    }
                                    else
                                    {
                                        Command.Visibility = Visibility.Collapsed;
                                        Command.Header = "Удалить выделенные книги из... ";
                                        msg.result = false;
                                    }

                                    break;
                                }

                            case dataType.Book:
                            case dataType.Save:
                            case dataType.SaveAs:
                            case dataType.OpenWith:
                            case dataType.OpenExternal:
                            case dataType.OpenWithExternal:
                            case dataType.ListFavorite:
                                {
                                // These commands need a book row; every one of these queries also
                                // relabels ItemFavorite as remove or add depending on the source.
                                msg.result = CurrentItem is BookItem;
                                var Command = FindResource("ItemFavorite") as LinkCommand;
                                if (sourceData is FavoriteData)
                                {
                                    Command.Header = "Удалить из... ";
                                }
                                else
                                {
                                    Command.Header = "Добавить в...";
                                }

                                // для внешнего открытия добавляем в заголовок программу, связанную с типом файла
                                if (msg.data == dataType.OpenExternal && ((bool)msg.result))
                                {
                                    var ext = (CurrentItem as BookItem)?.bookRecord.fileExt;
                                    string reader = null;
                                    if (!string.IsNullOrEmpty(ext))
                                    {
                                        // The dummy file name only carries the extension, so for
                                        // "epub" the lookup is made for "book.epub"; a returned
                                        // path such as C:\Apps\Viewer.exe is cut down to "Viewer".
                                        reader = NativeMethods.FindExecutable("book." + ext);

                                        if (!string.IsNullOrEmpty(reader))
                                        {
                                            reader = Path.GetFileNameWithoutExtension(reader);
                                        }
                                    }
                                    // The header is reset on each query so a program name from an
                                    // earlier book does not linger; the found name is appended
                                    // between | marks.
                                    Command = FindResource("OpenExternal") as LinkCommand;
                                    Command.Header = "Открыть книгу";
                                    if (!string.IsNullOrEmpty(reader))
                                    {
                                        Command.Header = Command.Header + "Выбранной программой :|" + reader + "|";
                                    }
                                }

                                break; 
                                }


                            // Always enabled; availability of the folder is checked only on
                            // execution, through TestDestination or the folder dialog.
                            case dataType.SelectFolder:
                            case dataType.OpenFolder:
                                msg.result = true;
                                break;

                            // Single-book conversion is offered only for FB2 books.
                            case dataType.ConverterOne:
                                {
                                    var book = CurrentItem as BookItem;
                                    msg.result = book != null && book.IsFB2;
                                    break;
                                }

                            case dataType.Expand:
                            case dataType.Collapse:
                                msg.result = Authors != null;
                                break;

                            case dataType.gotoAuthor:
                            case dataType.gotoSeria:
                                msg.result = true;
                                break;

                            case dataType.gotoPreviewAuthor:
                                // Any row is enough for the author preview, while the series
                                // preview needs a series collection on the current row.
                                msg.result = CurrentItem != null;
                                break;

                            case dataType.gotoPreviewSeria:
                                msg.result = CurrentItem?.seriaCollection != null;
                                break;
                        }

                        break;
                    }
 
                case actType.Execute: 
                    {
                        switch (msg.data)
                        {

                            case dataType.Save:
                                SaveData(false);
                                break;

                            case dataType.SaveAs:
                                SaveAsGrid();
                                break;

                            // SaveData returns only after its modal progress window closes, so the
                            // marks are cleared after saving has ended, or straight away when
                            // SaveData returns early.
                            case dataType.SaveChecked:
                                SaveData(true);
                                UncheckAllBooks(); //снимает отметки
                                break;

                            case dataType.ConverterOne:
                                // msg.Owner supplies the converter; when it is not a ConvertBase,
                                // the converter is null and SaveData copies files unchanged.
                                SaveData(false, msg?.Owner as ConvertBase);
                                break;
                            case dataType.ConverterAll:
                                SaveData(true, msg?.Owner as ConvertBase);
                                UncheckAllBooks(); //снимает отметки
                                break;

                            case dataType.SelectFolder:
                                SelectDataFolder(true);
                                break;

                            case dataType.OpenFolder:
                                OpenFolder();
                                break;

                            case dataType.UncheckSelectedBooks:
                                UncheckAllBooks(); //снимает отметки
                                break;

                            case dataType.Expand:
                                ExpandCollapse(true);
                                break;

                            case dataType.Collapse:
                                ExpandCollapse(false);
                                break;

                            case dataType.RemoveOneBook:
                                // Checked books take priority over the single current row: the
                                // request is turned into RemoveCheckedBooks.
                                if (checkedBooksCollection.Count > 0)
                                {
                                    MessageRouter.SendMessage(actType.Execute, dataType.RemoveCheckedBooks, null, null, null);
                                }
                                else
                                if (CurrentItem is BookItem &&
                                (sourceData is FavoriteData || sourceData?.parentSourceData is FavoriteData))
                                {
                                    var curr = CurrentItem as BookItem;
                                    // The row's index is taken before the removal message so that
                                    // a neighbouring row can be selected afterwards.
                                    var numCur = Authors.authorItemsList.IndexOf(curr);
                                    // msg.param is forwarded as the second argument of
                                    // RemoveBooks, so a caller's flag reaches the remove handler
                                    // unchanged.
                                    MessageRouter.SendMessage(actType.Execute, dataType.RemoveBooks, new List<Record> { curr.bookRecord }, msg.param, null);

                                    if (Authors != null)
                                    {                                      

                                        // If the list has shrunk, the row that moved into the old
                                        // slot is chosen; with 10 rows and index 4 removed, 9 > 4
                                        // keeps 4. For the last row (index 9, 9 rows left) 9 is
                                        // not above 9, giving 8, and the next line caps any index
                                        // to Count - 1.
                                        var numSet = (Authors.authorItemsList.Count > numCur) ? numCur : (numCur - 1);
                                        numSet = (numSet >= Authors.authorItemsList.Count) ? Authors.authorItemsList.Count - 1 : numSet;

                                        // Only an index above zero is re-selected, so the first
                                        // row and a not-found index of -1 are never chosen here.
                                        if (numSet > 0)
                                            CurrentItem = Authors.authorItemsList[numSet];
                                    }

                                }
                                break;

                            case dataType.RemoveCheckedBooks:
                                if (checkedBooksCollection.Count > 0 && (sourceData is FavoriteData || sourceData?.parentSourceData is FavoriteData))
                                {
                                    // Every checked item is cast to BookItem to get its record;
                                    // the marks are cleared only when the remove handler answers
                                    // true.
                                    var recordList = checkedBooksCollection.Select(item => (item as BookItem).bookRecord).ToList();
                                    var res = MessageRouter.SendMessage(actType.Execute, dataType.RemoveBooks, recordList, msg.param, null);
                                    if (res is bool && (bool)res == true)
                                    {
                                        UncheckAllBooks();
                                    }
                                }
                                break;

                            case dataType.ItemFavorite:
#region //одно  и несколько выделенных
                                // ItemFavorite moves books between lists: the target list arrives
                                // in msg.Owner, and the wrap type says whether the current book or
                                // the checked books are moved.
                                if (msg.wrapData == dataType.ListFavorite)
                                {
                                    if (CurrentItem is BookItem)
                                    {
                                        var lst = new List<Record> { (CurrentItem as BookItem)?.bookRecord };
                                        MessageRouter.SendMessage(actType.Execute, dataType.AddBooks, msg.Owner, lst, null);
                                        // lst is read after the AddBooks message, so any change
                                        // the handler makes to the list decides whether the book
                                        // is then removed from the source.
                                        if (lst[0] != null)
                                            MessageRouter.SendMessage(actType.Execute, dataType.RemoveOneBook, true, null, null);

                                    }


                                }
                                else if (msg.wrapData == dataType.ListCheckedFavorite)
                                {
                                    if (checkedBooksCollection.Count > 0)
                                    {
                                        var lst = checkedBooksCollection.Select(item => (item as BookItem).bookRecord).ToList();
                                        MessageRouter.SendMessage(actType.Execute, dataType.AddBooks, msg.Owner, lst, null);
                                        // Checked books whose record is no longer in lst are
                                        // unchecked, so the RemoveCheckedBooks message that
                                        // follows works only on books still listed. The loop runs
                                        // backwards because unchecking can take an item out of
                                        // checkedBooksCollection and shift later indices.
                                        for (var i = checkedBooksCollection.Count - 1; i >= 0; i--)
                                        {
                                            if (!lst.Contains((checkedBooksCollection[i] as BookItem).bookRecord))
                                            {
                                                checkedBooksCollection[i].IsChecked = false;
                                            }

                                        }


                                        foreach (var lstItm in lst)
                                        {
                                            if (lstItm == null)
                                            {
                                                try
                                                {
                                                    // When no checked book matches, FirstOrDefault gives
                                                    // null and the exception from setting IsChecked is
                                                    // swallowed by the empty catch.
                                                    checkedBooksCollection.FirstOrDefault(item => (item as BookItem).bookRecord == lstItm).IsChecked = false;
                                                }
                                                catch { }
                                            }

                                        }

                                        // The true param reaches RemoveBooks as its second
                                        // argument through the RemoveCheckedBooks branch above,
                                        // which also requires a favorites source.
                                        MessageRouter.SendMessage(actType.Execute, dataType.RemoveCheckedBooks, true, null, null);
                                        UncheckAllBooks();
                                    }
                                }
#endregion //одно  и несколько выделенных
                                break;



                            case dataType.OpenExternal:
                                // Passing null makes OpenBook use the selected row.
                                OpenBook(null);
                                break;

                            case dataType.OpenWithExternal:
                                // Copies the file to the temp folder and shows the program-choice
                                // window instead of starting the associated program.
                                OpenRecord((CurrentItem as BookItem)?.bookRecord, true);
                                break;                            

                            case dataType.ReadSelected:
                                ListenClick(false); 
                                break;


                        }


                        break;
                    }
                case actType.Checked:
                    {
                        switch (msg.data)
                        {
                            case dataType.Book:
                                // A null param clears all checked books; otherwise the item's
                                // IsChecked value decides whether it is added or removed. Add does
                                // not test for an existing entry, and Remove takes out the first
                                // matching one.
                                var item = msg.param as BaseItem;
                                if (item == null)
                                {
                                    checkedBooksCollection.Clear();
                                }
                                else if (item.IsChecked.Value)
                                {
                                    checkedBooksCollection.Add(item);
                                }
                                else
                                {
                                    checkedBooksCollection.Remove(item);
                                }
                                // When the last book is unchecked, UncheckAllBooks runs to send the
                                // begin/end update messages and to scroll back to the current
                                // item.
                                if (checkedBooksCollection.Count == 0)
                                {
                                    UncheckAllBooks();
                                }

                                break;
                        }

                        break;
                    }

                case actType.selected :
                    {
                        if (msg.data == dataType.LibCollection)
                        {
                            // Nothing is selected while there is no Authors collection or while
                            // GetIsUnsaved reports pending changes.
                            if (Authors == null || AppSettings.GetIsUnsaved()) return;
                            BaseItem auth = null;

                            if( msg.param is BaseItem)
                            {
                                auth = msg.param as BaseItem;

                                // A CheckedAuthorItem is replaced by the author tree's item with
                                // the same Header; when none is found, the message is dropped.
                                if(auth is CheckedAuthorItem)
                                {
                                    var al = Authors.FindAuthor(auth.Header) as AuthorTree.AuthorItem;
                                    if (al == null) break;

                                    auth = al;
                                }
                            }
                            else
                            {
                                // Any param that is not a BaseItem, null included, restores the
                                // selection stored under the collection's configName.
                                var obj = AppSettings.ReadSelections(Authors?.configName);
                                auth = Authors?.SelectionSet(obj);
                            }

                            if(auth == null) break;

                            // Selection is posted, and the scroll inside it is posted again, so
                            // the grid has processed the new selection before ScrollToItem runs.
                            AppSettings.UiContext.Post(delegate
                            {
                                CurrentItem = auth;
                                AppSettings.UiContext.Post(delegate
                                {
                                    DataGridHelper.ScrollToItem(datagrid, auth);
                                }, null);
                                UpdateCaptionRows();
                            }, null);

                            var scroll = DataGridHelper.FindVisualChild<ScrollViewer>(datagrid);
                            var i = Authors.authorItemsList.IndexOf(auth);
                            // Runs before the posted delegates; when the grid scrolls by item, the
                            // offset is in rows, so an item at index 20 lands about three rows
                            // below the top (offset 17). For an index below 3 the value is
                            // negative.
                            scroll.ScrollToVerticalOffset(i - 3);
                        }
                        break;
                    }
                case actType.open:
                    {
                        if (msg.data == dataType.Book)
                        {
                            var book = msg.param as BookItem;
                            var record = msg.param as Record;
                            // A Record param is tested first; a BookItem is opened through its own
                            // record.
                            if (record != null)
                            {
                                OpenRecord(record, false);
                            }
                            else if (book != null)
                            {
                                OpenBook(book);
                            }
                        }
                        break;
                    }
                case actType.Request:
                    {
                        switch (msg.data)
                        {
                            case dataType.scrollAuthor:
                                // The param is scrolled into view without being selected.
                                datagrid.ScrollIntoView(msg.param as BaseItem);
                                break;

                            case dataType.BaseItem:
                                msg.result = CurrentItem;
                                break;

                            case dataType.selectedRecord:
                                if (CurrentItem is BookItem)
                                {
                                    // When the current row is not a book, msg.result is left as
                                    // the sender set it.
                                    msg.result = (CurrentItem as BookItem).bookRecord;
                                }
                                break;

                            case dataType.historyChanged:
                                ClearVisibleHistory();
                                break;
                        }
                        break;
                    }
                case actType.properties:
                    {
                        switch (msg.data)
                        {
                            // A param that is not a Brush becomes null, which clears the local
                            // background of the visible rows.
                            case dataType.PropBackground: SetRowsBackground(msg.param as System.Windows.Media.Brush); break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Answers synchronous history queries by forwarding them to the router with the first
        /// parameter; every other action or data type returns null. Callers must pass at least one
        /// parameter for the two history cases.
        /// </summary>
        public object QueryModel(actType act, dataType data, params object[] param)
        {
            if (act == actType.Request)
            {
                switch (data)
                {

                    case dataType.historyItemRec:
                        {                            
                            // The record query passes false as its second argument, whereas the
                            // path query below passes null.
                            return MessageRouter.SendMessage(actType.Request, dataType.historyItemRec, param[0], false, null);
                        }
                    case dataType.historyItemPath:
                        {
                            return MessageRouter.SendMessage(actType.Request, dataType.historyItemPath, param[0], null, null);
                        }
                }
            }
            return null;

        }

        #endregion LISTENING GRID

        #region SELECTION

        private void DataGridSelectionChanged(object a, System.Windows.Controls.SelectionChangedEventArgs b)
        {
            // The null selections are sent first so listeners drop the previous row before the new
            // one is announced by the posted messages below.
            MessageRouter.SendMessage(actType.selected, dataType.Book, null, null, null);
            MessageRouter.SendMessage(actType.selected, dataType.BaseItem, null, null, null);

            if (b.RemovedItems.Count > 0)
            {                 
                foreach(var item in b.RemovedItems)
                {
                    (item as BaseItem).IsSelected = false;
                }
            }

            if (b.AddedItems.Count > 0)
            {
                // Added items are processed only while GetIsInitialized returns false; otherwise
                // the handler stops after clearing the removed items.
                if (AppSettings.GetIsInitialized())
                    return;

                foreach (var item in b.AddedItems)
                {
                    var selitem = (BaseItem)item;

                    selitem.IsSelected = true;

                    // Three slots hold the selection path that SelectionsGet fills in; it is saved
                    // per configName and read back by ReadSelections.
                    string[] selections = new string[3];
                    selitem.SelectionsGet(ref selections);
                    AppSettings.SaveSelections(Authors.configName, selections);

                    // The selection messages are posted, so they arrive after this handler and
                    // after the null messages sent above.
                    AppSettings.UiContext.Post(delegate
                    {
                        MessageRouter.SendMessage(actType.selected, dataType.BaseItem, selitem, null, null);
                    }, null);

                    var book = selitem as BookItem;
                    if (book != null)
                    {
                        AppSettings.UiContext.Post(delegate
                        {
                            MessageRouter.SendMessage(actType.selected, dataType.Book, selitem, book.bookRecord, null);
                        }, null);
                        // The first book among the added items ends the loop, so at most one book
                        // is announced; non-book items before it have already been handled.
                        return; //один элемент нужен
                    }
                }
            }
        }

        #endregion SELECTION

        #region PointerTable

        /// <summary>
        /// Сохранение выбранных книг в папку назначения (с конвертацией, если задан конвертер)
        /// </summary>
        private void SaveData(bool select, ConvertBase converter = null) //save
        {
            // When the destination is missing, TestDestination opens the folder dialog; cancelling
            // it gives this message and no save.
            if (!TestDestination())
            {
                MessageBox.Show("Папка для сохранения недоступна", "Сохранение", MessageBoxButton.OK);
                return;
            }

            IEnumerable<BaseItem> ba = null;
            if (select)
            {
                // With select true the checked books are saved; otherwise only the current row,
                // and nothing happens when that is not a book.
                ba = checkedBooksCollection;
            }
            else
            {
                var t = CurrentItem as BookItem;
                if (t != null)
                {
                    ba = new List<BaseItem>() { t };
                }
                else { return; }
            }

            // The matching false is posted at the end of this method.
            MessageRouter.SendMessage(actType.Execute, dataType.IsSavingBooks, true, null, null); //запрос для остановки  обновления - на панели выбора

            // Every target path is Dest + folder + "\" + title + extension; for folder
            // "Author\Series", title "3. Title" and ".fb2" under D:\Books this gives
            // D:\Books\Author\Series\3. Title.fb2.
            var Dest = AppSettings.GetValue(DestinationFolderKey) + "\\";
            SaveBookWindow win = new SaveBookWindow();
            win.Total = ba.Count();
            win.Owner = sys.FindVisualParent<Window>(this);

            // The records are copied into a list on the UI thread before the task starts, so the
            // background loop never enumerates the observable collection; every item is expected
            // to be a BookItem.
            List<Record> copying = ba.Select(item => (item as BookItem).bookRecord).ToList();

            #region CONVERT&SAVE
            // Both lists are filled by the background task and read only after ShowDialog returns.
            // That is after the continuation has closed the window, so the task has finished by
            // then.
            List<Record> notCopied = new List<Record>();
            List<Record> notConverted = new List<Record>();

            Task.Factory.StartNew(delegate ()
            {
                foreach (var tmp in copying)
                {
                    // The stop flag is polled once per book, so stopping takes effect between
                    // books.
                    if (win.IsStopped) break;

                    // With a converter, books whose extension is not fb2 (compared in lower case)
                    // are listed as not converted and skipped.
                    if (converter != null && tmp.fileExt.ToLower() != "fb2")
                    {
                        notConverted.Add(tmp);
                        continue;
                    }

                    var rec = tmp.getFileRec(false);
                    rec.Test(RecOpt.Switch | RecOpt.Def | RecOpt.BinaryArray);
                    // A null stream after Test means the book's file could not be read, so it is
                    // listed as not copied.
                    if (rec.stFl == null)
                    {
                        notCopied.Add(tmp);
                        continue;
                    }

                    string folder = null;
                    // Authors is a dependency property and can be read only on the UI thread, so
                    // the folder name is fetched through a synchronous Send from the worker.
                    AppSettings.UiContext.Send(delegate
                    {
                        try
                        {
                            // Files are grouped under the first author of the root author item; if
                            // that fails or is blank, the book's own first author is used (a book
                            // with none lies in the destination folder itself).
                            folder = Authors.GetRootAuthor().AuthorsList[0];
                        }
                        catch { }
                    }, null);
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        folder = tmp.AuthorsList.FirstOrDefault();
                    }
                    folder = DataGridHelper.RemoveInvalidChars(folder, false);

                    // Read for every book, so the setting is taken as it stands at that moment.
                    bool? withSeries = AppSettings.ReadBool(SaveWithSeriesKey, true);
                    if (withSeries.Value)
                    {
                        var seria = tmp.SeriaTitle;
                        seria = DataGridHelper.RemoveInvalidChars(seria, false);
                        if (!string.IsNullOrWhiteSpace(seria))
                        {
                            folder = folder + "\\" + seria;
                        }
                    }

                    if (!Directory.Exists(Dest + folder))
                    {
                        try
                        {
                            // When creating the folder fails, two message boxes are shown on the
                            // UI thread and the loop moves on to the next book.
                            Directory.CreateDirectory(Dest + folder);
                        }
                        catch (Exception ex)
                        {
                            AppSettings.UiContext.Send(delegate
                            {
                                MessageBox.Show("Не удалось создать папку: " + ex.Message, "Сохранение", MessageBoxButton.OK, MessageBoxImage.Hand);
                                MessageBox.Show("Выберите другую папку, например: " + Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Сохранение", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }, null);
                            continue;
                        }
                    }

                    var title = tmp.Title;
                    if (tmp.SeriaNumber != null)
                    {
                        // A series number is put in front of the title, so number 3 and title
                        // "Title" give "3. Title".
                        title = tmp.SeriaNumber.ToString() + ". " + title;
                    }
                    title = DataGridHelper.RemoveInvalidChars(title, false);
                    var Ext = rec.extFirstDot;
                    Ext = DataGridHelper.RemoveInvalidChars(Ext, false);
                    string ssRes = Dest + folder + "\\" + title + Ext;

                    Stream lFl = rec.stFl;

                    if (string.Compare(Ext, ".fb2", true) == 0 && converter != null)
                    {
                        // ConvertTo receives the target path by ref and may change it; the
                        // extension is therefore read again from ssRes after this step. A null
                        // result counts as not converted.
                        lFl = converter.ConvertTo(rec.stFl, ref ssRes);
                    }

                    if (lFl == null)
                    {
                        notConverted.Add(tmp);
                        continue;
                    }

                    ssRes = DataGridHelper.RemoveInvalidChars(ssRes, true);
                    Ext = Path.GetExtension(ssRes);
                    try
                    {
                        bool alreadySaved = false;
                        // An identical file already at the target means nothing is written.
                        // Otherwise numbered names are tried: if Title.fb2 and Title(1).fb2 both
                        // exist with other contents and Title(2).fb2 does not, the book is saved
                        // as Title(2).fb2; an identical numbered file also ends the search.
                        if (File.Exists(ssRes))
                        {
                            if (sys.EqualsFiles(lFl, ssRes))
                            {
                                alreadySaved = true;
                            }
                            else
                            {
                                int res = 1;
                                while (true)
                                {
                                    var fn = Dest + folder + "\\" + title + "(" + res + ")" + Ext;
                                    if (File.Exists(fn) && sys.EqualsFiles(lFl, fn))
                                    {
                                        alreadySaved = true;
                                        break;
                                    }
                                    if (!File.Exists(fn))
                                    {
                                        ssRes = fn;
                                        break;
                                    }
                                    res++;
                                }
                            }
                        }

                        if (!alreadySaved)
                        {
                            var fs = new FileStream(ssRes, FileMode.Create);
                            // The stream is rewound because the comparisons above or the converter
                            // may have moved its position.
                            lFl.Seek(0, SeekOrigin.Begin);
                            lFl.CopyTo(fs);
                            fs.Close();
                            lFl.Close();
                            rec.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        notCopied.Add(tmp);
                        continue;
                    }

                    // Progress is a property of the window, so it is changed on the UI thread;
                    // only books that were written or found already saved are counted.
                    AppSettings.UiContext.Send(delegate
                    {
                        win.Progress = win.Progress + 1;
                    }, null);
                }
            }).ContinueWith(delegate
            {
                // The one-second pause keeps the progress window on screen long enough to be seen
                // before it is closed, even when only one book was saved; as a continuation it
                // closes the window also when a book throws out of the loop.
                Thread.Sleep(1000);
                AppSettings.UiContext.Send(delegate
                {
                    win.Close();
                }, null);
            });

            // ShowDialog runs a nested message loop on the UI thread; that loop is what lets the
            // task's Send calls complete, and it returns once the continuation closes the window.
            win.ShowDialog();
            #endregion CONVERT&SAVE

            if (notCopied.Count > 0 || notConverted.Count > 0)
            {
                AppSettings.GetChangedCallback().Invoke();
                var report = new StringBuilder();
                report.AppendLine("Сохранены не все книги.");
                if (notCopied.Count > 0)
                {
                    report.AppendLine("Не скопированы:");
                    for (int i = 0; i < notCopied.Count; i++)
                    {
                        var r = notCopied[i];
                        // Each failed copy is reported as a numbered line, for example "1. key -
                        // title;".
                        report.AppendLine((i + 1).ToString() + ". " + r.fullKey + " - " + r.Title + ";");
                    }
                    report.AppendLine();
                }
                if (notConverted.Count > 0)
                {
                    report.AppendLine("Не сконвертированы:");
                    for (int i = 0; i < notConverted.Count; i++)
                    {
                        var r = notConverted[i];
                        report.AppendLine((i + 1).ToString() + ". " + r.entryName + "\\" + r.Title + " - " + r.fileExt);
                    }
                }
                MessageBox.Show(report.ToString(), "Сохранение", MessageBoxButton.OK);
            }

            // Posted so the end of saving is announced after the report and after the current
            // message handling.
            AppSettings.UiContext.Post(delegate
            {
                MessageRouter.SendMessage(actType.Execute, dataType.IsSavingBooks, false, null, null);
            }, null);
        }




        /// <summary>
        /// File Save As (Form Main Menu)
        /// </summary>
        private void SaveAsGrid()  //  saveAs
        {

            // Works on the selected row only; a non-book row does nothing.
            BookItem bi = datagrid.SelectedItem as BookItem;
            if (bi == null) return;
            FileRec rec = bi.bookRecord.getFileRec(false);
            rec.Test(RecOpt.Switch | RecOpt.Def | RecOpt.BinaryArray);

            if (rec.stFl == null)
            {
                MessageBox.Show(rec.fullName + " - файл недоступен", "Сохранить как");
                return;
            }

            var s = DataGridHelper.RemoveInvalidChars(Path.GetFileName(rec.filePath), false);
            SaveFileDialog d = new SaveFileDialog();
            d.Title = "Сохранить как";
            d.InitialDirectory = AppSettings.GetValue(SaveAsFolderKey);
            var ext = rec.extFirstDot;
            d.FileName = s;
            d.AddExtension = true;
            d.DefaultExt = ext;
            // With an extension of ".fb2" the dialog gets DefaultExt ".fb2" and Filter
            // ".fb2|*.fb2", so only that file type is offered.
            d.Filter = ext + "|*" + ext;

            if (!d.ShowDialog().Value)
            {
                return;
            }

            // The chosen folder is remembered before writing, so it is kept even when the write
            // fails.
            AppSettings.SetValue(SaveAsFolderKey, Path.GetDirectoryName(d.FileName));
            try
            {
                // Any failure to delete is ignored; WriteAllBytes below creates or overwrites the
                // file in either case.
                File.Delete(d.FileName);
            }
            catch { }

            SaveBookWindow win = new SaveBookWindow();
            win.Total = 1;
            win.Owner = sys.FindVisualParent<Window>(this);
            // The window is shown modeless because the write happens synchronously on the UI
            // thread; the later Sleep blocks that thread for 750 ms while the window is open.
            win.Show();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(d.FileName));
                File.WriteAllBytes(d.FileName, rec.stFl.ToArray());
                win.Progress = 1;
                AppSettings.GetChangedCallback().Invoke();
            }
            catch (Exception eP)
            {
                MessageBox.Show(eP.Message, "Сохранение (<Save as>)", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Thread.Sleep(750);
            win.Close();
            rec.Dispose();
        }


 
        /// <summary>
        /// Проверка папки назначения, при недоступности - выбор диалогом
        /// </summary>
        /// <returns>путь доступен</returns>
        private bool TestDestination()
        {
            // A null or empty value or a folder that no longer exists falls through to the dialog,
            // which starts in the source folder; the result is whatever the dialog returns.
            string s = AppSettings.GetValue(DestinationFolderKey);
            if (s != "" && Directory.Exists(s))
            {
                return true;
            }
            return SelectDataFolder(false);
        }


        /// <summary>
        /// Открыть папку назначения в проводнике
        /// </summary>
        private void OpenFolder()
        {
            if (!TestDestination())
            {
                return;
            }

            // Starts Explorer with the destination path as its argument, after TestDestination has
            // made sure a usable folder is set.
            var info = new ProcessStartInfo("explorer.exe");
            info.Arguments = AppSettings.GetValue(DestinationFolderKey);
            Process.Start(info);
        }


        /// <summary>
        /// Выбор папки назначения для сохранения
        /// </summary>
        /// <param name="dest">начинать с папки назначения, иначе - с папки источника</param>
        /// <returns></returns>
        private bool SelectDataFolder(bool dest)
        {
            CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog();
            commonOpenFileDialog.Title = "Выберите папку для сохранения книг";
            commonOpenFileDialog.IsFolderPicker = true;
            commonOpenFileDialog.AddToMostRecentlyUsedList = true;
            commonOpenFileDialog.AllowNonFileSystemItems = false;
       
            // With dest true the dialog starts in the saved destination; otherwise it starts at
            // the source's "viewerPath" string, empty when that is not set.
            commonOpenFileDialog.InitialDirectory = dest ? AppSettings.GetValue(DestinationFolderKey) : sourceData.GetString("viewerPath", "");

            if (CommonFileDialogResult.Ok == commonOpenFileDialog.ShowDialog())
            {
                // Only a confirmed choice replaces the stored destination; Cancel returns false
                // and keeps the old value.
                AppSettings.SetValue(DestinationFolderKey, commonOpenFileDialog.FileName);
                return true;
            }
            return false;
        }

        #endregion

        #region OPEN

        /// <summary>
        /// Открыть книгу (по умолчанию - текущую) внешней программой
        /// </summary>
        private void OpenBook(BookItem book = null)
        {
            // With no argument the selected row is used; a non-book row leaves nothing to open.
            if (book == null)
            {
                book = datagrid.SelectedItem as BookItem;
            }
            if (book == null)
            {
                return;
            }
            OpenRecord(book.bookRecord, false);
        }

        /// <summary>
        /// Выгрузить файл записи во временную папку и открыть связанной программой или диалогом выбора программы
        /// </summary>
        private void OpenRecord(Record record, bool openWith)
        {
            if (record == null)
            {
                return;
            }

            FileRec rec = record.getFileRec(false);
            rec.Test(RecOpt.Switch | RecOpt.Def | RecOpt.BinaryArray);

            string program = NativeMethods.FindExecutable(rec.filePath);
            // When the associated program's path ends with the file name of
            // AppSettings.BaseDirectoryLocator, the built-in reader mode is switched on instead of
            // starting a process; Open With skips this test.
            if (!openWith && program != null && program.EndsWith(Path.GetFileName(AppSettings.BaseDirectoryLocator)))
            {
                MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, null, null, null);
                return;
            }

            string path = null;
            if (rec.stFl == null)
            {
                return;
            }

            int num = 1;
            string name = DataGridHelper.RemoveInvalidChars(Path.GetFileName(rec.filePath), false);
            string ext = rec.extFirstDot;
            string baseName = Path.GetFileNameWithoutExtension(name);
            // The file goes to the temp folder under its own name. An identical file already there
            // is reused, a different one moves on to a numbered name: book.fb2, then book(1).fb2,
            // book(2).fb2. The numbers are built from baseName and ext, so they do not pile up as
            // book(1)(2).
            while (true)
            {
                path = AppSettings.GetTempFolder() + "\\" + name;
                path = DataGridHelper.RemoveInvalidChars(path, true);
                try
                {
                    if (File.Exists(path))
                    {
                        if (!sys.EqualsFiles(rec.stFl, path))
                        {
                            name = baseName + "(" + num++ + ")" + ext;
                            continue;
                        }
                        break;
                    }
                    File.WriteAllBytes(path, rec.stFl.ToArray());
                }
                catch (Exception e)
                {
                    // A failed write shows the error and stops without starting anything.
                    MessageBox.Show(e.Message, "Открытие книги", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                break;
            }

            if (openWith)
            {
                // The program-choice window is modal and gets the temp copy's path; the method
                // returns once it closes.
                new OpenWithWindow(path).ShowDialog();
                return;
            }

            try
            {
                // UseShellExecute lets the shell open the temp file with the program associated
                // with its extension; a failure is shown with the program path as the message
                // title.
                var p = new Process();
                p.StartInfo.FileName = path;
                p.StartInfo.UseShellExecute = true;
                p.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show("Запуск внешней программы: " + e.Message, program);
            }

            rec.Dispose();
            AppSettings.GetChangedCallback().Invoke();
        }

        /// <summary>
        /// Открыть книгу: встроенной читалкой, если она доступна, иначе - внешней программой
        /// </summary>
        private bool ListenClick(bool open)
        {

            // Returns true for any book row, whether opened in the built-in reader or externally,
            // and false for every other row, so callers can expand or collapse instead; the open
            // argument is not read.
            if (CurrentItem is BookItem)
            {
                if (CurrentItem.HasReader)
                {
                    MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, null, null, null);
                }
                else
                {
                    OpenBook(null);
                }
                return true;
            }


            return false;
        }

        #endregion OPEN

        #region EXPANDERS

        private void ExpandCollapse(bool expand)
        {
            if (Authors == null)
            {
                return;
            }

            // The current row and its author are remembered because Authors.ExpandCollapse
            // rebuilds the row list and may hide the current row.
            var last = this.CurrentItem;
            var par = this.CurrentItem?.GetAuthor(); //Parent

            Authors.ExpandCollapse(expand);

            // The same row is restored if it is still listed; otherwise the author row is
            // selected, for example after collapsing hides a book.
            if(Authors.authorItemsList.Contains(last))
            {
                CurrentItem = last;
            }
            else if (Authors.authorItemsList.Contains(par))
            {
                CurrentItem = par;
            }

            // The last direction is saved under the "Expand/Collapse" settings key.
            AppSettings.SetValue("Expand/Collapse", expand);
        }

        /// <summary>
        /// Снять отметки со всех выбранных книг
        /// </summary>
        private void UncheckAllBooks()
        {
            // The Begin/End update messages bracket the unchecking so receivers can treat the many
            // changes as one update.
            MessageRouter.SendMessage(actType.Checked, dataType.BeginUpdate, null, null, null);
            // Each pass unchecks the first item; the loop can only end because clearing IsChecked
            // leads to the item's removal, which the Checked/Book branch of MsgListener performs
            // for an unchecked item.
            while (checkedBooksCollection.Count > 0)
            {
                checkedBooksCollection[0].IsChecked = false;
            }
            // Queued with BeginInvoke so the scroll happens after the layout changes caused by
            // unchecking.
            this.Dispatcher.BeginInvoke(new Action(() => datagrid.ScrollIntoView(CurrentItem)), null);
            MessageRouter.SendMessage(actType.Checked, dataType.EndUpdate, null, null, null);
        }

        #endregion EXPANDERS

        #region KEYBOARD

        /// <summary>
        /// Re-entry guard for DatagridKeyDown: a key press that arrives while the changed-callback
        /// is still running is marked handled and dropped.
        /// </summary>
        private bool Test_KeyDown = false;

        private void DatagridKeyDown(object a, KeyEventArgs b)
        {
            if (Test_KeyDown)
            {
                b.Handled = true;
                return;

            }

            Test_KeyDown = true;
            AppSettings.GetChangedCallback().Invoke();

            Test_KeyDown = false;

            // Tab moves focus out of the grid to the right instead of moving between cells.
            if (b.Key == Key.Tab)
            {
                this.datagrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                b.Handled = true;
                return;
            }

            if (CurrentItem != null)
            {
                switch (b.Key)
                {
                    // Navigation keys are left to the grid's own handling.
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                    case Key.Up:
                        break;

                    case Key.Space:
                        // The check toggle goes through IsChecked, whose change feeds
                        // checkedBooksCollection; a null value stays null after negation.
                        CurrentItem.IsChecked = !CurrentItem.IsChecked;
                        this.Dispatcher.BeginInvoke(new Action(() => datagrid.ScrollIntoView(CurrentItem)), null);
                        break;

                    case Key.Return:

                        // Enter opens a book; on any other row it toggles expansion. Marking it
                        // handled keeps the grid from also moving to the next row.
                        if (ListenClick(false) == false && CurrentItem != null)
                        {
                            CurrentItem.IsExpanded = !CurrentItem.IsExpanded;
                        }
                        b.Handled = true;
                        break;

                    case Key.Left:
                        // Left moves to the row KeyLeft returns only when the grid is not scrolled
                        // sideways and the key is not auto-repeating; a null result leaves the
                        // selection as it was.
                        if (dataGridScrollViewer.HorizontalOffset != 0 || b.IsRepeat) break;

                        CurrentItem = CurrentItem.KeyLeft();
                        break;

                    case Key.Right:
                        var item = CurrentItem;
                        CurrentItem.KeyRight();

                        // KeyRight may change the row list, so the same item is selected again
                        // once the dispatcher has processed those changes.
                        this.Dispatcher.BeginInvoke(new Action(() => CurrentItem = item), null);
                        break;

                    case Key.Down:
                        // Scrolls two rows past the selection into view so the next rows stay
                        // visible; with SelectedIndex 5 and 8 rows, index 7 is shown, while with 7
                        // rows nothing is scrolled.
                        if (CurrentItem != null && Authors.authorItemsList.Count > datagrid.SelectedIndex + 2)
                        {
                            datagrid.ScrollIntoView(Authors.authorItemsList[datagrid.SelectedIndex + 2], GridColumn1);
                        }
                        break;
                }
            }
        }

        #endregion KEYBOARD

        #region  Context Menu : контекстное меню заголовков и строк

        private void DataGridPreviewMouse(object a, MouseEventArgs b)
        {
            if (b.RightButton == MouseButtonState.Pressed)
            {
                // A right press on a column header or on the bare scroll viewer gives the grid the
                // header context menu; any other press removes it so the row menus set below are
                // used.
                if (IsFindParent(b.OriginalSource as DependencyObject, typeof(Microsoft.Windows.Themes.DataGridHeaderBorder)) ||
                    b.OriginalSource is ScrollViewer)
                {
                    datagrid.ContextMenu = FindResource("HeaderContextMenu") as ContextMenu;
                    return;
                }

                datagrid.ContextMenu = null;
            }
        }


        private void dataGridButton_PreviewMouseRightButtonDown(object a, MouseButtonEventArgs b)
        {
            var src = b.OriginalSource;
            BaseItem bi = null;
            if (src is FrameworkElement)
            {
                // The clicked row item is taken from the DataContext of the element hit, which may
                // be a content element such as text inside a cell.
                bi = (src as FrameworkElement).DataContext as BaseItem;
            }
            if (src is FrameworkContentElement)
            {
                bi = (src as FrameworkContentElement).DataContext as BaseItem;
            }
            if (bi != null)
            {
                CurrentItem = bi;
                var dgr = datagrid.ItemContainerGenerator.ContainerFromItem(CurrentItem) as DataGridRow;
                if (dgr == null)
                {
                    return;
                }

                // The menu offset is the distance from the pointer to the row's right edge; a
                // 600-wide row clicked at x = 450 gives 150.
                var x = dgr.ActualWidth - Mouse.GetPosition(dgr).X;
                ContextMenuService.SetHorizontalOffset(dgr, x);

                if (bi is BookItem)
                {
                    dgr.ContextMenu = FindResource("BookContextMenu") as ContextMenu;

                    // The book menu is opened by a posted call so it opens after the mouse event
                    // has finished.
                    AppSettings.UiContext.Post(delegate
                    {
                        dgr.ContextMenu.IsOpen = true;
                    }, null);
                    return;
                }

                // The shared author menu is refilled on every right click: one gotoAuthor command
                // per author name and one gotoSeria command per series name.
                var cnt = FindResource("AuthorContextMenu") as ContextMenu;
                cnt.Items.Clear();

                DataGridHelper.FindVisualChild<Panel>(cnt);

                if (bi is AuthorTree.AuthorItem)
                {
                    foreach (string al in (bi as AuthorTree.AuthorItem).AuthorsList)
                    {
                        LinkCommand lc = new LinkCommand()
                        {
                            data = dataType.gotoAuthor,
                            Header = al,
                            InternalParameter = al
                        };
                        cnt.Items.Add(lc);
                    }

                }

                if (bi is SeriesTree.SeriesGroupItem)
                {
                    var serias = (bi as SeriesTree.SeriesGroupItem).seriaCollection?.GetNames() ?? new List<string>();
                    foreach (string al in serias)
                    {
                        LinkCommand lc = new LinkCommand()
                        {
                            data = dataType.gotoSeria,
                            Header = al,
                            InternalParameter = al
                        };
                        cnt.Items.Add(lc);
                    }

                }

                dgr.ContextMenu = cnt;
                cnt.Tag = "Authors";
                cnt.Placement = PlacementMode.Left;
                cnt.HorizontalOffset = 0;
            }

        }

        private void DataGridMouseDoubleClick(object a, MouseButtonEventArgs b)
        {
            if (b.ChangedButton == MouseButton.Left && b.ClickCount == 2)
            {
                var row = DataGridHelper.FindVisualParent<DataGridRow>(b.OriginalSource as DependencyObject);
                // Acts only when the double-click landed on the current row, so a click that
                // changed rows or hit no row does not open anything.
                if (row?.Item != CurrentItem)
                {
                    return;
                }
                // Caption rows toggle their expansion; ListenClick then opens the row when it is a
                // book.
                if (CurrentItem != null && CurrentItem.IsCaption)
                {
                    CurrentItem.IsExpanded = !CurrentItem.IsExpanded;
                }
                ListenClick(false);
            }
        }

        /// <summary>
        /// Есть ли среди визуальных предков элемент заданного типа
        /// </summary>
        private bool IsFindParent(DependencyObject element, Type type)
        {
            if (element == null)
            {
                return false;
            }
            // Types are compared by full name while walking up through VisualTreeHelper.GetParent;
            // GetParent throws for elements that are not visual, and the catch ends the search
            // with false.
            if (element.GetType().FullName == type.FullName)
            {
                return true;
            }
            try
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                return IsFindParent(parent, type);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Together with the mouse-up handler this forms a click: the mouse is captured on press,
        /// and both events are marked handled so the element's own toggle does not also fire.
        /// </summary>
        private void ItemToggle_PreviewMouseDown(object a, MouseButtonEventArgs b)
        {
            if (b.ChangedButton == MouseButton.Left)
            {
                var element = a as FrameworkElement;
                if (b.LeftButton == MouseButtonState.Pressed)
                {
                    element.CaptureMouse();
                }
            }
            b.Handled = true;
        }

        private void ItemToggle_PreviewMouseUp(object a, MouseButtonEventArgs b)
        {
            if (b.ChangedButton == MouseButton.Left)
            {
                var element = a as FrameworkElement;
                element.ReleaseMouseCapture();
                // The toggle happens only when the pointer is released over the element, so
                // pressing and dragging away cancels it. A ToggleButton is flipped directly; any
                // other element flips the IsChecked of its BaseItem.
                if (element.IsMouseOver)
                {
                    if (element is ToggleButton)
                    {
                        var toggle = element as ToggleButton;
                        toggle.IsChecked = !toggle.IsChecked;
                    }
                    else
                    {
                        var item = element.DataContext as BaseItem;
                        item.IsChecked = !(element.DataContext as BaseItem).IsChecked;
                    }
                }
            }
            b.Handled = true;
        }

        #endregion Context Menu :

        #region ROWS

        private void ClearVisibleHistory()
        {
            var scroll = DataGridHelper.FindVisualChild<ScrollViewer>(datagrid);
            int first = (int)scroll.VerticalOffset;
            int last = first + (int)scroll.ViewportHeight;
            if (Authors != null)
            {
                // This assumes VerticalOffset and ViewportHeight count rows; the range is
                // capped to the list length, which a short list's viewport reaches past.
                for (int i = first; i < last && i < Authors.authorItemsList.Count; i++)
                {
                    // Clears the history entry of each visible row.
                    Authors.authorItemsList[i].historyItem = null;
                }
            }
        }

        private void SetRowsBackground(Brush brush)
        {
            // The brush is stored first so that rows created later by DataGridLoadingRow use it;
            // only rows already generated in the viewport are updated here, and indexes past the
            // end give no container and are skipped.
            FONTS_BACKGROUND = brush;
            var scroll = DataGridHelper.FindVisualChild<ScrollViewer>(datagrid);
            int first = (int)scroll.VerticalOffset;
            int last = first + (int)scroll.ViewportHeight;
            if (Authors != null)
            {
                for (int i = first; i < last; i++)
                {
                    var row = datagrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                    if (row != null)
                    {
                        if (FONTS_BACKGROUND == null)
                        {
                            row.ClearValue(Control.BackgroundProperty);
                        }
                        else
                        {
                            row.Background = FONTS_BACKGROUND;
                        }
                    }
                }
            }
        }

        private void DataGridLoadingRow(object a, DataGridRowEventArgs b)
        {
            var item = b.Row.Item as BaseItem;
            if (item == null)
            {
                return;
            }

            // The background is set for every row, so a row container reused for another item does
            // not keep an earlier value.
            if (FONTS_BACKGROUND == null)
            {
                b.Row.ClearValue(Control.BackgroundProperty);
            }
            else
            {
                b.Row.Background = FONTS_BACKGROUND;
            }

            if (!item.IsCaption)
            {
                return;
            }

            // Caption rows get their event hooks and details template here; a non-null
            // DetailsTemplate marks a row as already set up, which is what RefreshCaptionRows
            // tests.
            b.Row.Unloaded += CaptionRowUnloaded;
            b.Row.Loaded += CaptionRowLoaded;
            b.Row.Unselected += CaptionRowUnselected;
            b.Row.Selected += CaptionRowSelected;
            b.Row.DetailsTemplate = FindResource("CaptionDetailsTemplate") as DataTemplate;
            b.Row.DetailsVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Связывает цвет текста строки-заголовка с её первой ячейкой
        /// </summary>
        private void BindCaptionRow(DataGridRow row)
        {
            if (row == null)
            {
                return;
            }
            if (ReleaseIfNotCaption(row))
            {
                return;
            }

            // The row's text colour follows the first cell's Foreground. The handler is re-run on
            // each LayoutUpdated of the cell, and invoked once straight away for the initial
            // colour.
            var cell = DataGridHelper.GetCell(datagrid, row, 0);
            EventHandler handler = null;
            if (cell != null)
            {
                // row.Tag holds the action that unsubscribes the previous handler; running it
                // first keeps at most one handler per row.
                if (row.Tag != null)
                {
                    (row.Tag as Action).Invoke();
                }
                handler = delegate
                {
                    row.Foreground = cell.Foreground;
                };
                cell.LayoutUpdated += handler;
                row.Tag = new Action(() => cell.LayoutUpdated -= handler);
                handler.Invoke(null, null);
            }
        }

        private void CaptionRowSelected(object a, RoutedEventArgs b)
        {
            var row = b.OriginalSource as DataGridRow;
            // A row reused for a non-caption item is released instead of styled.
            if (ReleaseIfNotCaption(row))
            {
                return;
            }
            BindCaptionRow(row);
        }

        private void CaptionRowUnloaded(object a, RoutedEventArgs b)
        {
            var row = b.OriginalSource as DataGridRow;
            // All four hooks, the details template and the colour handler are removed, so the row
            // container can be reused for any item.
            row.Unloaded -= CaptionRowUnloaded;
            row.Selected -= CaptionRowSelected;
            row.Loaded -= CaptionRowLoaded;
            row.Unselected -= CaptionRowUnselected;
            row.DetailsTemplate = null;
            row.DetailsVisibility = Visibility.Collapsed;
            if (row.Tag != null)
            {
                (row.Tag as Action).Invoke();
            }
            row.Tag = null;
        }

        private void DataGridLoadingRowDetails(object a, DataGridRowDetailsEventArgs b)
        {
            if (ReleaseIfNotCaption(b.Row))
            {
                return;
            }
            if (b.DetailsElement == null)
            {
                return;
            }

            // The margin is set only once, while Top is still zero: a 500-wide row with a 420-wide
            // details element gets a top margin of -80.
            if (b.DetailsElement.Margin.Top == 0)
            {
                b.DetailsElement.Margin = new Thickness(0, -(b.Row.ActualWidth - b.DetailsElement.ActualWidth), 0, 0);
            }
            b.Row.DetailsVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Если строка больше не заголовок - снимает с неё обработчики
        /// </summary>
        private bool ReleaseIfNotCaption(DataGridRow row)
        {
            // A row whose item is not a BaseItem is kept; only a real non-caption item releases
            // it.
            var item = row.Item as BaseItem;
            if (item != null && !item.IsCaption)
            {
                // The synthesized event is built with the row as its source, which also becomes
                // OriginalSource, the value CaptionRowUnloaded reads.
                CaptionRowUnloaded(null, new RoutedEventArgs(FrameworkElement.UnloadedEvent, row));
                return true;
            }
            return false;
        }

        private void CaptionRowLoaded(object a, RoutedEventArgs b)
        {
            var row = a as DataGridRow;
            if (ReleaseIfNotCaption(row))
            {
                return;
            }
            BindCaptionRow(row);
        }

        private void CaptionRowUnselected(object a, RoutedEventArgs b)
        {
            var row = a as DataGridRow;
            if (ReleaseIfNotCaption(row))
            {
                return;
            }
            // Removes the local text colour so the row falls back to its style.
            row.ClearValue(Control.ForegroundProperty);
        }

        private void ScrollViewerScrollChanged(object a, ScrollChangedEventArgs b)
        {
            UpdateCaptionRows();
        }

        private void UpdateCaptionRows()
        {
            if (Authors == null)
            {
                return;
            }
            // Send runs RefreshCaptionRows at once when called on the UI thread, which is where
            // ScrollChanged and the selection handling call it.
            AppSettings.UiContext.Send(RefreshCaptionRows, null);
        }

        /// <summary>
        /// Оформляет видимые строки-заголовки, у которых ещё нет шаблона
        /// </summary>
        private void RefreshCaptionRows(object state)
        {
            int first = (int)dataGridScrollViewer.VerticalOffset;
            int last = first + (int)dataGridScrollViewer.ViewportHeight;
            // The range is capped at the last row; with offset 10, viewport 15 and 20 rows, rows
            // 10 to 19 are checked.
            if (last >= Authors.authorItemsList.Count)
            {
                last = Authors.authorItemsList.Count - 1;
            }

            for (int i = first; i <= last; i++)
            {
                var row = datagrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                if (row != null && row.DataContext != null && (row.DataContext as BaseItem).IsCaption && row.DetailsTemplate == null)
                {
                    // Caption rows that scrolled into view without a template are set up as if
                    // they had just been loaded.
                    DataGridLoadingRow(null, new DataGridRowEventArgs(row));
                }
            }
        }

        #endregion ROWS
    }
}
