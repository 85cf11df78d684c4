/*
 * Shows an element when the bound value equals ConverterParameter and hides it otherwise, using
 * Hidden so it keeps its layout space; the Inverse instance flips the result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GifClient.Converters {
    public class EnumToVisibility : System.Windows.Data.IValueConverter {
        public static EnumToVisibility Default { get; } = new EnumToVisibility();
        public static EnumToVisibility Inverse { get; } = new EnumToVisibility() { inverse = true };

        private bool inverse;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (inverse)
                return value == null || !value.Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
            if (value == null)
                return Visibility.Hidden;
            return value.Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
