/*
 * Returns the constant 1 for any FrameworkElement it is given; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ScaleConverters
{
  internal class AspectRatioConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A value that is not a FrameworkElement leaves element null, so the next line throws.
      FrameworkElement element = value as FrameworkElement;
      double ratio = element.ActualHeight / element.ActualWidth;
      if (ratio > 1.15)
      {
        ratio -= 0.15;
      }
      return 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

}
