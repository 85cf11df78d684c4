/*
 * Turns a zero-based int index in values[0] into one-based display text, e.g. 0 becomes "1"; any
 * other value gives an empty string and later values are ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GifClient.Converters {
    public class IndexToNumberConverter : System.Windows.Data.IMultiValueConverter {
        public static IndexToNumberConverter Default { get; } = new IndexToNumberConverter();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values[0] is int index) {
                return (index + 1).ToString();
            }
            else
                return string.Empty;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
