/*
 * Turns a bound percent value into a fraction for WPF bindings; conversion works one way only,
 * since converting back throws.
 */
using System;
using System.Windows.Data;
using Base;

namespace Converters
{
	class PercentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Parses the value's string form and divides by 100, so 50 becomes 0.5.
			return double.Parse(value.ToString()) / 100d;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
