/*
 * BoolToVisibilityConverter maps true to Visible. It maps false to Collapsed, or to Hidden when
 * the parameter converts to a nonzero integer. AnyConverter chooses its conversion by a parameter
 * key: negation, zero tests, null tests, visibility mappings, a negative left margin of the Space
 * setting, a TextBlock width plus 2, and a library-mode check. An unknown key gives null, and its
 * ConvertBack reruns the forward conversion.
 */
using System;
using static LightLib.LightTextbox;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace VisibilityConverters
{
    internal class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool, because the unboxing cast throws on null or on any other
            // type.
            var prev = (bool)value;
            var param = 0;
            if (parameter != null)
            {
                param = System.Convert.ToInt32(parameter.f());
            }
            return prev ? Visibility.Visible : param == 0 ? Visibility.Collapsed : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

namespace LightLib
{
    internal class AnyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When parameter.f() is not a string, p is null and reaches the null case.
            string p = parameter == null ? "" : parameter.f() as string;
            switch (p)
            {
                case "isfalse":
                    return !System.Convert.ToBoolean(value.f());
                case "isnonzero":
                    return System.Convert.ToInt32(value.f()) != 0;
                case "issingle0":
                    return value == null ? Visibility.Collapsed : Visibility.Visible;
                case "nonzerovis":
                    return System.Convert.ToInt32(value.f()) == 0 ? Visibility.Hidden : Visibility.Visible;
                case "issingleinv":
                    return value == null ? Visibility.Visible : Visibility.Collapsed;
                case "isitemshow":
                    return System.Convert.ToBoolean(value.f()) ? 1 : 0;

                case "isitemishere":
                    return value != null;
                case "nonzerocol":
                    return System.Convert.ToInt32(value.f()) == 0 ? Visibility.Collapsed : Visibility.Visible;
                case "isfalsevis":
                    return System.Convert.ToBoolean(value.f()) ? Visibility.Collapsed : Visibility.Visible;
                case "isMargin":
                    return new Thickness(-SettingsStore.AppSettings.Space, 0, 0, 0);
                case "isTn":
                    var tb = value as TextBlock;
                    // A TextBlock gives its ActualWidth plus 2, and anything else gives null.
                    return tb != null ? (double?)(tb.ActualWidth) + 2 : null;
                case "libmode":
                    // The value must be a boxed dataType, or the unboxing throws.
                    return (dataType)value == dataType.LibraryMode;

                case null:
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Running Convert again inverts "isfalse", since negating twice restores the value.
            // Every other key simply reapplies its forward mapping.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
