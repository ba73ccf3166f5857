using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Base
{
    /// <summary>
    /// Shows a PreviewBase in three columns divided by splitters: the pictures, the annotation
    /// (or the message) and the table of contents. A PreviewBase given as DataContext is shown
    /// too. The columns' shares are kept in configFile.
    /// </summary>
    public class PreviewControl : UserControl
    {
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register("Preview", typeof(PreviewBase), typeof(PreviewControl),
            new PropertyMetadata(null, (d, e) => ((PreviewControl)d).show()));

        readonly Grid grid = new Grid();
        readonly StackPanel images = new StackPanel();
        readonly TextBox annoBox = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, BorderThickness = new Thickness(0), Background = Brushes.Transparent, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        readonly TreeView content = new TreeView { BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        UIElement emptyView;
        string config;

        public PreviewBase Preview
        {
            get => (PreviewBase)GetValue(PreviewProperty);
            set => SetValue(PreviewProperty, value);
        }

        public PreviewBase CurrentPrev { get => Preview; set => Preview = value; }

        /// <summary>Told the columns' new shares (pictures, annotation, contents) when a splitter has moved them.</summary>
        public Action<double, double, double> ColumnSizeChanged { get; set; }

        /// <summary>An element laid over all columns; its owner shows and hides it.</summary>
        public UIElement EmptyView
        {
            get => emptyView;
            set
            {
                if (emptyView != null)
                    grid.Children.Remove(emptyView);
                emptyView = value;
                if (value == null)
                    return;
                Grid.SetColumnSpan(value, 5);
                grid.Children.Add(value);
            }
        }

        /// <summary>The settings file the columns' shares are kept in.</summary>
        public string configFile
        {
            get => config;
            set
            {
                config = value;
                var shares = new ConfigFile(value).GetString("preview\\columns")?.Split(';')
                    .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0).ToArray();
                if (shares?.Length == 3 && shares.All(d => d > 0))
                    setColumns(shares[0], shares[1], shares[2]);
            }
        }

        public PreviewControl()
        {
            foreach (var share in new[] { 1, 0, 2, 0, 1 })
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = share == 0 ? GridLength.Auto : new GridLength(share, GridUnitType.Star) });
            add(new ScrollViewer { Content = images, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled }, 0);
            add(annoBox, 2);
            add(content, 4);
            foreach (int column in new[] { 1, 3 })
            {
                var splitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
                splitter.DragCompleted += (s, e) =>
                {
                    save();
                    ColumnSizeChanged?.Invoke(grid.ColumnDefinitions[0].Width.Value, grid.ColumnDefinitions[2].Width.Value, grid.ColumnDefinitions[4].Width.Value);
                };
                add(splitter, column);
            }
            Content = grid;
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is PreviewBase || e.OldValue is PreviewBase)
                    Preview = e.NewValue as PreviewBase;
            };
        }

        void add(UIElement element, int column)
        {
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        void setColumns(double c1, double c2, double c3)
        {
            grid.ColumnDefinitions[0].Width = new GridLength(c1, GridUnitType.Star);
            grid.ColumnDefinitions[2].Width = new GridLength(c2, GridUnitType.Star);
            grid.ColumnDefinitions[4].Width = new GridLength(c3, GridUnitType.Star);
        }

        void save()
        {
            if (config != null)
                new ConfigFile(config).SetData("preview\\columns", string.Join(";", new[] { 0, 2, 4 }.Select(i => grid.ColumnDefinitions[i].Width.Value.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>Takes the columns' shares from a view laid out like this one.</summary>
        public void externalSizeChanged(double c1, double c2, double c3)
        {
            setColumns(c1, c2, c3);
            save();
        }

        void show()
        {
            var p = Preview;
            images.Children.Clear();
            foreach (var info in p?.Images ?? new List<ImageInfo>())
                images.Children.Add(new Image { Source = info.BmpImage, StretchDirection = StretchDirection.DownOnly, Margin = new Thickness(2) });
            string text = p?.Status == LOADSTATUS.ERROR ? p.ErrorMessage : p?.Anno ?? p?.Message;
            if (p?.Status != LOADSTATUS.ERROR && p?.IsAnnoHtml == true && text != null)
                text = HtmlText(text).Trim();
            annoBox.Text = text ?? "";
            content.Items.Clear();
            fill(content.Items, p?.ContentList);
        }

        /// <summary>The text of HTML, a paragraph a line.</summary>
        internal static string HtmlText(string html) =>
            WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"</p>|<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));

        static void fill(ItemCollection items, List<ContentItem> list)
        {
            foreach (var c in list ?? new List<ContentItem>())
            {
                var item = new TreeViewItem { Header = c.Title, IsExpanded = true };
                fill(item.Items, c.Items);
                items.Add(item);
            }
        }
    }
}
