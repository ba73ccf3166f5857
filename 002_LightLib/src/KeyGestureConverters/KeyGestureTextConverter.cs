/*
 * Turns a LinkCommand's two key chords into display text. Modifier names come first, joined with
 * "+", then the key name. A second chord is added after " : " only when the first chord produced
 * text. Any value that is not a LinkCommand gives null.
 */
using System;
using System.Windows.Data;
using static LightLib.LightTextbox;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace KeyGestureConverters
{
    internal class KeyGestureTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lc = value as LightLib.LinkCommand;
            if (lc == null)
            {
                return null;
            }

            var cs = "";
            // mk stays null only when the first chord has neither a modifier nor a key. A modifier
            // with no key leaves a trailing "+", such as "ctrl+".
            string mk = modifierText(lc.ModKey);

            if (mk != null)
            {
                mk += "+";
            }

            if (lc.Key != Key.None)
            {
                // C# string concatenation treats null as empty, so a key with no modifier gives
                // just its enum name, e.g. Key.F5 gives "F5".
                mk += lc.Key.ToString();
            }

            string mk2 = modifierText(lc.ModKey2);

            if (mk2 != null)
            {
                mk2 += "+";
            }

            if (lc.Key2 != Key.None)
            {
                mk2 += lc.Key2.ToString();
            }

            // An empty first chord gives "" even when the second chord is set. Example:
            // Control|Shift with S, then no modifier with K, gives "ctrl+shift+S : K".
            if (mk != null)
            {
                cs = mk;
                if (mk2 != null)
                {
                    cs += " : " + mk2;
                }
            }

            return cs;
        }

        /// <summary>The Control, Alt and Shift bits named in that order, joined by "+"; null when none is set.</summary>
        static string modifierText(ModifierKeys keys)
        {
            string mk = null;
            // Each flag is tested on its own, so Control|Alt|Shift gives "ctrl+alt+shift". The
            // Windows modifier is not shown.
            if ((keys & ModifierKeys.Control) > 0)
            {
                mk = "ctrl";
            }
            if ((keys & ModifierKeys.Alt) > 0)
            {
                mk += mk == null ? "alt" : "+alt";
            }
            if ((keys & ModifierKeys.Shift) > 0)
            {
                mk += mk == null ? "shift" : "+shift";
            }
            return mk;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
