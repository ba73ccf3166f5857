/*
 * Takes a margin from the binding parameter and subtracts it from a bound width, returning no less
 * than 0. An optional "*space" marker is removed from the parameter text, and it scales the margin
 * by the app's Space setting. A FrameworkElement value gets the margin itself back.
 */
using System;
using static LightLib.LightTextbox;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows.Data;
using System.Linq;

namespace LightLib
{
    public class MinusSpaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = parameter.f();
            double m = 0;
            bool usespace = false;

            if (str.Contains("*space"))
            {
                str = str.Replace("*space", "");
                usespace = true;
            }
                    
            // m stays 0 unless str.To(ref m) returns true, and only then is it scaled by Space.
            if(str.To(ref m))
            {
                if (usespace) m *= SettingsStore.AppSettings.Space;
            }

            if (value is FrameworkElement)
                return m;

            // A value that is not a double counts as width 0, so the result is 0. If m ends up 10,
            // a value of 100 gives 90 and a value of 5 gives 0.
            double w = 0;
            if (value is double) w = System.Convert.ToDouble(value.f());
            double ww = w - m;
            return ww < 0 ? 0 : ww;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
