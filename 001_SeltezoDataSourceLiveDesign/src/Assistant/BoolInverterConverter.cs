/*
 * WPF value converter that negates a boolean in both binding directions, so a view can bind to the
 * opposite of a flag: true becomes false and false becomes true. Any non-boolean value, null
 * included, throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool s = (bool)value;
                return !s;
            }

            throw new NotSupportedException("Value is not a boolean");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool s = (bool)value;
                return !s;
            }

            throw new NotSupportedException("Value is not a boolean");
        }
    }
}
