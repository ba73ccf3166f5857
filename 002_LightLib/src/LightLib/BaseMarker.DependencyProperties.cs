/*
 * Holds the marker control's bindable state (caption, status, item brushes, items, menus, flags)
 * and its mouse and visibility handlers. A Status change goes through the property-changed
 * callback into UpdateStatus, which fills ItemBkg and ItemFrg from the markerSelected and
 * markerActive resources. Hovering the caption grid sets the underline's fill and leaving clears
 * it, a right-click opens PopupMenu when it has entries, and the caption button raises the
 * bubbling MarkerClick event with the marker as its source. When the listbox shows or hides, its
 * background is matched to a background set locally on the caption grid.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LightLib
{
    public partial class BaseMarker : UserControl
    {
        /// <summary>
        /// Shown in the caption TextBlock through an ElementName binding.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
                DependencyProperty.Register("Caption", typeof(string), typeof(BaseMarker), new PropertyMetadata());

        /// <summary>
        /// Registered with empty metadata, so Caption is null until something sets it.
        /// </summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        #region Marker Status
        /// <summary>
        /// The default is none, and WPF calls the changed callback only when the value actually
        /// changes. So assigning none to a fresh marker never runs UpdateStatus.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(MarkerStatus), typeof(BaseMarker),
                 new PropertyMetadata(MarkerStatus.none, BaseMarker_StatusChanged));

        public MarkerStatus Status
        {
            get { return (MarkerStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// Every Status change recolours items at once through UpdateStatus.
        /// </summary>
        private static void BaseMarker_StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered with owner type BaseMarker, so d is this control or a
            // subclass of it.
            var m = d as BaseMarker;
            m.UpdateStatus();
        }

        /// <summary>
        /// Status none keeps the selected foreground but uses a transparent background. Statuses
        /// not listed here keep the current brushes.
        /// </summary>
        private void UpdateStatus()
        {
            // FindResource searches up the element tree and then the application resources, and
            // throws if a key is missing. All three brush keys must therefore be reachable from
            // this control.
            switch (Status)
            {
                case MarkerStatus.none:
                    // With status none the item area shows whatever lies behind it, while the text
                    // keeps the selected colour.
                    ItemBkg = Brushes.Transparent;
                    ItemFrg = this.FindResource("markerSelectedFrg") as Brush;
                    break;
                case MarkerStatus.selected:
                    ItemBkg = this.FindResource("markerSelectedBkg") as Brush;
                    ItemFrg = this.FindResource("markerSelectedFrg") as Brush;
                    break;
                case MarkerStatus.active:
                    ItemBkg = this.FindResource("markerActiveBkg") as Brush;
                    ItemFrg = this.FindResource("markerActiveFrg") as Brush;
                    break;
            }
        }

        #endregion

        #region Markers

        /// <summary>
        /// Without a default, lbox is null until the constructor assigns the listbox.
        /// </summary>
        public static readonly DependencyProperty lboxProperty =
                DependencyProperty.Register("lbox", typeof(ListBox), typeof(BaseMarker), new PropertyMetadata());

        /// <summary>
        /// Set in the constructor to the XAML listbox; the rest of the class goes through this
        /// property.
        /// </summary>
        public ListBox lbox
        {
            get { return (ListBox)GetValue(lboxProperty); }
            set { SetValue(lboxProperty, value); }
        }

        #endregion

        #region class メンバー
        /// <summary>
        /// No changed callback is attached, so replacing the collection triggers nothing in this
        /// class; bindings only see the new collection.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ObservableCollection<BaseData>), typeof(BaseMarker), new PropertyMetadata());

        public ObservableCollection<BaseData> Items
        {
            get { return (ObservableCollection<BaseData>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// ItemBkg and ItemFrg have no default and are written only by UpdateStatus. They stay null
        /// until Status first changes, for example from none to selected.
        /// </summary>
        public static readonly DependencyProperty ItemBkgProperty =
            DependencyProperty.Register("ItemBkg", typeof(Brush), typeof(BaseMarker), new PropertyMetadata());

        public Brush ItemBkg
        {
            get { return (Brush)GetValue(ItemBkgProperty); }
            set { SetValue(ItemBkgProperty, value); }
        }

        public static readonly DependencyProperty ItemFrgProperty =
            DependencyProperty.Register("ItemFrg", typeof(Brush), typeof(BaseMarker), new PropertyMetadata());

        public Brush ItemFrg
        {
            get { return (Brush)GetValue(ItemFrgProperty); }
            set { SetValue(ItemFrgProperty, value); }
        }

        /// <summary>
        /// Nothing in this file reads MenuList; it is only a bindable store.
        /// </summary>
        public static readonly DependencyProperty MenuListProperty =
            DependencyProperty.Register("MenuList", typeof(ObservableCollection<Object>), typeof(BaseMarker), new PropertyMetadata());

        public ObservableCollection<Object> MenuList
        {
            get { return (ObservableCollection<Object>)GetValue(MenuListProperty); }
            set { SetValue(MenuListProperty, value); }
        }
        #endregion

        #region PopupMenu
        public static readonly DependencyProperty PopupMenuProperty =
                DependencyProperty.Register("PopupMenu", typeof(ContextMenu), typeof(BaseMarker), new PropertyMetadata());

        public ContextMenu PopupMenu
        {
            get { return (ContextMenu)GetValue(PopupMenuProperty); }
            set { SetValue(PopupMenuProperty, value); }
        }

        /// <summary>
        /// The menu opens only when it has entries; otherwise the right-click passes on to parent
        /// elements.
        /// </summary>
        void mainGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PopupMenu must already be set when a right-click arrives, since its Items are read
            // without a null check.
            if (PopupMenu.Items.Count > 0)
            {
                // Marking the event handled stops the bubbling, so ancestors do not react to the
                // same right-click.
                e.Handled = true;
                PopupMenu.IsOpen = true;
            }
        }
        #endregion

        #region Source Management
        /// <summary>
        /// Defaults to true; nothing in this file reads or writes it.
        /// </summary>
        public static readonly DependencyProperty IsSourceLoadedProperty =
                DependencyProperty.Register("IsSourceLoaded", typeof(bool), typeof(BaseMarker), new PropertyMetadata(true));

        public bool IsSourceLoaded
        {
            get { return (bool)GetValue(IsSourceLoadedProperty); }
            set { SetValue(IsSourceLoadedProperty, value); }
        }
        #endregion

        #region Marker Visibility

        /// <summary>
        /// Defaults to true, so a new marker counts as visible until something sets this to false.
        /// </summary>
        public static readonly DependencyProperty IsMarkerVisibleProperty =
                DependencyProperty.Register("IsMarkerVisible", typeof(bool), typeof(BaseMarker), new PropertyMetadata(true));

        public bool IsMarkerVisible
        {
            get { return (bool)GetValue(IsMarkerVisibleProperty); }
            set { SetValue(IsMarkerVisibleProperty, value); }
        }
        #endregion

        #region Marker Event
        // Define the MarkerClick event
        public static RoutedEvent MarkerClickEvent =
            EventManager.RegisterRoutedEvent("MarkerClick", RoutingStrategy.Bubble,
              typeof(RoutedEventHandler), typeof(BaseMarker));

        // Provide CLR accessors for the event
        public event RoutedEventHandler MarkerClick
        {
            // The CLR event forwards to WPF's handler store, so XAML and code subscriptions share
            // the same routed-event list.
            add { AddHandler(MarkerClickEvent, value); }
            remove { RemoveHandler(MarkerClickEvent, value); }
        }
        /// <summary>
        /// The caption Button's Click raises the bubbling MarkerClick event.
        /// </summary>
        void CaptionButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing this as the source makes e.Source the marker rather than the inner button. A
            // handler higher up can then tell which marker was clicked.
            RaiseEvent(new RoutedEventArgs(BaseMarker.MarkerClickEvent, this));
        }

        private void CaptionGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The underline on hover uses the same brush as the selected foreground.
            underlineRect.SetValue(Rectangle.FillProperty, this.FindResource("markerSelectedFrg") as Brush);
        }

        private void CaptionGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Setting a local null, unlike ClearValue, also overrides any Fill coming from a
            // style, so the underline stays empty until the next hover.
            underlineRect.SetValue(Rectangle.FillProperty, null);
        }

        #endregion

        #region CaptionSize
        /// <summary>
        /// Returns 0 until the caption has been laid out.
        /// </summary>
        public double CaptionSize
        {
            // ActualHeight follows layout, so the value changes whenever the caption grid is
            // re-measured.
            get { return CaptionGrid.ActualHeight; }
        }
        #endregion Caption Height

        /// <summary>
        /// When the list becomes visible or hidden, it copies the caption background only if that
        /// background was set locally; otherwise it clears its own, so both follow styles together.
        /// </summary>
        private void listbox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // BaseValueSource tells where the effective background came from: Local means it was
            // set directly on the element, in code or as a XAML attribute, rather than by a style
            // or inheritance.
            var val = DependencyPropertyHelper.GetValueSource(CaptionGrid, Grid.BackgroundProperty);
            switch (val.BaseValueSource)
            {
                case BaseValueSource.Local:
                    // Copies the same Brush instance, so both elements show an identical
                    // background.
                    listbox.Background = CaptionGrid.Background;
                    break;
                default:
                    listbox.ClearValue(Grid.BackgroundProperty);
                    break;

            }
        }

        private void listbox_KeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
