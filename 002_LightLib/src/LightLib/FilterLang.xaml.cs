/*
 * Shows a checklist of languages read from a resource, one item per non-empty line, and turns the
 * ticks into a short code and back. Each tick change, from Init, the fill and clear handlers, a
 * click or a key, ends in FillReadyList, so ReadyList holds the ticked items in list order.
 * ReadyString encodes that list, and Init decodes it after clearing all ticks. The mouse and key
 * handlers toggle an item only when press and release land on the same list item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightLib
{
    public partial class FilterLang
    {
        /// <summary>
        /// Both lists default to null; ItemsList is set once in the constructor, while ReadyList is
        /// replaced with a new list on each refresh rather than edited.
        /// </summary>
        public static readonly DependencyProperty ItemsListProperty =
            DependencyProperty.Register("ItemsList", typeof(List<FilterItem>), typeof(FilterLang), new PropertyMetadata(null));
        public static readonly DependencyProperty ReadyListProperty =
            DependencyProperty.Register("ReadyList", typeof(List<FilterItem>), typeof(FilterLang), new PropertyMetadata(null));

        public List<FilterItem> ItemsList
        {
            get
            {
                return (List<FilterItem>)GetValue(ItemsListProperty);
            }
            set
            {
                SetValue(ItemsListProperty, value);
            }
        }

        public List<FilterItem> ReadyList
        {
            get
            {
                return (List<FilterItem>)GetValue(ReadyListProperty);

            }
            set
            {
                SetValue(ReadyListProperty, value);
            }
        }
        public FilterLang()
        {
            InitializeComponent();
            List<FilterItem> list = new List<FilterItem>();
            // Lines are kept untrimmed as Original, which is why Init trims before comparing.
            foreach (string original in Properties.Resources.LanguagesList.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(new FallbackItems.FallbackCaptionItem() { Original = original });
            }
            ItemsList = list;
        }
        /// <summary>
        /// Rebuilds the ticks from a saved code: "JO" means all languages, "JK" means none, and
        /// anything else is "JC" and the ticked names, as ReadyString writes it.
        /// </summary>
        public void Init(string str)
        {
            // Clearing first drops ticks left from an earlier edit; for "JK" nothing more is
            // needed.
            ClearAll(null, null);
            switch (str)
            {
                case "JO":
                    FillAll(null, null);
                    break;
                case "JK":
                    break;
                default:
                    {
                        // The names run together after "JC" (ReadyString); MainModel's filter reads them the same way.
                        var langs = MainModel.Languages(str);
                        foreach (var item in ItemsList)
                        {
                            // A null result from MainModel.Languages leaves every item unticked.
                            if (langs != null && langs.Contains(item.Original.Trim()))
                            {
                                item.IsChecked = true;
                            }
                        }
                    }
                    break;
            }

            FillReadyList();
        }
        private void FillReadyList()
        {
            ReadyList = ItemsList.Where((item) => item.IsChecked).ToList();
        }
        private void FillAll(object sender, RoutedEventArgs e)
        {
            ItemsList.ForEach((item) => item.IsChecked = true);
            FillReadyList();
        }
        private void ClearAll(object sender, RoutedEventArgs e)
        {
            ItemsList.ForEach((item) => item.IsChecked = false);
            FillReadyList();
        }
        public string ReadyString()
        {
            if (ReadyList == null || ReadyList.Count == 0) return "JK";
            // Only the counts are compared, so when everything is ticked the code is "JO" rather
            // than a list of every name.
            if (ItemsList.Count == ReadyList.Count) return "JO";
            StringBuilder sb = new StringBuilder("JC");
            // Names are appended in list order with no separator: ticking two of three items gives
            // "JC", then the first name, then the second.
            ReadyList.ForEach((item) =>
            {
                if (item.IsChecked) sb.Append(item.Original);
            });
            return sb.ToString();
        }
        private void ToggleCheck(object item)
        {
            // The sender's DataContext is the item; if it is anything else, the toggle does
            // nothing.
            var lboxItem = (item as FrameworkElement)?.DataContext as FilterItem;
            if (lboxItem != null)
            {
                lboxItem.IsChecked = !lboxItem.IsChecked;
                FillReadyList();
            }
        }

        ListBoxItem StartItem;
        ListBoxItem KeyItem;
        private void ListBoxItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            StartItem = sender as ListBoxItem;
            // Capture keeps the mouse-up on this item even if the pointer moves off it before
            // release.
            StartItem?.CaptureMouse();
        }
        private void ListBoxItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            // A press on one item and a release on another toggles nothing, and StartItem is reset
            // either way.
            if (StartItem == item)
            {
                item?.ReleaseMouseCapture();
                ToggleCheck(sender);
            }
            StartItem = null;
        }
        private void ListBoxItemKeyDown(object sender, KeyEventArgs e)
        {
            // Only the first key-down since the last key-up is kept.
            if (KeyItem == null)
            {
                KeyItem = sender as ListBoxItem;
            }
        }
        private void ListBoxItemKeyUp(object sender, KeyEventArgs e)
        {
            // Toggles only on Space or Return released on the item that got the key-down; any
            // key-up resets KeyItem.
            if (sender == KeyItem)
            {
                if (e.Key == Key.Space || e.Key == Key.Return)
                {
                    ToggleCheck(sender);
                }
            }
            KeyItem = null;
        }
    }
}
