/*
 * Negates a bool for Xamarin.Forms data binding in both directions, so a true source shows as
 * false and back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace phoneApp.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed bool because the unboxing cast accepts no other type.
            // ConvertBack instead returns non-bool values unchanged.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool boolValue ? !boolValue : value;
        }
    }
}
