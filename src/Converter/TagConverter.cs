/*
 * One-way converter that returns the bound value's ToString() result. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Dalvanex.Converter
{
    public class TagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
