/*
 * Declares a tab item whose visibility the user can switch on and off and whose choice is
 * remembered between runs. Changing IsVisibling runs one callback that collapses or shows the tab,
 * saves the value to AppSettings under a key built from myType, and raises the bubbling
 * VisiblingChanged event. init reads that saved value back (or IsDefaultVisible when nothing is
 * stored), so myType and IsAlwaysVisible have to be set before init is called. A tab marked
 * IsAlwaysVisible ignores the saved value and refuses to be hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using SettingsStore;

namespace LightLib
{
    public class LibTabItem : TabItem
    {
        static LibTabItem()
        {
            // Registered with the name "myType". It only matters for the settings key, for example
            // dataType.none gives "LibraryTabsnoneVisible".
            myTypeProperty = DependencyProperty.Register("myType", typeof(dataType), typeof(LibTabItem), new PropertyMetadata(dataType.none));
            collectionProperty = DependencyProperty.Register("collection", typeof(LibCollection), typeof(LibTabItem), new PropertyMetadata(null));
            GroupProperty = DependencyProperty.Register("Group", typeof(string), typeof(LibTabItem), new PropertyMetadata(null));
            BookIdProperty = DependencyProperty.Register("BookId", typeof(string), typeof(LibTabItem), new PropertyMetadata(""));
            GroupIndexProperty = DependencyProperty.Register("GroupIndex", typeof(int), typeof(LibTabItem), new PropertyMetadata(-1));
            SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(LibTabItem), new PropertyMetadata(-1));
            // Starts at true, so a tab is shown until init or a binding changes it. Every real
            // change goes through OnIsVisiblingChanged, even before init.
            IsVisiblingProperty = DependencyProperty.Register("IsVisibling", typeof(bool), typeof(LibTabItem), new PropertyMetadata(true, OnIsVisiblingChanged));
            IsAlwaysVisibleProperty = DependencyProperty.Register("IsAlwaysVisible", typeof(bool), typeof(LibTabItem), new PropertyMetadata(false));
            IsDefaultVisibleProperty = DependencyProperty.Register("IsDefaultVisible", typeof(bool), typeof(LibTabItem), new PropertyMetadata(true));
            // Bubble routing lets a parent such as the tab control listen once for every tab
            // instead of wiring up each item.
            VisiblingChangedEvent =EventManager.RegisterRoutedEvent("VisiblingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LibTabItem));
            // Without this override WPF would use the plain TabItem style, and any theme style
            // keyed on LibTabItem would be ignored.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LibTabItem), new FrameworkPropertyMetadata(typeof(LibTabItem)));
        }

        private bool _isInit;

        public static readonly DependencyProperty myTypeProperty;

        public static readonly DependencyProperty collectionProperty;

        public static readonly DependencyProperty GroupProperty;

        public static readonly DependencyProperty BookIdProperty;

        public static readonly DependencyProperty GroupIndexProperty;

        public static readonly DependencyProperty SelectedIndexProperty;

        public static readonly DependencyProperty IsVisiblingProperty;

        public static readonly DependencyProperty IsAlwaysVisibleProperty;

        public static readonly DependencyProperty IsDefaultVisibleProperty;
        public static RoutedEvent VisiblingChangedEvent;
        private bool IsInit
        {
            get { return _isInit; }
            set { _isInit = value; }
        }

        /// <summary>
        /// Applies the saved visibility. With IsAlwaysVisible set it returns before reading
        /// settings, so the tab keeps its default of true.
        /// </summary>
        public void init()
        {
            IsInit = true;
            if (IsAlwaysVisible)
                return;
            // The lookup passes null as the fallback so that "nothing saved" can be told apart
            // from a saved false.
            bool? temp = AppSettings.ReadBool($"LibraryTabs{myType.ToString()}Visible", null);
            if (!temp.HasValue)
                temp = IsDefaultVisible;
            // If the loaded value equals the current value (true on a new tab), the property does
            // not change and no callback runs, so nothing is written back and no event is raised.
            IsVisibling = temp.Value;
        }

        /// <summary>
        /// Runs after IsVisibling has already changed. Because it has no IsInit check, any change,
        /// including one from markup or a binding, is persisted immediately.
        /// </summary>
        private void IsVisiblingChanged()
        {
            if (IsAlwaysVisible)
            {
                // Sets the value back to true. This causes one more callback, which takes this
                // branch again and stops, because the value no longer changes.
                IsVisibling = true;
            }
            else
            {
                Visibility = (IsVisibling ? Visibility.Visible : Visibility.Collapsed);
                // Uses the same key format as init, so a changed myType reads and writes a
                // different entry.
                AppSettings.SetValue($"LibraryTabs{myType.ToString()}Visible", IsVisibling);
                OnVisiblingChanged();
            }
        }

        public object DisplayMenuHeader => Header;

        public dataType myType
        {
            get { return (dataType)GetValue(myTypeProperty); }
            set { SetValue(myTypeProperty, value); }
        }

        public LibCollection collection
        {
            get { return (LibCollection)GetValue(collectionProperty); }
            set { SetValue(collectionProperty, value); }
        }

        public string Group
        {
            get { return (string)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        public string BookId
        {
            get { return (string)GetValue(BookIdProperty); }
            set { SetValue(BookIdProperty, value); }
        }

        public int GroupIndex
        {
            get { return (int)GetValue(GroupIndexProperty); }
            set { SetValue(GroupIndexProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool IsVisibling
        {
            get { return (bool)GetValue(IsVisiblingProperty); }
            set { SetValue(IsVisiblingProperty, value); }
        }

        /// <summary>
        /// The property is registered only for LibTabItem, so d is always this type here.
        /// </summary>
        private static void OnIsVisiblingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LibTabItem).IsVisiblingChanged();
        }

        /// <summary>
        /// An alias of IsVisibling, so a checkable item bound to IsChecked shows, hides and saves
        /// the tab in the same way.
        /// </summary>
        public bool IsChecked { get => IsVisibling; set => IsVisibling = value; }

        public bool IsAlwaysVisible
        {
            get { return (bool)GetValue(IsAlwaysVisibleProperty); }
            set { SetValue(IsAlwaysVisibleProperty, value); }
        }

        public bool IsDefaultVisible
        {
            get { return (bool)GetValue(IsDefaultVisibleProperty); }
            set { SetValue(IsDefaultVisibleProperty, value); }
        }
        public event RoutedEventHandler VisiblingChanged
        {
            add { AddHandler(VisiblingChangedEvent, value); }
            remove { RemoveHandler(VisiblingChangedEvent, value); }
        }
        void OnVisiblingChanged()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(LibTabItem.VisiblingChangedEvent, this);
            RaiseEvent(newEventArgs);
        }

        public LibTabItem()
        {
        }
    }
}
