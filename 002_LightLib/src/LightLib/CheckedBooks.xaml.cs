/*
 * Shows checked books grouped under author headers, driven by message-bus traffic. Checked
 * messages add or remove books in checkedBooksCollection; each change fades the control in or out
 * and, unless a BeginUpdate/EndUpdate batch is open, rebuilds ItemsList sorted and numbered.
 * Selection elsewhere is mirrored into the list while the control is hidden, and selection or
 * Enter in the list is sent out as selected or ReadSelected messages; localchange stops the two
 * directions echoing each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using SettingsStore;
using MessageBus;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace LightLib
{
    public partial class CheckedBooks : UserControl, ILinker
    {
        /// <summary>
        /// Flat list the list box shows: each CheckedAuthorItem followed by its books; AffectItems
        /// replaces it wholesale rather than mutating it, so the binding sees a new value.
        /// </summary>
        public static readonly DependencyProperty ItemsListProperty =
            DependencyProperty.Register("ItemsList", typeof(List<BaseItem>),
            typeof(CheckedBooks), new PropertyMetadata(null));
        public List<BaseItem> ItemsList
        {
            get { return (List<BaseItem>)GetValue(ItemsListProperty); }
            set { SetValue(ItemsListProperty, value); }
        }

        public ObservableCollection<BookItem> checkedBooksCollection { get; set; }

        /// <summary>
        /// Depth of nested BeginUpdate messages; AffectItems does nothing while it is above zero,
        /// so a batch of Checked messages causes one rebuild at the final EndUpdate. Reset to zero
        /// when a null book clears the collection.
        /// </summary>
        int updating;

        /// <summary>
        /// Current data source fetched when the control is hidden; decides whether the
        /// remove-from-favorites menu shows and whether Delete unchecks a book.
        /// </summary>
        BaseData baseData;

        /// <summary>
        /// Set while selection is changed from code so Lbox_SelectionChanged does not send the
        /// change back out as a new selected message.
        /// </summary>
        bool localchange;

        public CheckedBooks()
        {
            MessageRouter.Register(this);

            checkedBooksCollection = new ObservableCollection<BookItem>();

            checkedBooksCollection.CollectionChanged += CheckedBooksCollection_CollectionChanged;

            InitializeComponent();

            convertMenu.ItemsSource = AppSettings.GetConverterCache();

            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object a, DependencyPropertyChangedEventArgs b)
        {

            // Refreshes only when the control becomes hidden, so the menu state is ready for the
            // next time it is shown.
            if (IsVisible)
                return;
            baseData = MessageRouter.SendMessage(actType.Request,
                    dataType.currentData) as BaseData;
            if (baseData is FavoriteData)
            {
                removeMenu.Visibility = Visibility.Visible;
                removeMenu.Header = string.Format(DataTemplateClass.Properties.TemplateDeleteFromFavorites,
                    baseData.Caption);
            }
            else
                removeMenu.Visibility = Visibility.Collapsed;
        }

        private void CheckedBooksCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Empty: fade out over 300 ms and collapse only if still empty when the fade ends, so
            // a book checked mid-fade stays visible. The return skips AffectItems, leaving the old
            // items shown while fading.
            if (checkedBooksCollection.Count == 0)
            {
                DoubleAnimation animation = new DoubleAnimation(this.Opacity, 0,
                       new Duration(TimeSpan.FromMilliseconds(300)));
                animation.Completed += (s, ea) =>
                {
                    if (checkedBooksCollection.Count == 0)
                        this.Visibility = Visibility.Collapsed;
                };
                this.BeginAnimation(OpacityProperty, animation);

                return;
            }
            else if (this.Opacity == 0)
            {
                // Opacity is at least 0.1 from here on, so further changes during the fade-in skip
                // this branch instead of restarting it.
                Opacity = 0.1d;
                DoubleAnimation animation = new DoubleAnimation(this.Opacity, 1,
                    new Duration(TimeSpan.FromMilliseconds(300)));
                this.BeginAnimation(OpacityProperty, animation);

                CommandManager.InvalidateRequerySuggested();
                this.Visibility = Visibility.Visible;
            }

            AffectItems();
        }

        private void SelectBook(BaseItem item)
        {
            if (item != null)
            {
                // Finds the list entry for item: the CheckedAuthorItem wrapping it or the item
                // itself; since && binds tighter than ||, the test reads (wrapper with that
                // source) or (same object).
                BaseItem citem = ItemsList?.FirstOrDefault(c => c is CheckedAuthorItem &&
                (c as CheckedAuthorItem).GetSource() == item || c == item);
                lbox.ScrollIntoView(citem);

                // When hidden, selection is set directly with localchange raised so no selected
                // message is echoed; when visible, only the current selection's container is
                // brought into view after layout via the dispatcher.
                if (!lbox.IsVisible)
                {
                    localchange = true;
                    lbox.SelectedItem = citem;
                    localchange = false;

                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ListBoxItem cntr = lbox.ItemContainerGenerator.ContainerFromItem(lbox.SelectedItem) as ListBoxItem;
                        if (cntr == null)
                            return;
                        cntr.BringIntoView();
                    }), null);

                }
            }
        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.selected:
                    if (msg.data == dataType.BaseItem && IsVisible == false)
                    {
                        BaseItem selitem = msg.param as BaseItem;
                        SelectBook(selitem);
                    }
                    return;
                case actType.Checked:
                    switch (msg.data)
                    {
                        case dataType.Book:
                            BookItem book = msg.param as BookItem;
                            // A null book means clear all checks, which also drops any open update
                            // batch.
                            if(book == null)
                            {
                                checkedBooksCollection.Clear();
                                updating = 0;
                            }
                            else if (book.IsChecked.Value)
                                checkedBooksCollection.Add(book);
                            else
                                checkedBooksCollection.Remove(book);
                            BaseItem selecteditem = MessageRouter.SendMessage(actType.Request, dataType.BaseItem) as BaseItem;
                            SelectBook(selecteditem);
                            return;
                        case dataType.BeginUpdate:
                            updating++;
                            return;
                        case dataType.EndUpdate:
                            updating--;
                            if (updating == 0)
                                AffectItems();
                            return;
                    }
                    break;
                case actType.KeyPress:
                    // Escape clears all checks through the ClearChecked command resource, marking
                    // the message handled only if the command could run.
                    if ((Key)msg.param == Key.Escape && checkedBooksCollection.Count > 0)
                    {
                        LinkCommand c = this.FindResource("ClearChecked") as LinkCommand;
                        if (!c.CanExecute(null))
                            return;
                        c.Execute(null);
                        msg.Handled = true;
                        return;
                    }
                    break;
                case actType.properties:
                    if (msg.action == actType.properties && msg.data == dataType.PropBackground)
                    {
                        Brush brush = msg.param as Brush;
                        if (brush == null)
                        {
                            lbox.ClearValue(Control.BackgroundProperty);
                            countBox.ClearValue(Control.BackgroundProperty);
                        }
                        else
                        {
                            lbox.Background = countBox.Background = brush;
                        }
                    }
                    break;
            }
        }

        void AffectItems()
        {
            if (updating > 0)
                return;
            List<BaseItem> itemsList = new List<BaseItem>();
            List<BaseItem> authorsList = new List<BaseItem>();

            // Groups books by first owner author name; each new group wraps the book's author
            // item. Example: books by B, A, B give groups B and A, which the sort below turns into
            // A, B.
            foreach (BookItem book in checkedBooksCollection)
            {
                BaseItem author = authorsList.Find(a => a.Header == book.ownerAuthor[0]);
                if (author == null)
                {
                    author = new CheckedAuthorItem(book.GetAuthorItem());
                    authorsList.Add(author);
                }
                author.childrenList.Add(book);
            }

            authorsList.Sort(CompareByHeader);

            // Numbers books 1..n in display order across all groups: with A holding two books and
            // B one, A's books get 1 and 2 and B's gets 3.
            int num = 1;
            foreach (BaseItem author in authorsList)
            {
                itemsList.Add(author);
                author.childrenList.Sort(CompareByHeader);
                foreach (BaseItem book in author.childrenList)
                {
                    itemsList.Add(book);
                    (book as BookItem).Number = num++;
                }
            }

            ItemsList = itemsList;
            countBox.Text = string.Format(UiTemplatesClass.Properties.CheckedCountTemplate, 
                checkedBooksCollection.Count);
        }

        internal static int CompareByHeader(BaseItem a, BaseItem b)
        {
            return string.Compare(a.Header, b.Header, true);
        }

        private void Lbox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Ignores selection changes made by code; the flag is cleared by a posted callback, so
            // changes raised during this handler or in the same dispatcher pass are ignored too.
            if (localchange)
                return;
            localchange = true;
            object selected = lbox.SelectedItem;
            if (e.RoutedEvent == Selector.SelectionChangedEvent && lbox.IsVisible)
            {
                MessageRouter.SendMessage(actType.selected, dataType.LibCollection, selected);

                // Focus is set through two nested posts: the first refocuses the list and finds
                // the selected item's container, the second gives that container keyboard focus.
                AppSettings.UiContext.Post(delegate
                {
                    lbox.Focus();
                    IInputElement item = lbox.ItemContainerGenerator.ContainerFromItem(lbox.SelectedItem) as IInputElement;
                    AppSettings.UiContext.Post(delegate
                    {
                        lbox.Focus();
                        Keyboard.Focus(item);
                    }, null);
                }, null);
            }

            // Double-click, or Enter routed here from Lbox_KeyDown, opens the selected book;
            // author headers are ignored.
            if (e.RoutedEvent == Control.MouseDoubleClickEvent && selected is BookItem)
            {
                MessageRouter.SendMessage(actType.Execute, dataType.ReadSelected, selected);
            }

            AppSettings.UiContext.Post(delegate 
            {
                localchange = false;
            }, null);

        }

        private void Lbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Lbox_SelectionChanged(sender, new RoutedEventArgs(Control.MouseDoubleClickEvent));
            }
            // Back, Space, and Delete (except inside favorites) uncheck the selected book or every
            // book under a selected author.
            if (e.Key == Key.Back || e.Key == Key.Space || (e.Key == Key.Delete && !(baseData is FavoriteData)))
            {
                BaseItem item = lbox.SelectedItem as BaseItem;
                int index = lbox.SelectedIndex;

                if(item is BookItem)
                    item.IsChecked = false;

                if(item is CheckedAuthorItem)
                    foreach(BaseItem book in item.childrenList)
                        (book as BookItem).IsChecked = false;

                AppSettings.GetChangedCallback().Invoke();

                if (checkedBooksCollection.Count > 0)
                {
                    // Keeps the cursor at the same position, clamped to the last row when the list
                    // got shorter; index 5 in a list now holding 4 rows selects row 3.
                    lbox.SelectedIndex = index >= lbox.Items.Count ? lbox.Items.Count - 1 : index;
                    lbox.ScrollIntoView(lbox.SelectedItem);

                    ListBoxItem cntr = lbox.ItemContainerGenerator.ContainerFromItem(lbox.SelectedItem) as ListBoxItem;

                    if(cntr != null)
                        cntr.BringIntoView();
                }
            }
        }
    }
}
