/*
 * Turns a number into either a one-decimal label or an integer capped at 100, with the mode picked
 * by the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PercentConverters
{
  internal class PercentConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      int count;
      double number;
      if (parameter?.ToString() == StringDecoder.StringTable.eeVlRkjkjF(unchecked(-(-12001090)) ^ 12002314))
      {
        if (double.TryParse(value?.ToString(), out number))
        {
          number = (number == 0d ? 0.1 : number);
          string format = StringDecoder.StringTable.eeVlRkjkjF(-1370536621 ^ -1370522103);
          // For example, 3.47 gives Floor(34.7) = 34, so 3.4; a zero input was raised to 0.1
          // above.
          double rounded = Math.Floor(number * 10) / 10;
          return string.Format(format, rounded.ToString(), StringDecoder.StringTable.eeVlRkjkjF(unchecked(-(473736235)) ^ -473735001));
        }
        return null;
      }
      // value must be a boxed double; 99.6 truncates to 99, plus one is 100, and 150 gives 151,
      // which is clamped to 100.
      count = (int)(double)value + 1;
      return count > 100 ? 100 : count;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
