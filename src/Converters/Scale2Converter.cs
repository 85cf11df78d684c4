/*
 * Multiplies the bound value by the numeric ConverterParameter and divides on the way back, so
 * two-way bindings round trip: 50 with "2" gives 100, and 100 returns as 50.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GifClient.Converters {
    public class Scale2Converter : System.Windows.Data.IValueConverter {
        public static readonly Scale2Converter Default = new Scale2Converter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var d = System.Convert.ToDouble(value);
            var s = System.Convert.ToDouble(parameter);
            return d * s;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture) {
                    var d = System.Convert.ToDouble(value);
                    var s = System.Convert.ToDouble(parameter);
                    return d / s;
        }
    }
}
