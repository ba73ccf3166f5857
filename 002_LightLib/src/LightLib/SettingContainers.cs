/*
 * Keeps an ordered, observable list of setting items that a data grid shows, with add and delete
 * buttons, a details pane filled from the selected item, drag-to-reorder rows and Return-key cell
 * editing. The base control owns the list, the selection handling and the drag state. Subclasses
 * supply labels on Loaded and the open and delete behaviour through virtual hooks, which the
 * button handlers call before refreshing the column width. The INPX subclass builds items from
 * captions, lets the user pick an .inpx or .zip file and remembers its folder in the app settings.
 * Items are disposed whenever they leave the list or are rejected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using GridHelpers;
using SettingsStore;

namespace LightLib
{
    public partial class SettingContainerBase : UserControl
    {
        #region Fields (3) 

        
        /// <summary>
        /// The grid's rows; the order matters because dragging reorders it and getItems returns
        /// captions in this order.
        /// </summary>
        public ObservableCollection<SettingItemBase> Items { get; set; }

        /// <summary>
        /// Mirrors the selected item's DetailsItems; it is null while no item is selected.
        /// </summary>
        public static readonly DependencyProperty DetailsItemsProperty =
            DependencyProperty.Register("DetailsItems", typeof(ObservableCollection<object>), typeof(SettingContainerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register("InfoText", typeof(string), typeof(SettingContainerBase), new PropertyMetadata(null));
        #endregion Fields 

        #region Constructors (1) 

        public SettingContainerBase()
        {
            // Items is assigned before InitializeComponent, so it is already non-null while the
            // markup's components are created.
            Items = new ObservableCollection<SettingItemBase>();
            
            InitializeComponent();

            Loaded += _Loaded;
        }

        #endregion Constructors 

        #region Methods 

        /// <summary>
        /// The base version disposes and removes every current item and ignores captions; overrides
        /// call it first and then add their own items.
        /// </summary>
        public virtual void init(IEnumerable<string> captions)
        {
            foreach (var item in Items)
                item.dispose();
            Items.Clear();
        }

        /// <summary>
        /// Returns captions in display order, or an empty list when there are no items.
        /// </summary>
        public List<string> getItems()
        {
            return Items.Select(item => item.Caption).ToList();
        }

        protected virtual void _Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Only the first removed and the first added item are used. Details are cleared when an
        /// item is deselected and then replaced by the newly selected item's, so a selection that
        /// moves to nothing leaves the pane empty.
        /// </summary>
        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            delBut.IsEnabled = (datagrid.SelectedItem != null);
            
            SettingItemBase prev = null;
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                prev = e.RemovedItems[0] as SettingItemBase;
            }

            if (prev != null)
            {
                DetailsItems = null;
                InfoText = null;
            }

            SettingItemBase cur = null;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                cur = e.AddedItems[0] as SettingItemBase;
            }

            if (cur != null)
            {
                DetailsItems = cur.DetailsItems;
                InfoText = cur.InfoText;
            }
        }
        
        protected void addItem(SettingItemBase item)
        {
            // Captions are compared ignoring case, so adding the same path with different casing
            // selects the existing entry instead of adding a duplicate, and the new item is disposed.
            var existing = Items.FirstOrDefault(it => String.Compare(it.Caption, item.Caption, true)==0);
            if (existing == null)
                Items.Add(item);
            else
                item.dispose();
            // Selecting the existing entry or the new one shows the user which row the add ended
            // on.
            datagrid.SelectedItem = existing ?? item;
        }

        protected void removeItem(SettingItemBase item)
        {
            // The index is taken before removal so that the selection stays at the same position.
            // For example, removing index 2 of three items leaves two, and because 2 >= 2 index 1
            // (the new last row) is selected. An emptied list gets no selection. The item is
            // disposed only after it has left the list.
            var ind = Items.IndexOf(item);
            Items.Remove(item);
            if (Items.Count > 0)
                datagrid.SelectedIndex = (ind >= Items.Count ? ind - 1 : ind);
            item.dispose();
        }

        protected void openClick(object sender, RoutedEventArgs e)
        {
            open();
            resetwidth();
        }

        
        private void delBut_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem may be null here, so delete overrides must accept null.
            delete(datagrid.SelectedItem as SettingItemBase);
            resetwidth();
        }

        protected virtual void open()
        {
        }

        protected virtual void delete(SettingItemBase item)
        {
        }

        protected void resetwidth()
        {
            // Going through zero before Auto makes the column size to its current content again
            // instead of keeping a width that grew for a longer caption.
            inpxColumn.Width = new DataGridLength(0);
            inpxColumn.Width = DataGridLength.Auto;
        }
        public ObservableCollection<object> DetailsItems
        {
            get { return (ObservableCollection<object>)GetValue(DetailsItemsProperty); }
            set { SetValue(DetailsItemsProperty, value); }
        }

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }


        #endregion Methods 


        /// <summary>
        /// The row pressed at drag start and its data; DragEnter compares against startRow.
        /// </summary>
        object startObject = null;
        DataGridRow startRow = null;
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its row, so presses outside a row start no
            // drag. The row is selected before DoDragDrop, and exceptions are swallowed, so a
            // failed drag changes only the selection.
            DataGridRow row = DataGridHelper.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row != null && Items.Count > 0)
            {
                try
                {
                    startObject = row.DataContext;
                    startRow = row;

                    datagrid.SelectedItem = startObject;

                    DragDrop.DoDragDrop(row, row.DataContext, DragDropEffects.Move);
                }
                catch (Exception)
                {
                }
            }
        }

        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the drag start on mouse up and on leaving the grid means a later DragEnter
            // without a fresh press moves nothing.
            startObject = null;
            startRow = null;
        }

        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            // Moving from one row to the next raises DragLeave too, bubbling up from the row left;
            // the drag start is dropped only once the pointer has left the grid.
            if (new Rect(datagrid.RenderSize).Contains(e.GetPosition(datagrid)))
                return;
            startObject = null;
            startRow = null;
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            // Each time the drag enters a different row, the dragged item moves to that row's
            // index. For example, dragging item A at index 0 onto the row at index 2 of A, B, C
            // gives B, C, A. The range check skips rows whose data is not found in Items (IndexOf
            // gives -1).
            DataGridRow row = DataGridHelper.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row == null || startRow == null)
                return;
            if (startRow == row)
                return;

            int indTarget = Items.IndexOf(row.DataContext as SettingItemBase);
            int indSrc = Items.IndexOf(startRow.DataContext as SettingItemBase);

            if (indTarget >= 0 && indTarget < Items.Count && indSrc >= 0 && indSrc < Items.Count)
            {
                Items.Move(indSrc, indTarget);
            }
        }

        private void datagrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            datagrid.BeginEdit(DataGridEditingUnit.Cell, false);
        }

        /// <summary>
        /// Set when an edit begins and cleared by the next Return, so Return acts differently
        /// depending on whether an edit has started since the last Return.
        /// </summary>
        bool isNotFirst = false;
        bool isNotFirst_
        {
            get { return isNotFirst; }
            set { isNotFirst = value; }
        }
        private void datagrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            isNotFirst_ = true;
        }

        private void datagrid_KeyDown(object sender, KeyEventArgs e)
        {
            // With the flag set, Return calls BeginEdit with true and clears the flag. Otherwise
            // it calls BeginEdit with false and marks the key handled, so the grid's own Return
            // handling does not run.
            if (e.Key == Key.Return)
            {
                if (isNotFirst_)
                {
                    datagrid.BeginEdit(DataGridEditingUnit.Cell, true);
                    isNotFirst_ = false;
                }
                else
                {
                    datagrid.BeginEdit(DataGridEditingUnit.Cell, false);
                    e.Handled = true;
                }
            }
        }
    }

    public class SettingContainerInpx:SettingContainerBase
    {
        /// <summary>
        /// Texts are set on Loaded, when the named elements from the markup exist.
        /// </summary>
        protected override void _Loaded(object sender, RoutedEventArgs e)
        {
            Label.Text = "INPX";
            openBut.Content = "Добавить";
            hiddenBut.Content = "...";

            base._Loaded(sender, e);
        }

        /// <summary>
        /// Every caption becomes an item with no duplicate or IsOk check, unlike open; null
        /// captions leave the list empty.
        /// </summary>
        public override void init(IEnumerable<string> captions)
        {
            base.init(captions);

            if (captions == null)
                return;

            foreach (var item in captions)
            {
                var newitem = new SettingItemInpx(item);
                Items.Add(newitem);
            }
        }

        protected override void open()
        {
            var item = datagrid.SelectedItem as SettingItemBase;
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.DefaultExt = "*.inpx";
                ofd.Filter = "INPX|*.inpx|ZIP|*.zip";
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;

                try
                {
                    // The starting folder is the stored setting when no row is selected, otherwise
                    // the selected item's folder; a bad path only leaves the dialog at its
                    // default.
                    string dir = item == null ? AppSettings.GetValue("Flibusta") : Path.GetDirectoryName(item.Caption);
                    if (Directory.Exists(dir))
                        ofd.InitialDirectory = dir;
                }
                catch { }

                var res = ofd.ShowDialog();
                if (res.HasValue && res.Value)
                {
                    // The folder is stored before the file is checked, so even a rejected file's
                    // folder is offered next time.
                    AppSettings.SetValue("Flibusta", Path.GetDirectoryName(ofd.FileName));
                    var newitem = new SettingItemInpx(ofd.FileName);
                    // Valid items go through addItem, which handles case-insensitive duplicates;
                    // invalid ones are disposed after the message.
                    if (newitem.IsOk)
                        addItem(newitem);
                    else
                    {
                        MessageBox.Show(newitem.Caption + " не имеет подходящего формата.", "Ошибка");
                        newitem.dispose();
                        newitem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or from item creation ends up as a message box
                // instead of propagating.
                MessageBox.Show("Ошибка при добавлении нового источника:\n" + ex.Message, "Ошибка");
            }
        }

        protected override void delete(SettingItemBase item)
        {
            if (item == null)
                return;

            // The item is removed only when the user answers Yes.
            if (MessageBox.Show("Удалить " + item.Caption, "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                removeItem(item);
            }
        }
    }

}
