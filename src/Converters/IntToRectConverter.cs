/*
 * Builds a Rect from bound numbers: two values are a width and height at the origin, four are x,
 * y, width and height. Fewer than two values give UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GifClient.Converters {
    public class IntToRect : System.Windows.Data.IMultiValueConverter {
        public static readonly IntToRect Instance = new IntToRect();


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values.Length < 2)
                return DependencyProperty.UnsetValue;
            double x, y, w, h;
            // Example: values (100, 50) give a Rect at (0, 0) sized 100 by 50; with three values
            // the third is ignored.
            if (values.Length < 4) {
                // A boxed double or a boxed int is used as is; any other type, including a string
                // or null, becomes 0.
                w = values[0] as double? ?? values[0] as int? ?? 0;
                h = values[1] as double? ?? values[1] as int? ?? 0;
                return new Rect(new Point(0, 0), new Size(w, h));
            }
            x = values[0] as double? ?? values[0] as int? ?? 0;
            y = values[1] as double? ?? values[1] as int? ?? 0;
            w = values[2] as double? ?? values[2] as int? ?? 0;
            h = values[3] as double? ?? values[3] as int? ?? 0;
            // Negative infinity in any of the four values yields Rect.Empty instead of a
            // rectangle.
            if (double.IsNegativeInfinity(x) || double.IsNegativeInfinity(y) || double.IsNegativeInfinity(w) ||
               double.IsNegativeInfinity(h))
                return Rect.Empty;
            return new Rect(new Point(x, y), new Size(w, h));
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
