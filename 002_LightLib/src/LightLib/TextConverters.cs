/*
 * Provides three display-text converters. LanguageConverter looks up an application resource keyed
 * "lng_" plus the value and falls back to "?". FindConverter builds a TextBlock for a Record or
 * LibItem, highlights matched word ranges with a resource brush, and attaches a tooltip that is
 * built when it opens. SufficsConverter picks a word ending from the value's last digit, using the
 * "rus" or "eng" parameter.
 */
using System;
using System.Linq;
using System.Windows.Data;
using static LightLib.LightTextbox;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LightLib
{
    public class LanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value.f() as string;
            // FindResource throws when the key is missing, and a resource that is not a string
            // fails the cast. The catch turns both cases into "?".
            var key = "lng_" + str;
            try
            {
                return (string)Application.Current.FindResource(key);
            }
            catch (Exception)
            {
                return "?";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class FindConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bare Record is wrapped in a new LibItem, with the Record as its Tag and added to
            // its Records. The title branch and the tooltip below can then treat both inputs
            // alike.
            if (value is Record rec)
            {
                value = new LibItem() { Tag = rec };
                (value as LibItem).Records.Add(rec);
            }

            var item = value as LibItem;
            var tb = new TextBlock();

            if (item.Tag is Record) tb.Inlines.Add((item.Tag as Record).Title);
            else if (item.Tag is WordMatching.WordMatch[])
            {
                string s = item.Caption;
                var ic = tb.Inlines;

                // last only moves forward, so matches are expected in increasing, non-overlapping
                // order. Each pass adds the plain text since the previous match, then the match as
                // a highlighted Run. Example: for caption "abcdef", matches (1,2) and (4,1) give
                // "a", [bc], "d", [e], "f".
                int last= 0;
                foreach (WordMatching.WordMatch r in item.Tag as WordMatching.WordMatch[])
                {
                    ic.Add(new Run(s.Slice(last, r.GetStartIndex() - last)));
                    Run ri = new Run(s.Slice(r.GetStartIndex(), r.GetLength()));
                    ri.Background = Application.Current.FindResource("ColorTextSearchSelBackground") as Brush;
                    ic.Add(ri);
                    last = r.GetStartIndex()+r.GetLength();
                }
                ic.Add(new Run(s.Slice(last, s.Length - last)));
            }
            else if (value is LibItem)
            {
                tb.Inlines.Add((value as LibItem).Caption);
                return tb;
            }

            // The tooltip content is built each time the tooltip opens, from the first entry of
            // item.Records.
            tb.ToolTipOpening += (x, e) =>
            {
                var record = item.Records.recordList[0];
                var tbt = new ContentControl();
                tbt.ContentTemplate = Application.Current.FindResource("temBookInfoViewer") as DataTemplate;
                tbt.Content = new { record.Authors, record.Genres, text2 = "?" + record.SizeToString };
                tb.ToolTip = tbt;
                ToolTipService.SetPlacement(tb, System.Windows.Controls.Primitives.PlacementMode.Bottom);
                ToolTipService.SetVerticalOffset(tb, 2.0);
                
            };

            // The collapsed placeholder is restored by a callback posted to the stored UI context,
            // not inside the closing handler itself.
            tb.ToolTipClosing += (x, e) =>
                                    SettingsStore.AppSettings.UiContext.Post(o => tb.ToolTip = new Border() { Visibility = Visibility.Collapsed }, null);

            // WPF raises ToolTipOpening only when ToolTip is non-null, so a collapsed Border
            // stands in until the handler replaces it.
            tb.ToolTip = new Border() { Visibility = Visibility.Collapsed };
            return tb;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class SufficsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value.f();
            int cl;

            // Only the final character of the value's text matters. A non-digit gives null, and an
            // empty string makes Last() throw.
            char lastChar = str.Last();
            if (!int.TryParse(lastChar.ToString(), out cl)) return null;
            string x = "";
            string y = "";

            var param = parameter.f();

            if (param == "rus")
            {
                // The "rus" form takes one ending after 1, another after 2 to 4, and none after
                // other digits.
                x = "???";
                switch (cl)
                {
                    case 1:
                        y = "?";
                        break;
                    case 2:
                    case 3:
                    case 4:
                        y = "?";
                        break;
                }
                x += y;
            }

            if (param == "eng")
            {
                // A final 1 gives "book" and every other digit gives "books", so 21 gives "book"
                // and 12 gives "books". Any parameter other than "rus" or "eng" gives "".
                x = "book";

                switch (cl)
                {
                    case 2:
                    case 3:
                    case 4:
                        y = "s";
                        break;
                    case 0:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        y = "s";
                        break;
                }
                x += y;
            }

            return x;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
