/*
 * A user control that shows genres in groups, built from TitleGenres.GenresList, and turns the
 * ticked genres into a text form and back. Init must run first: it builds ItemsList once, and
 * every other handler loops over it. Each tick change, Init and the pick-all buttons call
 * boxSelectedAction, which rebuilds ReadyList from the ticked items of all groups. ReadyString
 * then encodes that state as "#NULL", the empty string or one genre per line, which Init reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FilterComparers;
using Base;

namespace LightLib
{
    /// <summary>
    /// FilterGenre.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterGenre : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so XAML bindings see a replaced list. It defaults to
        /// null until Init builds it.
        /// </summary>
        public static readonly DependencyProperty ItemsListProperty =
            DependencyProperty.Register(nameof(ItemsList), typeof(List<FilterGenreGroupItem>), typeof(FilterGenre), new PropertyMetadata(null));
        /// <summary>
        /// Stays null until boxSelectedAction first runs, and ReadyString returns "#NULL" while it
        /// is null.
        /// </summary>
        public static readonly DependencyProperty ReadyListProperty =
            DependencyProperty.Register(nameof(ReadyList), typeof(List<FilterItem>), typeof(FilterGenre), new PropertyMetadata(null));


        public FilterGenre()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only changes to IsSelected rebuild ReadyList. Other property changes on an item are
        /// ignored.
        /// </summary>
        private void item_PropertyChangedAction(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FilterItem.IsSelected))
            {
                boxSelectedAction(sender as FilterItem);
            }
        }

        /// <summary>
        /// Clears every tick and collapses every group before applying the saved text, so no
        /// earlier choice survives. A null str throws at the Equals call. "ALL" or the empty string
        /// (ReadyString's all-selected) ticks everything, "#NULL" leaves everything cleared, and
        /// any other text is read as one genre per line.
        /// </summary>
        public void Init(string str)
        {
            // The group tree is built only on the first call, so later calls reuse the same items
            // and subscriptions and only reset their ticks.
            if (ItemsList == null)
            {
                List<FilterGenreGroupItem> list = new List<FilterGenreGroupItem>();
                foreach (var dgt in TitleGenres.GenresList)
                {
                    FilterGenreGroupItem vgp = new FilterGenreGroupItem();
                    vgp.GroupCaption = dgt.Title;
                    vgp.Items = new List<FilterGenreItem>();
                    foreach (var dg in dgt.GenreList)
                    {
                        FilterGenreItem vi = new FilterGenreItem();
                        // Subscribing here ties every item's IsSelected change back to
                        // boxSelectedAction for the life of the control.
                        vi.PropertyChanged += item_PropertyChangedAction;
                        vi.Original = dg.Title;
                        vgp.Items.Add(vi);
                    }

                    list.Add(vgp);
                }

                ItemsList = list;
            }
            // Clearing first means genres missing from str stay unticked, rather than keeping
            // ticks from an earlier call.
            PickAllClearAction(null, null);
            ExpandAllClearAction(null, null);
            if (str.Equals("ALL", StringComparison.Ordinal) || str.Length == 0)
            {
                PickAllSetAction(null, null);
            }
            else if (!str.Equals("#NULL", StringComparison.Ordinal))
            {
                StringReader sr = new StringReader(str);
                // The pattern match ends the loop when ReadLine returns null at the end of the
                // text, so a trailing newline adds no extra genre.
                while (sr.ReadLine() is { } s0)
                {
                    var s = s0.Trim();
                    if (s != "")
                    {
                        foreach (var g in ItemsList)
                        {
                            // Every non-blank, trimmed line goes to every group, so a genre name
                            // is tested against all groups.
                            g.Init(s);
                        }
                    }
                }
            }
            // Rebuilds ReadyList once from the final ticks after all lines have been applied.
            boxSelectedAction(null);
        }

        private void PickAllSetAction(object sender, RoutedEventArgs e)
        {
            foreach (var g in ItemsList)
            {
                g.CheckAllFlag(true);
            }
            boxSelectedAction(null);
        }
        private void PickAllClearAction(object sender, RoutedEventArgs e)
        {
            foreach (var g in ItemsList)
            {
                g.CheckAllFlag(false);
            }
            boxSelectedAction(null);
        }

        /// <summary>
        /// 表示用リスト
        /// </summary>
        public List<FilterGenreGroupItem> ItemsList
        {
            get => (List<FilterGenreGroupItem>)GetValue(ItemsListProperty);
            set => SetValue(ItemsListProperty, value);
        }
        /// <summary>
        /// 選択された要素を格納するリスト
        /// </summary>
        public List<FilterItem> ReadyList
        {
            get => (List<FilterItem>)GetValue(ReadyListProperty);
            set => SetValue(ReadyListProperty, value);
        }
        /// <summary>
        /// 選択情報を文字列として取り出す
        /// </summary>
        /// <returns>
        /// 全解除状態なら#NULL
        /// 全選択状態なら空文字列
        /// それ以外なら改行区切りの文字列
        /// </returns>
        public string ReadyString()
        {
            // full counts groups whose ReadyFill returns 0 and fill counts those returning 1. For
            // example, with three groups returning 1, 1 and 0, fill is 2, not 3, so the result is
            // the line list.
            int full = 0;
            int fill = 0;
            foreach (FilterGenreGroupItem g in ItemsList)
            {
                int n = g.ReadyFill();
                if (n == 0)
                {
                    full++;
                }
                if (n == 1)
                {
                    fill++;
                }
            }


            // The all-cleared check comes before the all-selected one, so a null ReadyList yields
            // "#NULL" even when every group reports 1.
            if (full == ItemsList.Count || ReadyList == null)
            {
                //処理不要で全解除がデフォ
                return "#NULL";
            }
            if (fill == ItemsList.Count)
            {
                //処理不要で全選択が空文字
                return "";
            }

            StringBuilder sb = new StringBuilder("");
            // Each line is one deduplicated item's Original value, which is the text Init hands to
            // the groups when it reads it back.
            foreach (FilterItem item in ReadyList)
            {
                sb.AppendLine(item.Original);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A FrameworkElement sender whose DataContext is a FilterItem is ticked and focused before
        /// the rebuild. A null or non-element sender only triggers the rebuild.
        /// </summary>
        private void boxSelectedAction(object sender)
        {
            if ((sender as FrameworkElement)?.DataContext is FilterItem f)
            {
                f.IsSelected = true;
            }
            if (sender is FrameworkElement fe)
            {
                fe.Focus();
            }
            // The comparer drops items that compare equal across groups, so each genre appears in
            // ReadyList at most once.
            HashSet<FilterItem> set = new HashSet<FilterItem>(new FilterItemEqualityComparer());
            foreach (var vgp in ItemsList)
            {
                set.UnionWith(vgp.CheckedItemsList);
            }
            // Assigning a new list, rather than editing the old one, lets bindings on ReadyList
            // see the change.
            ReadyList = set.ToList();
        }

        /// <summary>
        /// Only the IsExpanded flag of each group changes here, while ticks and ReadyList are left
        /// alone.
        /// </summary>
        private void ExpandAllClearAction(object sender, RoutedEventArgs e)
        {
            foreach (var g in ItemsList)
            {
                g.IsExpanded = false;
            }
        }
        private void ExpandAllSetAction(object sender, RoutedEventArgs e)
        {
            foreach (var g in ItemsList)
            {
                g.IsExpanded = true;
            }
        }

        private void TreeViewItemMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TreeViewItemMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        private void TreeViewItemKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void TreeViewItemKeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
