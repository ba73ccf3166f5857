/*
 * Shows the entries of a SequencePriority in a grid so the user can reorder or remove them, then
 * writes the final order back as priorities. When the window loads, it copies seq.managerItems()
 * into Items, binds them to the grid and reselects rows whose nameitem matches currentSelected, so
 * seq must be set before the window loads. Both the keyboard handlers and the RelayCommands call
 * the same move and delete helpers. These act on the grid's selection and change Items, and every
 * change renumbers all rows from 1. OK or Enter clears the priority of deleted entries, numbers
 * the rest in display order, saves and closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LParser.Model;

namespace LParser.View
{
    /// <summary>
    /// SeqManager.xaml の相互作用ロジック
    /// </summary>
    public partial class SeqManager
    {
        /// <summary>
        /// Entries to preselect on load. Each one is matched by reference against a row's nameitem.
        /// </summary>
        internal IEnumerable<FSeqNameItem> currentSelected;

        internal SequencePriority seq { get; set; }

        public ObservableCollection<object> Items { get; set; }

        public SeqManager()
        {
            // The commands are created before InitializeComponent so they already exist while the
            // XAML is loaded.
            initCommand();
            InitializeComponent();

            // Space acts as a modifier: while it is held, the arrow keys move the selection
            // instead of the grid cursor, so those presses are marked handled.
            var IsSpaceDown = false;

            this.PreviewKeyDown += (s, e) =>
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        this.Close();
                        break;
                    case Key.Home:
                        top();
                        break;
                    case Key.End:
                        last();
                        break;
                    // Space only sets the flag and is not marked handled, so the grid still
                    // receives it.
                    case Key.Space:
                        IsSpaceDown = true;
                        break;
                    case Key.Left:
                        if (IsSpaceDown) top();
                        e.Handled = IsSpaceDown;
                        break;
                    case Key.Up:
                        if (IsSpaceDown) up();
                        e.Handled = IsSpaceDown;
                        break;
                    case Key.Right:
                        if (IsSpaceDown) last();
                        e.Handled = IsSpaceDown;
                        break;
                    case Key.Down:
                        if (IsSpaceDown) down();
                        e.Handled = IsSpaceDown;
                        break;
                    case Key.Delete:
                        delete();
                        break;
                    // Enter commits the same way as the OK button. It is marked handled so the
                    // grid does not also move to the next row.
                    case Key.Enter:
                        okClick(null, null);
                        e.Handled = true;
                        break;
                }
            };

            this.PreviewKeyUp += (s, e) =>
            {
                if (e.Key == Key.Space) IsSpaceDown = false;
            };

            this.Loaded += (c, e) =>
            {
                // Rebuilds Items from seq before the preselection below can look up rows in it.
                updateClick(null, null);
                if (currentSelected != null)
                {
                    foreach (var item in currentSelected)
                    {
                        dgrid.SelectedItems.Add(Items.FirstOrDefault(i => (i as SeqNameManagerItem).nameitem == item));
                    }
                    if (dgrid.SelectedItem != null)
                    {
                        dgrid.ScrollIntoView(dgrid.SelectedItem);
                    }
                }
            };
        }

        public RelayCommand firstCommand { get; set; }
        public RelayCommand upCommand { get; set; }
        public RelayCommand downCommand { get; set; }
        public RelayCommand lastCommand { get; set; }
        public RelayCommand deleteCommand { get; set; }

        private void initCommand()
        {
            firstCommand = new RelayCommand(top, () => HasSelected);
            upCommand = new RelayCommand(up, () => HasSelected);
            downCommand = new RelayCommand(down, () => HasSelected);
            lastCommand = new RelayCommand(last, () => HasSelected);
            deleteCommand = new RelayCommand(delete, () => HasSelected);
        }

        private void top()
        {
            while (shiftUp()) ;
        }

        /// <summary>
        /// Moves each selected row up by one unless it is already first or the row above is also
        /// selected. Returns whether anything moved, and top repeats it until nothing does.
        /// Example: rows A,B,C,D with C and D selected, enumerated as C then D: C moves above B,
        /// giving A,C,B,D, then D moves above B, giving A,C,D,B.
        /// </summary>
        private bool shiftUp()
        {
            var count = 0;
            var en = dgrid.SelectedItems.GetEnumerator();
            while (en.MoveNext())
            {
                var item = en.Current;
                var index = Items.IndexOf(item);
                var target = index > 0 ? Items[index - 1] : null;
                if (target == null) continue;
                if (IsSelected(target)) continue;
                Items.Move(index, index - 1);
                count += 1;

                (item as SeqNameManagerItem).IsIndexChanged = true;
                // The flag is raised now and cleared on a later dispatcher pass, so it is true
                // only briefly after the move.
                Dispatcher.BeginInvoke(new Action(() => (item as SeqNameManagerItem).IsIndexChanged = false), null);
            }
            return count > 0;
        }

        private void up()
        {
            shiftUp();
        }

        private bool shiftDown()
        {
            var count = 0;
            // Walks the selection in reverse so that shiftDown mirrors shiftUp. The bottom row has
            // no target and stays put.
            var en = dgrid.SelectedItems.OfType<object>().Reverse().GetEnumerator();
            while (en.MoveNext())
            {
                var item = en.Current;
                var index = Items.IndexOf(item);
                var target = index < Items.Count - 1 ? Items[index + 1] : null;
                if (target == null) continue;
                if (IsSelected(target)) continue;
                Items.Move(index, index + 1);
                count += 1;

                (item as SeqNameManagerItem).IsIndexChanged = true;
                Dispatcher.BeginInvoke(new Action(() => (item as SeqNameManagerItem).IsIndexChanged = false), null);
            }
            return count > 0;
        }

        private void down()
        {
            shiftDown();
        }

        private void last()
        {
            while (shiftDown()) ;
        }

        private bool HasSelected
        {
            get
            {
                // CanExecute can be queried before InitializeComponent has created the grid.
                if (dgrid == null) return false;
                return dgrid.SelectedItems.Count > 0;
            }
        }
        private bool IsSelected(object item)
        {
            return item != null && dgrid.SelectedItems.Contains(item);
        }

        private void delete()
        {
            try
            {
                // The selection is copied first because removing rows from Items changes
                // SelectedItems while it is being read.
                var items = dgrid.SelectedItems.OfType<object>().ToArray();
                if (items != null)
                {
                    for (var i = 0; i < items.Length; i++)
                    {
                        var item = items[i];
                        Items.Remove(item);
                    }
                }
            }
            catch (Exception) { }
        }

        private void updateClick(object sender, RoutedEventArgs e)
        {
            // A new collection is built on each call, so the change handler is attached to that
            // new instance.
            Items = new ObservableCollection<object>(seq.managerItems());
            dgrid.ItemsSource = Items;

            Items.CollectionChanged += Items_CollectionChanged;
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the displayed index 1-based and in step with the current order after every
            // add, move or remove.
            for (var c = 0; c < Items.Count; c++)
            {
                (Items[c] as SeqNameManagerItem).index = c + 1;
            }

            // Deferred so the grid has processed the collection change before the selected row is
            // scrolled into view and focused.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (dgrid.SelectedItem != null)
                {
                    dgrid.ScrollIntoView(dgrid.SelectedItem);
                    sys.SetFocusRowItem(dgrid, dgrid.SelectedItem);
                }
            }), null);
        }

        private void okClick(object sender, RoutedEventArgs e)
        {
            var newlist = Items.Cast<SeqNameManagerItem>().Select(i => i.nameitem).ToList();

            // Entries still in seq.priorityList but no longer shown were deleted in this window.
            // Their Priority is reset to 0 and they are dropped from the list.
            var removeList = seq.priorityList.Except(newlist).ToList();
            foreach (var item in removeList)
            {
                try
                {
                    item.Priority = 0;
                    seq.priorityList.Remove(item);
                }
                catch (Exception) { }
            }

            // Priority follows display order. Example: with rows X,Y,Z, X gets 1, Y gets 2 and Z
            // gets 3.
            for (var i = 0; i < newlist.Count; i++)
            {
                newlist[i].Priority = i + 1;
            }

            seq.Save();
            this.Close();
        }
    }
}
