/*
 * A WPF control that lays out a main text and an optional smaller subtext on one line within the
 * width of the element `my`. It measures both strings with FormattedText and sizes the `left` and
 * `right` spacer columns, the text panel and the `wrapborder` marker to match. Changes to Text,
 * SubText or the DataContext lead to TextChanged, which rebuilds the measurements and then posts
 * the layout step, Drp_SizeChanged, to the UI context. When the text does not fit, the marker and
 * a tooltip with the full text are shown. localText is raised through PropertyChanged for
 * bindings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Media;
using System.Globalization;
namespace LightLib
{
    //textbox with fixed font. auto ellipsized based on parent size.
    public partial class TextStroke : UserControl ,INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the measured main text. It is rebuilt only when the DataContext is a non-caption
        /// BaseItem. Drp_SizeChanged reads its width only after localText has proved non-empty.
        /// </summary>
        FormattedText desctext;
        /// <summary>
        /// Holds the measured subtext. It is not cleared when SubText becomes empty, so the layout
        /// step also checks SubText before adding this width.
        /// </summary>
        FormattedText subdesctext;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextStroke),
            new PropertyMetadata("", (a, b) => ((TextStroke)a).TextChanged()));

        string localTextProp;
        public string localText
        {
            get
            {
                return localTextProp;
            }
            set
            {
                localTextProp = value;
                SetProperty("localText");
            }
        }
        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        public static readonly DependencyProperty SubTextProperty = DependencyProperty.Register("SubText", typeof(string), typeof(TextStroke),
            new PropertyMetadata((a, b) => { if ((b.NewValue == null) || (((string)b.NewValue) == "")) return; ((TextStroke)a).TextChanged(); }));

        public string SubTextTip
        {
            get { return (string)GetValue(SubTextTipProperty); }
            set { SetValue(SubTextTipProperty, value); }
        }

        public static readonly DependencyProperty SubTextTipProperty = DependencyProperty.Register("SubTextTip", typeof(string), typeof(TextStroke),
            new PropertyMetadata(""));

        public HorizontalAlignment HorizontalTextAligment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalTextAligmentProperty); }
            set { SetValue(HorizontalTextAligmentProperty, value); }
        }

        public static readonly DependencyProperty HorizontalTextAligmentProperty = DependencyProperty.Register("HorizontalTextAligment", typeof(HorizontalAlignment), typeof(TextStroke), new PropertyMetadata(HorizontalAlignment.Left));

        public TextStroke()
        {
            InitializeComponent();
            
            // The subtext is drawn 1.5 units smaller than the main text. The subtext measurement
            // in TextChanged uses this size.
            subtextbox.FontSize = textbox.FontSize-1.5;
            DataContextChanged += TextStroke_DataContextChanged;
        }


        void TextChanged()
        {
            BaseItem parentItem = DataContext as BaseItem;
            if ((parentItem != null) && (!parentItem.IsCaption))
            {
                // A null Text is normalized to an empty string, so measurement and the empty check
                // later always see a string.
                if (Text == null) localText = "";
                else localText = Text;

                desctext = new FormattedText(
                    localText,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textbox.FontFamily, textbox.FontStyle, textbox.FontWeight, textbox.FontStretch),
                    textbox.FontSize,
                    textbox.Foreground);

                if (!string.IsNullOrEmpty(SubText))
                {
                    subdesctext = new FormattedText(
                    SubText,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(subtextbox.FontFamily, subtextbox.FontStyle, subtextbox.FontWeight, subtextbox.FontStretch),
                    subtextbox.FontSize,
                    subtextbox.Foreground);
                }
            }
            // The layout step is queued through the application's UI context rather than run
            // inline.
            SettingsStore.AppSettings.UiContext.Post(new SendOrPostCallback(delegate (object dt)
                {
                    Drp_SizeChanged(null, null);
                }), null);
        }

        void Drp_SizeChanged(object a, SizeChangedEventArgs b)
        {
            // The marker starts collapsed and becomes visible only in an overflow branch. The
            // tooltip check at the end reads this state.
            wrapborder.Visibility = Visibility.Collapsed;

            BaseItem parentItem = DataContext as BaseItem;
            if ((parentItem == null) || (parentItem.IsCaption))
            {
                Visibility = Visibility.Hidden;    
                return;
            }

            BookItem book = parentItem as BookItem;
            // Items without a record keep their previous visibility, opacity and widths untouched.
            if (book.bookRecord == null)
            {
                return;
            }

            // Any positive IsDuplicate value draws the control at half opacity.
            if (book.IsDuplicate > 0)
                this.Opacity = 0.5;
            else
                this.Opacity = 1;

            Visibility = Visibility.Visible;

            if (string.IsNullOrEmpty(localText))
            {
                // With no text, the whole width goes to the left spacer.
                this.left.Width = this.my.ActualWidth;
                return;
            }

            double parWidth = this.my.ActualWidth;
            // The required width always includes the marker width, even when the text fits. For
            // example, a main text of 120 with a marker of 10 and a subtext of 40 gives 120 + 10 +
            // 40 + 4 = 174.
            double desWidth = this.desctext.WidthIncludingTrailingWhitespace + this.wrapborder.Width;
            if (subdesctext != null && SubText != null && SubText!="")
            {
                desWidth += subdesctext.WidthIncludingTrailingWhitespace + 4 /*subtext margin*/;
            }

            switch (HorizontalTextAligment)
            {
                case HorizontalAlignment.Left:
                    left.Width = 0;
                    // Fits when the parent is strictly wider than the text. With a parent of 200
                    // and a required width of 174, the right spacer gets 26 and the panel gets
                    // 174.
                    if (parWidth > desWidth) { right.Width = parWidth - desWidth; textpanel.Width = desWidth; textbox.Width = desWidth; wrapborder.Visibility = Visibility.Collapsed; }
                    else
                    {
                        right.Width = 0;
                        textpanel.Width = parWidth;
                        // When the parent is narrower than the marker itself, the textbox keeps
                        // its previous width. Otherwise, a parent of 150 gives a textbox of 140.
                        if (parWidth >= this.wrapborder.Width) textbox.Width = parWidth - this.wrapborder.Width;
                        wrapborder.Visibility = Visibility.Visible;
                    }
                    break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    // The spare width is split evenly, so 200 against 174 gives 13 on each side.
                    // Stretch is laid out the same way as Center.
                    if (parWidth > desWidth) { left.Width = right.Width = (parWidth - desWidth) / 2; textpanel.Width = desWidth; textbox.Width = desWidth; wrapborder.Visibility = Visibility.Collapsed; }
                    else
                    {
                        left.Width = right.Width = 0;
                        textpanel.Width = parWidth;
                        if (parWidth >= this.wrapborder.Width) textbox.Width = parWidth - this.wrapborder.Width;
                        wrapborder.Visibility = Visibility.Visible;
                    }
                    break;
                case HorizontalAlignment.Right:
                    // The right spacer is fixed at half the app's Space setting before the fit
                    // test. That reserve counts against the available width.
                    right.Width = SettingsStore.AppSettings.Space / 2;
                    // With a parent of 200, a required width of 174 and a Space of 20, the right
                    // spacer is 10, 200 > 184 holds, and the left spacer is 16.
                    if ((parWidth > desWidth + this.right.Width)) { left.Width = parWidth - desWidth - this.right.Width; textpanel.Width = desWidth; textbox.Width = desWidth; wrapborder.Visibility = Visibility.Collapsed; }
                    else
                    {
                        left.Width = 0;
                        textpanel.Width = parWidth;
                        if (parWidth >= this.wrapborder.Width) textbox.Width = parWidth - this.wrapborder.Width;
                        wrapborder.Visibility = Visibility.Visible;
                    }
                    break;
            }

            // The tooltip joins Text and SubText with a line break, even when SubText is empty. It
            // is cleared whenever the text fits.
            if (wrapborder.Visibility == Visibility.Visible) { grid.ToolTip = Text + "\n" + SubText; ToolTipService.SetPlacement(grid, PlacementMode.Bottom); } else grid.ToolTip = null;

        }


        #region Notifier
        /// <summary>
        /// The empty initial handler means the event always has at least one subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public void SetProperty([CallerMemberName]string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        void TextStroke_DataContextChanged(object a, DependencyPropertyChangedEventArgs b)
        {
            // TextChanged is deferred to the UI context, so it runs after the DataContext change
            // has been handled. TextChanged then posts the layout step once more.
            SettingsStore.AppSettings.UiContext.Post(new SendOrPostCallback(delegate (object dt)
            {
                TextChanged();
            }), null);
        }
    }
}
