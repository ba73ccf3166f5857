/*
 * A list-box user control that shows a collection of BaseData entries, keeps one of them selected,
 * and exchanges messages with other parts of the program through MessageRouter. Each selection
 * change saves the selected ID under configName (except in a FilterMarker), highlights the entry
 * and broadcasts a selectedMarker message unless IsSelectionMode is set. Router messages can
 * restore a selection from history or change the background. Dragging an entry reorders Items in
 * place, and every change to Items rebuilds the command lists sent to the menu and to the popup.
 * Subclasses supply behaviour through the virtual members, such as initMarkers and getCommandList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using FilterMarkers;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    /// <summary>
    /// BaseMarker.xaml の相互作用ロジック
    /// </summary>
    public partial class BaseMarker : UserControl, ILinker
    {
        #region property
        /// <summary>
        /// Tags the selectedMarker and MenuList messages that this marker sends, so receivers can
        /// tell which marker sent them.
        /// </summary>
        private dataType m_myType;
        public dataType myType
        {
            get { return m_myType; }
            set { m_myType = value; }
        }

        /// <summary>
        /// While true, SelectionChanged still saves and highlights the entry but returns before
        /// broadcasting; initConfig sets it around a restored selection.
        /// </summary>
        private bool m_IsSelectionMode;
        public bool IsSelectionMode
        {
            get { return m_IsSelectionMode; }
            set { m_IsSelectionMode = value; }
        }

        /// <summary>
        /// Cleared only while MsgListener applies a history selection, and set back to true
        /// straight after.
        /// </summary>
        protected virtual bool CanLoadFilter { get; set; } = true;
        public string configName { get; set; }
        protected XmlDocument Doc { get; set; }
        protected XmlElement Root { get; set; }

        /// <summary>
        /// Reads as null when nothing is selected; assigning it goes through the list box, so
        /// SelectionChanged runs as usual.
        /// </summary>
        protected BaseData Selected
        {
            get { return lbox.SelectedItem as BaseData; }
            set { lbox.SelectedItem = value; }
        }

        /// <summary>
        /// When true, clicking the entry that is already selected runs SelectionChanged again, so
        /// the broadcast repeats; the base returns false.
        /// </summary>
        protected virtual Boolean CanReSelect
        {
            get { return false; }
        }
        #endregion

        object _dragged;
        /// <summary>
        /// listbox exists only after InitializeComponent, so lbox is bound after it; the
        /// CollectionChanged hook makes every Items change rebuild the menus.
        /// </summary>
        public BaseMarker()
        {
            MessageRouter.Register(this);
            Items = new ObservableCollection<BaseData>();
            MenuList = new ObservableCollection<object>();
            PopupMenu = new ContextMenu();
            PopupMenu.Style = this.FindResource("markerMenuStyle") as Style;
            InitializeComponent();
            lbox = listbox;
            lbox.ItemsSource = Items;
            lbox.SelectionChanged += SelectionChanged;
            lbox.Loaded += lbox_Loaded;
            Items.CollectionChanged += ItemsUpdate;
            this.Loaded += Marker_Loaded;
            this.IsVisibleChanged += Marker_IsVisibleChanged;
        }

        /// <summary>
        /// Handles three action and data pairs; any other message is ignored and msg.result is left
        /// untouched.
        /// </summary>
        public virtual void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.init:
                    if (msg.data == dataType.baseData)
                    {
                        Status = MarkerStatus.none;
                        msg.result=initMarkers();
                    }
                    break;
                case actType.properties:
                    if(msg.data == dataType.PropBackground)
                    {
                        Background_Changed(msg.param as Brush);
                    }
                    break;
                case actType.Execute:
                    if (msg.data == dataType.history)
                    {
                        // A history entry that is already selected sends CancelFilter instead of
                        // selecting again; the result is true only when an entry with that ID
                        // exists.
                        var hit = Items.FirstOrDefault(it => it.ID == msg.param.As<string>());
                        if (hit != null)
                        {
                            if (hit == Selected)
                                MessageRouter.SendMessage(actType.Execute, dataType.CancelFilter, null, null, null);
                            else
                            {
                                CanLoadFilter = false;
                                Selected = hit;
                                CanLoadFilter = true;
                            }
                            msg.result = true;
                        }
                    }
                    break;
            }
        }

        private void Marker_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The reply to the Model request is cast to bool and decides whether the press starts a
        /// drag; DoDragDrop returns only when the drag ends.
        /// </summary>
        private void Lbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                var item = sender as ListBoxItem;
                if (item.ListBoxParent() == Selected && CanReSelect)
                    SelectionChanged(null, null);
                item.IsSelected = true;
                if ((bool)MessageRouter.SendMessage(actType.Request, dataType.Model, null, null, null))
                {
                    // _dragged holds the dragged entry until the button is released or the item
                    // is dropped; DragEnter reads it.
                    _dragged = item.ListBoxParent();
                    DragDrop.DoDragDrop(item, item.ListBoxParent(), DragDropEffects.Move);
                    e.Handled = true;
                }
            }
        }

        private void Listbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragged = null;
        }

        private void Listbox__Drop(object sender, DragEventArgs e)
        {
            _dragged = null;
        }

        /// <summary>
        /// Reorders while the drag is still going: dragging index 3 onto the item at index 1 calls
        /// Items.Move(3, 1), which shifts that item to index 2, and then gives the same pair to its
        /// Reorder.
        /// </summary>
        private void Listbox__DragEnter(object sender, DragEventArgs e)
        {
            var data = (sender as ListBoxItem).ListBoxParent() as BaseData;
            if (_dragged == null || _dragged == data)
                return;
            var dat = _dragged as BaseData;
            if (dat != null)
            {
                var old = Items.IndexOf(_dragged as BaseData);
                var indx = Items.IndexOf(data);
                Items.Move(old, indx);
                data.Reorder(old, indx);
            }
        }

        protected virtual void Setting(dataType mode)
        {

        }

        protected virtual void Remove()
        {

        }

        // ページ展開時のメーカー初期化
        protected virtual Boolean initMarkers()
        {
            return true;
        }

        /// <summary>
        /// Restores the entry whose ID was saved under configName; with isNotLoad true the
        /// selection is applied without a broadcast. Returns null when no entry matches.
        /// </summary>
        protected BaseData initConfig(bool isNotLoad=false)
        {
            Status = MarkerStatus.none;
            var data = getConfigData();
            if (data != null)
            {
                this.IsSelectionMode = isNotLoad;
                lbox.SelectedItem = data;
                this.IsSelectionMode = false;
                return data;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no setting is stored or no entry has the stored ID.
        /// </summary>
        protected BaseData getConfigData()
        {
            var bid = AppSettings.GetValue(this.configName);
            return Items.FirstOrDefault(it => it.ID == bid);
        }

       protected void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this is FilterMarker))        //FilterMarkerの時は保存しない
                AppSettings.SetValue(configName, Selected?.ID);
            foreach (var a in Items)
                a.IsSelected = false;
            if (Selected != null)
            {
                Selected.IsSelected = true;
                lbox.ScrollIntoView(Selected);
            }
            // When called with null arguments (a re-selection), sel is the current entry;
            // otherwise it is the first added item, or null when the selection was cleared.
            var sel = e == null ? Selected : (e.AddedItems.Count == 0 ? null : e.AddedItems[0]);
            // ContainerFromItem returns null when no container has been generated for the entry,
            // so focus is set only when one exists.
            var litem = lbox.ItemContainerGenerator.ContainerFromItem(Selected ) as ListBoxItem;
            if (litem != null)
                litem.Focus();
            if (IsSelectionMode)
                return;
            if (Selected == null)
            {
                this.Status = MarkerStatus.none;
                return;
            }
            MessageRouter.SendMessage(actType.selectedMarker, myType, Selected, sel, null);
        }

        /// <summary>
        /// count is the number of entry commands that come first in the menu list.
        /// </summary>
        protected virtual List<object> getCommandList(int count)
        {
            return null;
        }

        /// <summary>
        /// Two lists are built, so the MenuList message and the popup menu each get their own
        /// instance: the entry commands in Items order, then the extra commands. Command refresh is
        /// posted to the UI context so CanExecute is checked again after the change.
        /// </summary>
        protected virtual void ItemsUpdate(object sender, NotifyCollectionChangedEventArgs e)
        {
            var plist = new List<object>();
            foreach (var s in Items)
                plist.Add(s.command);
            int num = plist.Count;
            var plist2 = new List<object>(plist);
            plist.AddRange(getCommandList(num));
            plist2.AddRange(getCommandList(num));
            MessageRouter.SendMessage(actType.MenuList, myType, plist, null, null);
            PopupMenu.ItemsSource = plist2;
            AppSettings.UiContext.Post(
                o =>
                {
                    CommandManager.InvalidateRequerySuggested();
                }, null);
        }

        private void Listbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var data = listbox.SelectedItem as BaseData;
            if (data != null)
            {
                // Runs the selected entry's propCommand, with the entry itself as the parameter.
                MessageRouter.SendMessage(actType.Execute, data.propCommand, data, null, null);
            }

        }

        private void lbox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void Marker_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so UpdateStatus runs only on the first load.
            this.Loaded -= Marker_Loaded;
            UpdateStatus();
        }

        private void Background_Changed(Brush brush)
        {
            // A null brush clears the local values, so the caption and list fall back to their
            // styled backgrounds.
            if (brush == null)
            {
                CaptionGrid.ClearValue(Grid.BackgroundProperty);
                listbox.ClearValue(Grid.BackgroundProperty);
            }
            else
            {
                CaptionGrid.Background = listbox.Background = brush;
            }
        }
    }
}
