/*
 * Edits the inpx and catalog lists of a SourceData in a panel that appears when a settingOpen
 * message carries an unbound SourceData. Opening copies the lists, filter level and sync flag into
 * the child controls. Caption, filter and sync edits are written back at once. OK validates the
 * input and overrides the lists. If TryCompleted succeeds, it broadcasts settingCompleted and then
 * posts selectedMarker. Cancel and Escape send settingCompleted with null data, clear both lists
 * and drop the current sourceData.
 */
using MessageBus;
using SettingsStore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightLib
{
    /// <summary>
    /// Interaction logic for SourceMultiSet.xaml
    /// </summary>
    public partial class SourceMultiSet : UserControl, ILinker
    {
        /// <summary>
        /// A null value means no edit is open, and the Escape handling depends on that.
        /// </summary>
        public static readonly DependencyProperty sourceDataProperty = DependencyProperty.Register("sourceData", typeof(SourceData), typeof(SourceMultiSet), new PropertyMetadata(null));
        public SourceMultiSet()
        {
            MessageRouter.Register(this);
            InitializeComponent();
            inpx.Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.filterGrid.Visibility = inpx.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            // Widths go to zero before the changed callback and back to one star afterward, so
            // both columns end at star width.
            this.inpx.inpxColumn.Width = new DataGridLength(0);
            this.catalog.inpxColumn.Width = new DataGridLength(0);
            AppSettings.GetChangedCallback().Invoke();
            this.inpx.inpxColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            this.catalog.inpxColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.settingOpen:
                    // The null check on source is skipped when msg.data matches, so a settingOpen
                    // message must carry a SourceData whenever its data is sourceData.
                    BaseData source = msg.param as SourceData;
                    // Bound sources are ignored, so no editor opens for them.
                    if (msg.data != dataType.sourceData || source.IsBind) return;
                    sourceData = msg.param as SourceData;
                    this.headerText.Text = sourceData.Caption;
                    this.newPanel.Visibility = this.propPanel.Visibility = Visibility.Collapsed;
                    if (sourceData.Mode == dataType.PropSource)
                        this.propPanel.Visibility = Visibility.Visible;
                    else
                        this.newPanel.Visibility = Visibility.Visible;
                    this.Visibility = Visibility.Visible;
                    // ZIndex 2 lifts the panel above its siblings, and settingCompleted puts it
                    // back to 0.
                    this.SetValue(Panel.ZIndexProperty, 2);
                    init();
                    return;
                case actType.settingCompleted:
                    if (msg.data != dataType.sourceData) return;
                    this.Visibility = Visibility.Collapsed;
                    this.SetValue(Panel.ZIndexProperty, 0);
                    return;
                case actType.KeyPress:
                    if ((Key)msg.param == Key.Escape && sourceData != null)
                    {
                        msg.Handled = true;
                        // Marking the key handled and running cancel through the Dispatcher closes
                        // the panel on the UI thread.
                        this.Dispatcher.Invoke(() => cancelButton_Click(null, null));
                    }
                    return;
            }

        }
        private void init()
        {
            this.inpx.init(sourceData.inpxList);
            this.catalog.init(sourceData.catalogList);
            this.inpx.datagrid.SelectedIndex = 0;
            this.catalog.datagrid.SelectedIndex = 0;
            var fLvl = sourceData.filterLevel;
            // The filter level indexes filterBox children. An out-of-range index or a child that
            // is not a RadioButton throws, the exception is swallowed, and the radio state stays
            // as it was.
            try
            {
                (this.filterBox.Children[fLvl] as RadioButton).IsChecked = true;
            }
            catch { }
            syncCheck.IsChecked = sourceData.IsSyncInpx;
        }
        
        public SourceData sourceData
        {
            get { return (SourceData)GetValue(sourceDataProperty); }
            set { SetValue(sourceDataProperty, value); }
        }
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            sourceData.Caption = headerText.Caption();
            // A caption equal to either of the first two App.labels entries is rejected as
            // reserved.
            if (sourceData.Caption == App.labels[0]
                || sourceData.Caption == App.labels[1])
            {
                System.Windows.MessageBox.Show(LightLib.Resources.SourceProp.reservedLabel
    , LightLib.Resources.Errors._Attention
    , MessageBoxButton.OK);
                return;
            }
            // At least one of the two lists must be non-empty.
            if (inpx.Items.Count == 0 && catalog.Items.Count ==0)
            {
                System.Windows.MessageBox.Show(LightLib.Resources.SourceProp.emptyList
    , LightLib.Resources.Errors._Attention
    , MessageBoxButton.OK);
                return;
            }
            sourceData.OverrideList(inpx.Items.Select(i => i.Caption).ToList(), catalog.Items.Select(i => i.Caption).ToList());
            // On failure the panel stays open, but the lists have already been overridden.
            if (!sourceData.TryCompleted())
                return;

            MessageRouter.SendMessage(actType.settingCompleted, dataType.sourceData, sourceData, null, null);
            // Post queues selectedMarker on the UI context, so it runs after this handler returns
            // instead of inline.
            AppSettings.UiContext.Post((a) => MessageRouter.SendMessage(actType.selectedMarker, dataType.sourceData, sourceData, null, null), null);
            // Unlike cancel, OK leaves sourceData set.
            inpx.init(null);
            catalog.init(null);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            MessageRouter.SendMessage(actType.settingCompleted, dataType.sourceData, null, null, null);
            inpx.init(null);
            catalog.init(null);
            sourceData = null;
        }


        private void headerText_LostFocus(object sender, RoutedEventArgs e)
        {
            sourceData.Caption = headerText.Caption();
        }

        private void filterBox_Click(object sender, RoutedEventArgs e)
        {
            var ind = this.filterBox.Children.IndexOf(e.OriginalSource as UIElement);
            // The position of the clicked child becomes filterLevel, which is the same index init
            // uses to check the button.
            sourceData.filterLevel = ind;
        }

        private void syncCheck_Checked(object sender, RoutedEventArgs e)
        {
            sourceData.IsSyncInpx = syncCheck.IsChecked.Value;
        }
    }
}
