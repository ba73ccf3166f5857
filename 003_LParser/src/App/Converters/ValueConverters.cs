/*
 * Static WPF binding converters, each built once by name and then reused. Most wrap a lambda in
 * FuncValueConverter through ConvertCore, while IntToDate goes through ConvertSpecial, which
 * creates an instance of the given converter type. Both helpers check the shared cache dictionary
 * by key first, so every later read of a property returns the instance that was stored first. The
 * lambdas unbox their input directly, so a bound value of any other type makes the cast throw.
 */
namespace App.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using App.Utilities;

    /// <summary>
    /// Each property body runs on every access, but after the first read it only looks up the
    /// cached converter.
    /// </summary>
    internal static class ValueConverters
    {
        /// <summary>
        /// Returns bool
        /// </summary>
        public static IValueConverter NullToFalse => ConvertCore(nameof(NullToFalse), value => value != null);

        /// <summary>
        /// Returns bool
        /// </summary>
        public static IValueConverter ZeroToFalse => ConvertCore(nameof(ZeroToFalse), value => (int)value != 0);

        /// <summary>
        /// Returns bool
        /// </summary>
        public static IValueConverter NotFalse => ConvertCore(nameof(NotFalse), value => !(bool)value);

        /// <summary>
        /// Returns int
        /// </summary>
        public static IValueConverter Index => ConvertCore(nameof(Index), value => (int)value + 1);

        /// <summary>
        /// Input value as bool
        /// </summary>
        public static IValueConverter FalseToHidden => ConvertCore(nameof(FalseToHidden), value => (bool)value ? Visibility.Visible : Visibility.Hidden);

        /// <summary>
        /// Input value as bool
        /// </summary>
        public static IValueConverter FalseToCollapsed => ConvertCore(nameof(FalseToCollapsed), value => (bool)value ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>
        /// Input value as bool
        /// </summary>
        public static IValueConverter TrueToCollapsed => ConvertCore(nameof(TrueToCollapsed), value => (bool)value ? Visibility.Collapsed : Visibility.Visible);

        /// <summary>
        /// Input value as int
        /// </summary>
        public static IValueConverter ZeroToCollapsed => ConvertCore(nameof(ZeroToCollapsed), value => ((int)value == 0) ? Visibility.Collapsed : Visibility.Visible);

        /// <summary>
        /// A null or unparsable value gives an empty string; otherwise the long date text is
        /// wrapped in fixed prefix and suffix text.
        /// </summary>
        public static IValueConverter ToLongDate => ConvertCore(nameof(ToLongDate), value =>
        {
            if (DateTime.TryParse(value?.ToString(), out DateTime date))
                return "'s " + date.ToLongDateString() + "s";
            return "";
        });

        /// <summary>
        /// Built from a type rather than a lambda because IntToDateConverter has its own Convert
        /// and ConvertBack.
        /// </summary>
        public static IValueConverter IntToDate => ConvertSpecial(nameof(IntToDate), typeof(IntToDateConverter));

        public static IValueConverter SizeToString => ConvertCore(nameof(SizeToString), value =>
        {
            // The unbox works only for a boxed long; an int value throws.
            long size = (long)value;

            // Zero gives an empty string. Sizes up to 1048576 bytes are shown in kB, so 1536 gives
            // 1.5 kB and 1048576 itself gives 1,024.0 kB under a culture with comma group
            // separators.
            if (size == 0)
                return "";
            else if (size <= 1048576)
                return (size / 1024.0).ToString("n1").Trim() + " kB";
            else if (size <= 1073741824)
                return (size / 1048576.0).ToString("n1").Trim() + " MB";
            else
                return (size / 1073741824.0).ToString("n2").Trim() + " GB";
        });

        /// <summary>
        /// A method rather than a cached property, so every call returns a new converter.
        /// </summary>
        public static IValueConverter Identity() => new FuncValueConverter(value => value);

        #region Functions

        /// <summary>
        /// The key decides reuse: a second call with the same key returns the stored converter and
        /// ignores the new lambda.
        /// </summary>
        private static IValueConverter ConvertCore(string key, Func<object, object> convertFunc)
        {
            if (cache.TryGetValue(key, out IValueConverter converter))
                return converter;

            converter = new FuncValueConverter(convertFunc);
            cache.Add(key, converter);
            return converter;
        }

        private static IValueConverter ConvertSpecial(string key, Type type)
        {
            if (cache.TryGetValue(key, out IValueConverter converter))
                return converter;

            // The "as" cast stores null when the type does not implement IValueConverter.
            converter = Activator.CreateInstance(type) as IValueConverter;
            cache.Add(key, converter);
            return converter;
        }

        /// <summary>
        /// Shared by ConvertCore and ConvertSpecial, so keys must be unique across both.
        /// </summary>
        private static Dictionary<string, IValueConverter> cache = new Dictionary<string, IValueConverter>();

        #endregion

        #region Classes

        public class FuncValueConverter : IValueConverter
        {
            private Func<object, object> _convertFunc;

            public FuncValueConverter(Func<object, object> convertFunc)
            {
                _convertFunc = convertFunc;
            }

            /// <summary>
            /// The stored lambda is applied to the bound value; the other arguments are ignored.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => _convertFunc?.Invoke(value);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => null;
        }

        public class IntToDateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null source passes through as null instead of failing the int unbox.
                if (value == null)
                    return null;
                else
                    return GeneralHelpers.IntToDate((int)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The reverse step turns the target value into a string, or into null when the
                // value is null, before parsing.
                return GeneralHelpers.ParseDateDigits(value?.ToString());
            }
        }

        #endregion
    }
}
