using System;
using static LightLib.LightTextbox;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace VisibilityConverters
{
    /// <summary>
    /// True gives Visible; false gives Collapsed, or Hidden when the parameter parses to a non-zero
    /// integer.
    /// </summary>
    internal class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object a, Type b, object c, CultureInfo e)
        {
            // The value must be a boolean; null or another type throws.
            var prev = (bool)a;
            var param = 0;
            if (c != null)
            {
                param = System.Convert.ToInt32(c.f());
            }
            return prev ? Visibility.Visible : param == 0 ? Visibility.Collapsed : Visibility.Hidden;
        }

        public object ConvertBack(object a, Type b, object c, CultureInfo e)
        {
            throw new NotImplementedException();
        }
    }
}

namespace LightLib
{
    /// <summary>
    /// A single converter whose behavior is picked by the parameter string; an unknown or missing
    /// parameter yields null.
    /// </summary>
    internal class AnyConverter : IValueConverter
    {
        public object Convert(object a, Type b, object c, CultureInfo e)
        {
            string p = c == null ? "" : c.f() as string;
            switch (p)
            {
                case "isfalse":
                    return !System.Convert.ToBoolean(a.f());
                case "isnonzero":
                    return System.Convert.ToInt32(a.f()) != 0;
                case "issingle0":
                    return a == null ? Visibility.Collapsed : Visibility.Visible;
                case "nonzerovis":
                    return System.Convert.ToInt32(a.f()) == 0 ? Visibility.Hidden : Visibility.Visible;
                case "issingleinv":
                    return a == null ? Visibility.Visible : Visibility.Collapsed;
                case "isitemshow":
                    return System.Convert.ToBoolean(a.f()) ? 1 : 0;

                case "isitemishere":
                    return a != null;
                case "nonzerocol":
                    return System.Convert.ToInt32(a.f()) == 0 ? Visibility.Collapsed : Visibility.Visible;
                case "isfalsevis":
                    return System.Convert.ToBoolean(a.f()) ? Visibility.Collapsed : Visibility.Visible;
                case "isMargin":
                    return new Thickness(-SettingsStore.AppSettings.Space, 0, 0, 0);
                case "isTn":
                    var tb = a as TextBlock;
                    // Adds 2 to the measured width; if the value is not a TextBlock, the result is
                    // null.
                    return tb != null ? (double?)(tb.ActualWidth) + 2 : null;
                case "libmode":
                    // The cast throws when the value is not a dataType.
                    return (dataType)a == dataType.LibraryMode;

                case null:
                default:
                    return null;
            }
        }

        public object ConvertBack(object a, Type b, object c, CultureInfo e)
        {
            // ConvertBack applies the same mapping, which only round-trips for self-inverse cases
            // such as "isfalse".
            return Convert(a, b, c, e);
        }
    }
}
