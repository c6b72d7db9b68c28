/*
 * WPF binding converter that returns true only when the bound value is an int below the integer
 * parsed from the string parameter, otherwise false.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace WECPOFLogic
{
	public class IntSmallerThan : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
			if (value is int && parameter is string && (int)value < Int32.Parse(parameter as string))
				return true;
			else return false;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
