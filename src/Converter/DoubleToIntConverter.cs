/*
 * Binding converter that multiplies a double by the numeric converter parameter and rounds the
 * result to an int. ConvertBack divides by the same scale.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Dalvanex.Converter
{
	internal class DoubleToIntConverter : IValueConverter
	{
		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double scale;
			// A missing or unparsable parameter gives scale 1. For example, parameter "2.5" and
			// value 3.3 give Math.Round(8.25) = 8.
			if (!double.TryParse(parameter as string, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
				scale = 1;

			return (int)Math.Round(scale * (double)value);
		}
		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double scale;
			if (!double.TryParse(parameter as string, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
				scale = 1;
			return (int)value / scale;
		}
	}
}
