/*
 * Multiplies values[0] by values[1]; the last factor is stored in the shared instance so
 * ConvertBack can divide by it and return both values.
 */
using System;
using System.Windows.Data;

namespace GifClient.Converters {
    public class ScaleConverter : System.Windows.Data.IMultiValueConverter {
        public static readonly ScaleConverter Default = new ScaleConverter();

        private double scale = 1;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                double val1 = System.Convert.ToDouble(values[0]);
                // The stored factor comes from the most recent Convert call of any binding using
                // this instance; e.g. 10 with 1.5 gives 15, and 15 converts back to {10, 1.5}.
                this.scale = System.Convert.ToDouble(values[1]);
                return val1 * this.scale;
            } catch {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture) {
                double val1 = System.Convert.ToDouble(value);
                return new object[] { val1 / this.scale, this.scale };
        }
    }
}
