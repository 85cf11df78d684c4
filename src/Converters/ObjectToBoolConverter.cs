/*
 * Matches a bound value against ConverterParameter by string form, e.g. an enum value Fast against
 * the parameter "Fast" gives true; a null value gives false, and ConvertBack writes null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GifClient.Converters {
    /// <summary>
    /// object转bool转换器
    /// </summary>
    public class ObjectToBool : System.Windows.Data.IValueConverter {
        public static ObjectToBool Default { get; } = new ObjectToBool();

        /// <summary>
        /// object转bool转换器
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return false;
            }
            return value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
