/*
 * Maps a bool to a colour name ("Green" for true, "White" for false) for one-way bindings;
 * ConvertBack always returns false, and a non-bool value fails the cast in Convert.
 */
using System;
using System.Windows.Data;

namespace 线路绘图工具
{
    [ValueConversion(typeof(bool), typeof(string))]
    class RelayStatusConverter : IValueConverter
    {
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return (bool)value ? "Green" : "White";
		}
		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return false;
		}
    }
}
