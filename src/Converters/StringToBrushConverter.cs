/*
 * Turns a color string into a Brush through BrushConverter, which accepts forms such as "#FF0000"
 * or "Red".
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GifClient.Converters {
    // String => Brush 转换器，屏蔽异常
    public class StringToBrushConverter : System.Windows.Data.IValueConverter {
        public static StringToBrushConverter Default { get; } = new StringToBrushConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var color = value as string;
            if (color != null) {
                try {
                    // A string that cannot be parsed throws inside ConvertFromString and ends as
                    // Transparent, so a bad color never breaks the binding.
                    return new System.Windows.Media.BrushConverter().ConvertFromString(color) as System.Windows.Media.Brush;
                } catch {
                    return System.Windows.Media.Brushes.Transparent;
                }
            } else {
                // A null or non-string value also gives Transparent.
                return System.Windows.Media.Brushes.Transparent;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
