/*
 * Converts a bool for WPF bindings: true becomes Visible, false becomes Hidden, which keeps its
 * layout space, and any non-bool value becomes Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BelretecCoordinateTransformation
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
            }
            return Visibility.Collapsed;
        }
        /// <summary>
        /// Only one-way conversion is supported, so binding back to the source throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
