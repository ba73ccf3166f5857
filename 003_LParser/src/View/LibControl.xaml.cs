using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using LParser.Model;
using System.Xml.Linq;
using System.Collections.Generic;

namespace LParser.View
{
    /// <summary>
    /// LibControl.xaml 的交互逻辑
    /// </summary>
    public partial class LibControl : UserControl
    {
        /// <summary>
        /// 命令
        /// </summary>
        public RelayCommand urlCommand { get; set; }
        public RelayCommand parseCommand { get; set; }
        public RelayCommand updateCommand { get; set; }
        public RelayCommand applyFilterCommand { get; set; }
        public RelayCommand cancelFilterCommand { get; set; }
        public RelayCommand sequenceCommand { get; set; }
        public RelayCommand inpxCommand { get; set; }
        public RelayCommand FullInpxCommand { get; set; }

        /// <summary>
        /// 扩展命令
        /// </summary>
        private void initCommand()
        {
            // Every predicate checks flib first, so commands stay disabled until the constructor
            // has set it. URL, parse and filter commands are blocked while parsing or updating,
            // and update only while parsing. The sequence command needs a seqPriority list, and
            // the inpx command needs at least one fitting book (FitCount above zero).
            urlCommand = new RelayCommand(urlClick, () => flib != null && !flib.IsParsing && !flib.IsUpdating);
            parseCommand = new RelayCommand(parse, () => flib != null && !flib.IsParsing && !flib.IsUpdating);
            updateCommand = new RelayCommand(update, () => flib != null && !flib.IsParsing);
            applyFilterCommand = new RelayCommand(applyFilter, () => flib != null && !flib.IsParsing && !flib.IsUpdating);
            cancelFilterCommand = new RelayCommand(cancelFilter, () => flib != null && !flib.IsParsing && !flib.IsUpdating);
            sequenceCommand = new RelayCommand(sequence, () => flib != null && !flib.IsParsing && flib.Common != null && flib.Common.seqPriority != null);
            inpxCommand = new RelayCommand(makeInp, c => flib != null && !flib.IsParsing && !flib.IsUpdating && flib.Common != null && flib.Common.FitCount > 0);
        }

        private void parse()
        {
            flib?.parse();
        }
        private void update()
        {
            // The command passes true, while onLoaded passes false when the control first loads.
            flib?.update(true);
        }
        private void applyFilter()
        {
            flib?.Common?.applyFilter();
            // Clearing the remembered column's arrow leaves no header showing a sort after the
            // filter changes the item set.
            if (currentSortColumn != null) currentSortColumn.SortDirection = null;
        }
        private void cancelFilter()
        {
            flib?.Common?.cancelFilter();
            if (currentSortColumn != null) currentSortColumn.SortDirection = null;
        }

        /// <summary>
        /// 属性
        /// </summary>
        public static readonly DependencyProperty currentDataGridProperty = DependencyProperty.Register("currentDataGrid", typeof(DataGrid), typeof(LibControl), new PropertyMetadata(null));
        /// <summary>
        /// Set by tabChanged to the DataGrid found inside the tab control after a selection change.
        /// </summary>
        public DataGrid currentDataGrid
        {
            get { return (DataGrid)GetValue(currentDataGridProperty); }
            set { SetValue(currentDataGridProperty, value); }
        }
        public static readonly DependencyProperty WorkDirProperty = DependencyProperty.Register("WorkDir", typeof(string), typeof(LibControl), new PropertyMetadata(null));
        public string WorkDir
        {
            get { return (string)GetValue(WorkDirProperty); }
            set { SetValue(WorkDirProperty, value); }
        }

        /// <summary>
        /// Librusec
        /// </summary>
        private Librusec flib;
        private DataGridColumn currentSortColumn;
        private Help help;
        /// <summary>
        /// Null when no tab is selected or the selected element's DataContext is not a TabBase.
        /// </summary>
        private TabBase selectedTab => tabs.SelectedItem is FrameworkElement fe ? fe.DataContext as TabBase : null;
        public LibControl()
        {
            // The commands are created before InitializeComponent so they already exist when the
            // XAML loads; these properties raise no change notification, so setting them later
            // might not reach bindings that were already evaluated.
            initCommand();
            InitializeComponent();
            if(config.IsRuntimeMode)
            {
                // The DataContext is set during InitializeComponent and must be a Librusec here,
                // since the event subscription below dereferences flib.
                flib = this.DataContext as Librusec;
                this.Loaded += onLoaded;
                this.PreviewKeyDown += keyDown;
                // On application shutdown Close saves the grid layout and then closes the model.
                Dispatcher.ShutdownStarted += (c, e) => { Close(); };
                // When parsing ends, command availability is re-queried through the dispatcher, so
                // it runs on the UI thread whatever thread raises the event.
                flib.endParseEvent += () => Dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()), null);
            }
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Tab items whose DataContext is not a TabBase become nulls, and those are dropped
            // before the list goes to the model.
            List<TabBase> list = new List<TabBase>();
            foreach (TabItem item in tabs.Items)
                list.Add(item.DataContext as TabBase);
            flib.tabsList = list.Where(t => t != null).ToList();
            flib.update(false);
            // Focus lets the PreviewKeyDown handler receive keys at once.
            this.Focus();
            // sequence calls PriorityChanged after its dialog closes, so it relies on this
            // assignment having run.
            flib.Common.PriorityChanged = () => commonDG.Items.Refresh();
        }

        /// <summary>
        /// 状态
        /// </summary>
        private void Close()
        {
            // The counterpart of createColumnDone: each column with a non-blank SortMemberPath
            // gets a subsection named by that path, holding its display index and width.
            SectionSetting sectionView = new SectionSetting(flib.setting.section("view"));
            foreach (var c in commonDG.Columns)
            {
                string s = c.SortMemberPath;
                if (!string.IsNullOrWhiteSpace(s))
                {
                    SectionSetting sectionPart = new SectionSetting(sectionView.section(s));
                    sectionPart.Set("index", c.DisplayIndex);
                    // An auto width is stored as an empty string, and createColumnDone applies a
                    // stored width only when it reads it as greater than zero, so the column stays
                    // auto.
                    if (c.Width.IsAuto) sectionPart.Set("width", "");
                    else sectionPart.Set("width", c.ActualWidth);
                }
            }
            flib.Close();
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            FCommonItem[] books;
            int num;
            switch (e.Key)
            {
                case Key.Space:
                case Key.Return:
                    books = commonDG.SelectedItems.OfType<FCommonItem>().ToArray();
                    num = books.Count();
                    // With one selected book the one-argument overload is used, while several
                    // books are all set to true. Handled is never set, so the key still reaches
                    // the focused element.
                    switch (num)
                    {
                        case 0: break;
                        case 1:
                            flib.Common.changeFit(books);
                            break;
                        default:
                            flib.Common.changeFit(books, true);
                            break;
                    }
                    break;
                // Insert sets the selected books' fit flag to true and Delete sets it to false; an
                // empty selection does nothing.
                case Key.Insert:
                    books = commonDG.SelectedItems.OfType<FCommonItem>().ToArray();
                    num = books.Count();
                    if (num > 0)
                        flib.Common.changeFit(books, true);
                    break;
                case Key.Delete: 
                    books = commonDG.SelectedItems.OfType<FCommonItem>().ToArray();
                    num = books.Count();
                    if (num > 0)
                        flib.Common.changeFit(books, false);
                    break;

                case Key.F1:
                    helpClick(null,null);
                    break;
            }
        }
        private void fitClick(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            // A checkbox inside a row carries its book as DataContext. Any other, such as the
            // header checkbox, applies its own checked state to every item currently in the grid.
            if (box.DataContext is FCommonItem book)
                flib.Common.changeFit(new[] { book });
            else
                flib.Common.changeFit(commonDG.Items.OfType<FCommonItem>().ToArray(), box.IsChecked == true);
        }

        private void urlClick()
        {
            UrlWindow o = new UrlWindow();
            o.Owner = Application.Current.MainWindow;
            o.Url = selectedTab.Url;
            // The edited URL is stored only when the dialog returns true.
            if (o.ShowDialog().Value) selectedTab.Url = o.Url;
        }
        void sequence()
        {
            SeqManager o = new SeqManager();
            o.seq = flib.Common.seqPriority;
            FCommonItem x = this.commonDG?.SelectedItem as FCommonItem;
            // The selected row's sequence names are handed to the manager; with no selection this
            // is null.
            o.currentSelected = x?.SeqPriorList?.Select(i => i.SeqNameItem);
            o.ShowDialog();
            // The grid is refreshed whatever the dialog result, because the manager edits the
            // shared seqPriority object.
            flib.Common.PriorityChanged();
            
        }
        void makeInp(object param)
        {
            // The parameter arrives as the command parameter and is parsed as an integer, so a
            // non-numeric value throws. For example, 5 yields inp15 with working status.
            var p = flib.Common;
            // The parameter packs two choices: 0, 1, 4 and 6 select inp17 and any other value
            // selects inp15. 0 and 2 select Full, 4 and 5 working, 6 sourceVersion and the rest
            // Search. For example, 3 means inp15 with Search.
            int pp = int.Parse(param.ToString());
            LParser.Model.InpType type;
            switch(pp)
            {
                case 0:
                case 1:
                case 4:
                case 6:
                    type = LParser.Model.InpType.inp17;
                    break;
                default:
                    type = LParser.Model.InpType.inp15;
                    break;
            }

            LParser.Model.InpxStatus o;
            switch(pp)
            {
                case 0:
                case 2:
                    o = LParser.Model.InpxStatus.Full;
                    break;
                // A working list can be saved and synced; sourceVersion takes folders from the mark rule.
                case 4:
                case 5:
                    o = LParser.Model.InpxStatus.working;
                    break;
                case 6:
                    o = LParser.Model.InpxStatus.sourceVersion;
                    break;
                default:
                    o = LParser.Model.InpxStatus.Search;
                    break;
            }
            // The fit books are collected for the chosen type and status, and the dialog gets the
            // save name and the "inpx" settings section.
            Inp w = new Inp();
            w.status = o;
            w.Items = p.getFit(type, o);
            w.inpType = type;
            w.saveName = p.saveInpFileName();
            w.setting = new SectionSetting(flib.setting.section("inpx"));
            
            w.ShowDialog();
        }

        /// <summary>
        /// Переключение платформы
        /// </summary>
        private void tabChanged(object sender, SelectionChangedEventArgs e)
        {
            // The search is queued on the dispatcher so it runs after the selection change has
            // been processed, rather than inside the event.
            Dispatcher.BeginInvoke(new Action(() => currentDataGrid = sys.FindVisualChild<DataGrid>(sender as FrameworkElement)), null);
        }
        /// <summary>
        /// Создание колонки
        /// </summary>
        private void createColunmEvent(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The column's properties are taken from the first DisplayStyleAttribute on the
            // property; without one the column stays as generated.
            DisplayStyleAttribute o = null;
            foreach (var d in (e.PropertyDescriptor as PropertyDescriptor).Attributes)
            {
                if (d is DisplayStyleAttribute)
                {
                    o = d as DisplayStyleAttribute;
                    break;
                }
            }

            if (o == null)
                return;
            if (o.IsHidden)
            {
                e.Cancel = true;
                return;
            }
            if (o.Header != null)
                e.Column.Header = o.Header;
            // A width of zero or less keeps the generated width.
            if (o.Width > 0)
                e.Column.Width = o.Width;
            if (o.SortPath != null)
                e.Column.SortMemberPath = o.SortPath;

            var col = e.Column as DataGridTextColumn;
            if (col != null)
            {
                // The default style is applied first, and center or right alignment then replaces
                // it.
                col.ElementStyle = this.FindResource("columnDefault") as Style;
                if (o.Align == HorizontalAlignment.Center) col.ElementStyle = this.FindResource("columnCenter") as Style;
                if (o.Align == HorizontalAlignment.Right) col.ElementStyle = this.FindResource("columnRigth") as Style;
                if (o.IsFormatInt)
                    col.Binding.StringFormat = "### ### ### ###";
            }

            var check = e.Column as DataGridCheckBoxColumn;
            // The IsFit checkbox column is swapped for a template column that uses the same
            // checkbox template in the header and the cells, so it keeps sorting by IsFit.
            if (check != null && (check.Binding as Binding).Path.Path == "IsFit")
            {
                var fit = new DataGridTemplateColumn();
                fit.SortMemberPath = "IsFit";
                fit.CanUserResize = false;
                fit.HeaderTemplate = this.FindResource("FitTemplateCheckbox") as DataTemplate;
                fit.CellTemplate = this.FindResource("FitTemplateCheckbox") as DataTemplate;
                e.Column = fit;
            }

            // This check runs after the IsFit swap, so a combobox attribute replaces any column
            // built above. Header, width and sort path are copied from the attribute as they
            // stand, because the generated column is discarded.
            if (o.IsComboBox)
            {
                var t = new DataGridTemplateColumn();
                t.CellTemplate = this.FindResource("comboboxCell") as DataTemplate;
                t.CellEditingTemplate = this.FindResource("comboboxCell") as DataTemplate;
                t.Header = o.Header;
                t.Width = o.Width;
                t.SortMemberPath = o.SortPath;
                e.Column = t;
            }
        }
        private void createColumnDone(object sender, EventArgs e)
        {
            // Layout values saved by Close are read back for every column that has a non-blank
            // sort path.
            SectionSetting sectionView = new SectionSetting(flib.setting.section("view"));
            foreach (var c in commonDG.Columns)
            {
                string s = c.SortMemberPath;
                if (!string.IsNullOrWhiteSpace(s))
                {
                    SectionSetting sectionPart = new SectionSetting(sectionView.section(s));
                    // An index that is out of range for the current columns throws, and the catch
                    // then keeps the column where it is.
                    try { c.DisplayIndex = sectionPart.getInt("index", c.DisplayIndex); }
                    catch { }
                    double w = sectionPart.getDoubleOrZero("width");
                    if (w > 0) c.Width = w;
                }
            }
        }
        /// <summary>
        /// Сортировка
        /// </summary>
        private void commonSort(object sender, DataGridSortingEventArgs e)
        {
            // This replaces the grid's own sorting, so only one column sorts at a time.
            var vw = System.Windows.Data.CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);
            vw.SortDescriptions.Clear();
            ListSortDirection d;
            var dd = e.Column.SortDirection;
            // The direction cycles: no arrow or descending gives ascending, and ascending gives
            // descending.
            if (!dd.HasValue) d = ListSortDirection.Ascending;
            else if(dd.Value == ListSortDirection.Ascending) d = ListSortDirection.Descending;
            else d = ListSortDirection.Ascending;
            vw.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, d));
            // BookId is the second key in the same direction, so rows with equal values keep a
            // fixed order.
            vw.SortDescriptions.Add(new SortDescription("BookId", d));

            // The column is remembered so applyFilter and cancelFilter can clear its arrow.
            currentSortColumn = e.Column;
            // Handled stops the DataGrid's built-in sort, so the arrow has to be set here by hand.
            e.Handled = true;
            e.Column.SortDirection = d;

        }
        /// <summary>
        /// Клавиши в полях ввода
        /// </summary>
        private void nextfocusKey(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next element below; other keys pass through.
            if (e.Key != Key.Return) return;
            (sender as FrameworkElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }
        private void clearfocusKey(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Moving focus to the apply button takes it off the text box, so a TextBox binding
            // that updates on lost focus pushes its text.
            applyfilterButton.Focus();
        }
        private void textboxFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The caret is placed past the end, and SelectAll is queued so it runs after the focus
            // event has finished.
            tb.CaretIndex = 1000;
            this.Dispatcher.BeginInvoke(new Action(() => { tb.SelectAll(); }), null);
        }
        private void markIdFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The book id range from the filter is copied into the mark fields. Any failure,
                // such as a null filter, is ignored and the fields keep their values.
                flib.Common.mark.folder.id1 = flib.Common.filter.bookidFilter.From.ToString();
                flib.Common.mark.folder.id2 = flib.Common.filter.bookidFilter.To.ToString();
            }
            catch { }
        }
        private void bookidDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int id;
            // Text that is not an integer is ignored, and so is an id that matches no book or a
            // null item list.
            if (!int.TryParse((sender as TextBox).Text, out id)) return;
            var f = flib.Common.Items?.FirstOrDefault(book => book.BookId == id);
            if (f == null) return;
            // The first book with that id is selected and scrolled into view.
            commonDG.SelectedItem = f;
            commonDG.ScrollIntoView(f);
        }
        private void helpClick(object sender, RoutedEventArgs e)
        {
            // Only one help window exists at a time: an open one is activated, and its Closed
            // handler clears the field so the next call opens a new window.
            if (help != null) { help.Activate(); return; }
            help = new Help();
            help.Closed += (c, a) => { help = null; };
            help.Show();
        }
        private void inpToolTip(object sender, ToolTipEventArgs e)
        {
            (sender as MenuItem).ToolTip = "Записать в файл " + flib.Common.saveInpFileName();
        }
        private void aboutClick(object sender, RoutedEventArgs e)
        {
            // The About dialog is modal and owned by the main window.
            About o = new About();
            o.Owner = Application.Current.MainWindow;
            o.ShowDialog();

        }
    }
}
