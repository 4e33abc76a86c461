using System;
using System.Globalization;
using Xamarin.Forms;

namespace dalvetra
{
    /// <summary>
    /// Turns true into false and false into true; anything that is not true counts as false.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
