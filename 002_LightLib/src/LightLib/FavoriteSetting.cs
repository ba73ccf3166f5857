/*
 * Runs a hidden overlay dialog for editing a FavoriteData, driven by router messages rather than
 * direct calls. A settingOpen message for favoriteData stores the item in the favorite field,
 * fills the caption box and sync checkbox, picks the add or properties panel by Mode, then shows
 * the control above its siblings. Cancel, Escape and a successful OK all broadcast
 * settingCompleted, and the control hides only when that message comes back through MsgListener.
 * The OK and checkbox handlers read the favorite field, so they rely on a settingOpen having
 * arrived first.
 */
using Base;
using editor;
using MessageBus;
using SettingsStore;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightLib
{
    public partial class FavoriteSetting : UserControl, ILinker
    {
        /// <summary>
        /// Defaults to Visible; each settingOpen sets it to Collapsed.
        /// </summary>
        public static readonly DependencyProperty BindVisibleProperty = DependencyProperty.Register(
           nameof(BindVisible), typeof(Visibility), typeof(FavoriteSetting), new PropertyMetadata(Visibility.Visible)
       );

        /// <summary>
        /// FavoriteData
        /// </summary>
        private FavoriteData favorite { get; set; }

        public FavoriteSetting()
        {
            MessageRouter.Register(this);

            InitializeComponent();

            // Starts collapsed, so nothing shows until a settingOpen message arrives.
            this.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        }

        /// <summary>
        /// Message 수신
        /// </summary>
        /// <param name="msg"></param>
        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.settingOpen:

                    // Opening messages for other data types belong to other dialogs and are
                    // ignored.
                    if (msg.data != dataType.favoriteData)
                    {
                        return;
                    }

                    // The param must be a FavoriteData: with any other object, favorite becomes
                    // null and the next line throws.
                    this.favorite = msg.param as FavoriteData;
                    this.text.SetValue(TextBox.TextProperty, this.favorite.Caption);
                    // Focus and selection are queued on the UI context so they run after this
                    // handler returns, by which point the control has been made visible further
                    // down.
                    AppSettings.UiContext.Post(new SendOrPostCallback(state =>
                    {
                        this.text.Focus();
                        this.text.SelectAll();
                    }), null);

                    this.syncButton.SetValue(CheckBox.IsCheckedProperty, this.favorite.IsSyncInpx);

                    // A Mode other than these two leaves both panels as the previous opening left
                    // them.
                    if (this.favorite.Mode == dataType.AddFavorite)
                    {
                        this.addPanel.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
                        this.propPanel.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                    }

                    if (this.favorite.Mode == dataType.PropFavorite)
                    {
                        this.addPanel.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                        this.propPanel.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
                    }

                    this.BindVisible = Visibility.Collapsed;

                    this.SetValue(UIElement.VisibilityProperty, Visibility.Visible);
                    // A ZIndex of 1 draws the dialog over other Grid children; settingCompleted
                    // puts it back to 0.
                    this.SetValue(Grid.ZIndexProperty, 1);

                    break;

                case actType.settingCompleted:

                    if (msg.data != dataType.favoriteData)
                    {
                        return;
                    }

                    this.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                    this.SetValue(Grid.ZIndexProperty, 0);

                    break;

                case actType.KeyPress:

                    // Escape cancels only while this dialog shows; Handled stops later listeners
                    // from acting on the same key.
                    if ((Key)msg.param == Key.Escape && this.IsVisible)
                    {
                        msg.Handled = true;
                        this.cancel_click(null, null);
                    }

                    break;
            }
        }

        /// <summary>
        /// BindVisible
        /// </summary>
        public Visibility BindVisible
        {
            get { return (Visibility)this.GetValue(BindVisibleProperty); }
            set { this.SetValue(BindVisibleProperty, value); }
        }

        private void cancel_click(object a, RoutedEventArgs b)
        {
            MessageRouter.SendMessage(actType.settingCompleted, dataType.favoriteData, null, null, null);
        }

        private void ok_click(object a, RoutedEventArgs b)
        {
            // The typed text goes into favorite.Caption before validation, so a rejected blank
            // entry is still stored there.
            var caption = favorite.Caption = text.Text;

            // An empty or whitespace-only caption, such as "  ", shows a popup and keeps the
            // dialog open.
            if(string.IsNullOrEmpty(caption) || string.IsNullOrWhiteSpace(caption))
            {
                Util.PopupMessage("MyLight_L_1285AA540019488B9705B1A21979BBFD" , "MyLight_L_D1431B72AC8C416F9DA5E965E3C4523F");
                return;
            }  

            // When TryCompleted returns false, no message is sent and the dialog stays open.
            if (!favorite.TryCompleted())
            {
                return;
            }

            // Closes the dialog the same way cancel does, through the router.
            MessageRouter.SendMessage(actType.settingCompleted, dataType.favoriteData, null, null, null);
        }

        private void text_KeyDown(object a, KeyEventArgs b)
        {
            // Pressing Return in the caption box acts like the OK button.
            if(b.Key == Key.Return)
            {
                this.ok_click(null, null);
            }
        }

        private void syncButton_Checked(object a, RoutedEventArgs b)
        {
            // The checkbox state is written to favorite right away, so cancelling does not undo
            // it.
            this.favorite.IsSyncInpx = this.syncButton.IsChecked.Value;
        }
    }
}
