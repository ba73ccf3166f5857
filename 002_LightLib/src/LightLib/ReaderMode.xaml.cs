/*
 * Hosts a book reader for the currently selected book, either inside this control's readerGrid or
 * in a separate BookInWindow, and is driven entirely through MessageRouter messages handled in
 * MsgListener. Selection messages record selectedBook, and CanExecute answers whether that book
 * has a reader, using a one-book cache. Modes and Request messages build a reader from the book's
 * file type and load it with a history item. On success they record loadedBook, which broadcasts
 * it; on failure they drop the reader and switch back to library mode. The "_KeyboardReader"
 * setting decides which of the two placements applies.
 */
using Base;
using MessageBus;
using SettingsStore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightLib
{
    public partial class ReaderMode : UserControl, ILinker
    {
        /// <summary>
        /// Created only when AppSettings.IsEnabled is true at construction, so it stays null
        /// otherwise.
        /// </summary>
        private BookInWindow BookInWindow { get; set; }
        /// <summary>
        /// Cache key for hasReader, paired with _hasReader; it is kept apart from selectedBook,
        /// which the bus updates.
        /// </summary>
        private BookItem _selectedBook = null;
        private bool _hasReader = false;
        private BookItem _loadedBook;
        /// <summary>
        /// Looked up once when the field is initialised; the as-cast leaves it null if the resource
        /// is not a LinkCommand.
        /// </summary>
        private LinkCommand linkFull = Application.Current.FindResource("FullScreen") as LinkCommand;
        public static readonly DependencyProperty BaseReaderProperty = DependencyProperty.Register(
           "BaseReader",
           typeof(IReader),
           typeof(ReaderMode), new PropertyMetadata(null));

        /// <summary>
        /// The last book sent with a selected/Book message; a param that is not a BookItem sets it
        /// to null.
        /// </summary>
        private BookItem selectedBook { get; set; }

        public BookItem loadedBook
        {
            get => _loadedBook;
            set
            {
                // Re-assigning the same book is a no-op, so the readerRecord open message goes out
                // only when the loaded book actually changes.
                if (value == _loadedBook) return;
                _loadedBook = value;
                MessageRouter.SendMessage(actType.open, dataType.readerRecord, value, null, null);
            }
        }

        public IReader BaseReader
        {
            get => (IReader)GetValue(BaseReaderProperty);
            set => SetValue(BaseReaderProperty, value);
        }

        public ReaderMode()
        {
            // Registration happens before the settings check, so a disabled control still receives
            // messages although InitializeComponent, the DataContextChanged hook and the window
            // are skipped.
            MessageRouter.Register(this);
            if (!AppSettings.IsEnabled) return;
            InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;

            BookInWindow = new Base.BookInWindow
            {
                configFileData = new Base.ConfigFile(AppSettings.ReadersConfigFile),
                SetFocusBook = () => AppSettings.UiContext.Post(a =>
                    MessageRouter.SendMessage(actType.Request, dataType.Focus, null, null, null), null)
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors this control's visibility into the full-screen command's checked state
            // whenever the data context changes.
            linkFull.IsChecked = this.Visibility == Visibility.Visible;
        }

        private bool hasReader(BookItem selected)
        {
            // Example: asking twice for the same book reads HasReader only the first time; a
            // different book replaces the cache, and null returns false without touching it.
            if (selected != null && selected == _selectedBook) return _hasReader;
            if (selected == null) return false;
            _selectedBook = selected;
            _hasReader = selected.HasReader;
            return _hasReader;
        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.selected:
                    {
                        if (msg.data != dataType.Book) break;
                        selectedBook = msg.param as BookItem;
                        break;
                    }
                
                case actType.Execute:
                    {
                        if (msg.data == dataType.ShowImageInBook)
                        {
                            // Only FB2 books qualify. The mode switch and settings callback run
                            // now, while the reselect and focus requests are posted so they run
                            // after this message is handled.
                            if (selectedBook != null && selectedBook.IsFB2)
                            {
                                MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, null, null, null);
                                AppSettings.GetChangedCallback().Invoke();
                                AppSettings.UiContext.Post(a =>
                                   MessageRouter.SendMessage(actType.selected, dataType.Book, selectedBook, null, null), null);
                                AppSettings.UiContext.Post(a =>
                                   MessageRouter.SendMessage(actType.Request, dataType.Focus, null, null, null), null);
                            }
                        }
                        if (msg.data == dataType.CloseProgram)
                        {
                            BaseReader?.Close();
                            // The flag is set before Close so the window can tell program shutdown
                            // apart from a user closing it. A control made with the settings
                            // disabled has no window.
                            BookInWindow?.closingProgram = true;
                            BookInWindow?.Close();
                        }
                        break;
                    }
                case actType.CanExecute:
                    {
                        if (msg.data != dataType.ReaderMode) break;
                        // The cached hasReader answer becomes the reader-mode command's enabled
                        // state.
                        msg.result = hasReader(selectedBook);

                        break;
                    }
                case actType.Modes:
                    {
                        if (msg.data == dataType.ReaderMode)
                        {
                            // Defaults to true when the setting is absent, meaning the reader is
                            // shown in the grid.
                            var readerInGrid = AppSettings.ReadBool("_KeyboardReader", true).Value;
                            if (!readerInGrid)
                            {
                                // When the grid placement is off, this branch only sends a
                                // readerRecord request and builds nothing.
                                MessageRouter.SendMessage(actType.Request, dataType.readerRecord, null, null, null);
                                return;
                            }
                            // The window is emptied and hidden first so the same reader is never
                            // shown in both places.
                            BookInWindow.Content = null;
                            BookInWindow.Hide();
                            if (selectedBook == null) return;
                            if (this.Visibility == Visibility.Visible) return;

                            // Same book already loaded and still the grid's first child: the
                            // existing reader is shown and focused instead of being rebuilt.
                            if (selectedBook == loadedBook && readerGrid.Children.Count > 0 && readerGrid.Children[0] == BaseReader)
                            {
                                this.Visibility = Visibility.Visible;
                                BaseReader?.SetFocus();
                                return;
                            }
                            if (!hasReader(selectedBook))
                            {
                                // A book without a reader is handed to the open/Book message
                                // instead.
                                MessageRouter.SendMessage(actType.open, dataType.Book, selectedBook, null, null);
                                return;
                            }
                            readerGrid.Children.Clear();
                            BaseReader?.Close();
                            var recInfo = selectedBook?.bookRecord?.getRecordBase();
                            // A null history item skips building altogether and falls through to
                            // the cleanup below.
                            var history = MessageRouter.SendMessage(actType.Request, dataType.historyItemRec, recInfo, true, null) as HistoryItem;
                            if (history != null)
                            {
                                // The factory key is the record's file type plus "Reader"; for
                                // example, a type of "fb2" gives "fb2Reader".
                                BaseReader = ReaderFactory.Create(string.Format("{0}Reader", recInfo.getDesc(desc.fileType)));
                                if (BaseReader != null)
                                {
                                    this.readerGrid.Children.Add(BaseReader as UIElement);
                                    this.Visibility = Visibility.Visible;
                                    AppSettings.GetChangedCallback().Invoke();
                                    var reader = new ReaderInfo
                                    {
                                        configFileData = new ConfigFile(AppSettings.ReadersConfigFile),
                                        descriptions = recInfo.Opisaie,
                                        historyItem = history,
                                    };
                                    // Load returning true is the only success path; it
                                    // captures the mouse and records the loaded book, which
                                    // broadcasts that record.
                                    if (BaseReader.Load(reader))
                                    {
                                        Mouse.Capture(BaseReader as IInputElement);
                                        loadedBook = selectedBook;
                                        return;
                                    }
                                    // A failed Load shows its exception if it set one, then falls
                                    // through to the same cleanup as a missing history or factory
                                    // result.
                                    if (reader.Exception != null)
                                    {
                                        MessageBox.Show(string.Format("reader build\n{0}", reader.Exception), "Reader");
                                    }
                                }
                            }
                            // Shared failure path, reached when history is null, the factory
                            // returns null, or Load returns false; the reader is dropped and the
                            // app returns to library mode.
                            BaseReader?.Close();
                            BaseReader = null;
                            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                        }
                        else
                        {
                            // Any other mode only collapses the control; the reader stays loaded,
                            // so returning to the same book reuses it through the check above.
                            this.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                case actType.KeyPress:
                    {
                        // The param is expected to be a Key; Escape acts only while the reader is
                        // visible, and setting Handled tells the sender it was consumed.
                        var key = (Key)msg.param;
                        if (key == Key.Escape && this.Visibility == Visibility.Visible)
                        {
                            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                            msg.Handled = true;
                        }
                        break;
                    }
                case actType.Request:
                    {
                        if (msg.data == dataType.ReaderMode)
                        {
                            var readerInGrid = AppSettings.ReadBool("_KeyboardReader", true).Value;

                            // The result tells the sender whether the grid placement is active; in
                            // that case this branch does nothing else.
                            msg.result = readerInGrid;
                            if (readerInGrid) return;

                            // Clearing the grid before the window is used keeps the reader element
                            // from having two parents.
                            readerGrid.Children.Clear();

                            // Same book already loaded in the window: the window is brought
                            // forward and focused instead of rebuilding the reader.
                            if (selectedBook == loadedBook && BookInWindow.Content == BaseReader)
                            {
                                BookInWindow.Activate();
                                BaseReader?.SetFocus();
                                return;
                            }
                            if (!hasReader(selectedBook))
                            {
                                MessageRouter.SendMessage(actType.open, dataType.Book, selectedBook, null, null);
                                return;
                            }
                            BookInWindow.Content = null;
                            BookInWindow.Hide();
                            BaseReader?.Close();

                            var recInfo = selectedBook?.bookRecord?.getRecordBase();
                            var history = MessageRouter.SendMessage(actType.Request, dataType.historyItemRec, recInfo, true, null) as HistoryItem;
                            if (history != null)
                            {
                                BaseReader = ReaderFactory.Create(string.Format("{0}Reader", recInfo.getDesc(desc.fileType)));
                                if (BaseReader != null)
                                {
                                    BookInWindow.Content = BaseReader;
                                    BookInWindow.Title = "LightLib";
                                    BookInWindow.Show();
                                    AppSettings.GetChangedCallback().Invoke();
                                    var reader = new ReaderInfo
                                    {
                                        configFileData = new ConfigFile(AppSettings.ReadersConfigFile),
                                        descriptions = recInfo.Opisaie,
                                        historyItem = history,
                                    };

                                    // Keys reported by the window reader first send Activate, then
                                    // F5, F7, F8 and F9 switch to library, photo, info and history
                                    // mode; any other key only sends Activate.
                                    reader.DataChanged += key =>
                                    {
                                        MessageRouter.SendWithParam(actType.Activate, null);
                                        switch (key)
                                        {
                                            case Key.F5:
                                                MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                                                break;
                                            case Key.F7:
                                                MessageRouter.SendMessage(actType.Modes, dataType.FotoMode, null, null, null);
                                                break;
                                            case Key.F8:
                                                MessageRouter.SendMessage(actType.Modes, dataType.InfoMode, null, null, null);
                                                break;
                                            case Key.F9:
                                                MessageRouter.SendMessage(actType.Modes, dataType.HistoryMode, null, null, null);
                                                break;
                                        }
                                    };
                                    if (BaseReader.Load(reader))
                                    {
                                        Mouse.Capture(BaseReader as IInputElement);
                                        loadedBook = selectedBook;
                                        // The title is set to include the book header only after a
                                        // successful load; until then it keeps the plain title set
                                        // above.
                                        BookInWindow.Title = string.Format("LightLib.ReaderMode- SelectedBook: {0}", selectedBook.Header);
                                        BookInWindow.Activate();

                                        return;
                                    }
                                    if (reader.Exception != null)
                                    {
                                        MessageBox.Show(string.Format("reader build\n{0}", reader.Exception), "Reader");
                                    }
                                }
                            }
                            // Failure path for the window placement; it also empties and hides the
                            // window before returning to library mode.
                            BaseReader?.Close();
                            BaseReader = null;
                            BookInWindow.Content = null;
                            BookInWindow.Hide();
                            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
                        }
                        if (msg.data == dataType.readerRecord)
                        {
                            // Without a loaded book the result is left unset; otherwise the loaded
                            // book's file record is loaded with RecOpt.rdr and its data returned.
                            if (loadedBook != null)
                            {
                                var file = loadedBook.bookRecord.getFileRec(false);
                                file.Load(RecOpt.rdr);
                                msg.result = file.Data;

                            }
                        }
                        break;
                    }
            }
        }
    }
}
