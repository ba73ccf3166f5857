/*
 * Overlay editor for a FilterData object, driven by MessageRouter messages. A settingOpen for
 * filterData loads its language and genre codes into the lang and genre controls and shows the
 * overlay. A settingCompleted for filterData hides it, and both the complete and cancel handlers
 * send that message. While filterData is set, Escape cancels; on completion the codes are written
 * back, and the caption check and TryCompleted must pass before the result is sent.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    public partial class FilterSetting : ILinker
    {
        public FilterSetting()
        {
            MessageRouter.Register(this);
            InitializeComponent();
        }
        public static readonly DependencyProperty filterDataProperty =
            DependencyProperty.Register("filterData", typeof(FilterData), typeof(FilterSetting), new PropertyMetadata(null));

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.settingOpen:
                    if (msg.data == dataType.filterData)
                    {
                        filterData = msg.param as FilterData;
                        lang.Init(filterData.Language);
                        genre.Init(filterData.Genre);
                        Visibility = Visibility.Visible;
                        // Z-index 1 lifts the overlay above its panel siblings; the
                        // settingCompleted case sets it back to 0.
                        Panel.SetZIndex(this, 1);
                        return;
                    }
                    break;
                case actType.settingCompleted:
                    if (msg.data == dataType.filterData)
                    {
                        Visibility = Visibility.Collapsed;
                        Panel.SetZIndex(this, 0);
                        return;
                    }
                    break;
                case actType.KeyPress:
                    // Escape acts only while an edit is open, and the message is then marked
                    // Handled.
                    if ((Key)msg.param == Key.Escape && filterData != null)
                    {
                        msg.Handled = true;
                        CancelButton(null, null);
                    }
                    break;
            }
        }
        public FilterData filterData
        {
            get
            {
                return (FilterData)GetValue(filterDataProperty);
            }
            set
            {
                SetValue(filterDataProperty, value);
            }
        }

        private void CompleteButton(object sender, RoutedEventArgs e)
        {
            // The codes are written before the caption check, so a rejected completion still
            // leaves them on filterData.
            filterData.Language = lang.ReadyString();
            filterData.Genre = genre.ReadyString();
            string captionString = filterData.Caption;
            if (string.IsNullOrEmpty(captionString) || string.IsNullOrWhiteSpace(captionString))
            {
                MessageBox.Show("ciXryData", "isс ыapкsрEе лivтбldrl");
                return;
            }
            else
            {
                // A failed TryCompleted returns before any message is sent or SelectedMarker is
                // queued.
                if (!filterData.TryCompleted())
                    return;
                MessageRouter.SendMessage(actType.settingCompleted, dataType.filterData, filterData, null, null);
            }

            // Post queues SelectedMarker on the UI context, so it runs after this handler returns,
            // while filterData still holds the edited object.
            AppSettings.UiContext.Post(new SendOrPostCallback(SelectedMarker), null);
        }
        private void CancelButton(object sender, RoutedEventArgs e)
        {
            MessageRouter.SendMessage(actType.settingCompleted, dataType.filterData, null, null, null);
            // Clearing filterData ends Escape handling for this edit.
            filterData = null;
        }
        private void SelectedMarker(object state)
        {
            MessageRouter.SendMessage(actType.selectedMarker, dataType.filterData, filterData, null, null);
            // The edit is over, so Escape is no longer taken over.
            filterData = null;
        }
    }
}
