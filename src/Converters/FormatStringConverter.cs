/*
 * Formats one value with a format string taken from the binding itself, using the binding culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GifClient.Converters {
    /// <summary>
    /// String.Format() 转换器, convert[0]指定要使用的字符串
    /// </summary>
    public class FormatStringConverter : System.Windows.Data.IMultiValueConverter {
        public static FormatStringConverter Default { get; } = new FormatStringConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            string format = values[0] as string;
            if (format != null) {
                // Only values[1] is formatted; e.g. a format of "{0} px" with 12 gives "12 px".
                object v0 = values[1];
                if (v0 != null)
                    return string.Format(culture, format, v0);
            }

            // A missing format or a null argument gives UnsetValue, so the target falls back to
            // its fallback or default value.
            return DependencyProperty.UnsetValue;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
