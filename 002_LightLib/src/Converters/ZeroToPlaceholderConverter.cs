/*
 * Shows a placeholder string from the string table in place of zero values and leaves other values
 * as they are.
 */
using System;
using System.Windows.Data;

namespace Converters {
	class ZeroToPlaceholderConverter : IValueConverter {
		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// A null value becomes an empty string, which fails to parse, so null passes through
			// unchanged.
			if (double.TryParse(System.Convert.ToString(value), out double number) && number == 0.0)
				return StringDecoder.StringTable.Get(-798637235 ^ -798626879);
			return value;
		}
		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return null;
		}
	}
}
