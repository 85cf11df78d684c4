/*
 * Chooses between Visible and Hidden from a bound value. The Default instance shows the element
 * when the value's string form equals ConverterParameter; the Inverse instance ignores the
 * parameter and shows any non-null value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GifClient.Converters {
    public class ObjectToVisibility : System.Windows.Data.IValueConverter {
        public static ObjectToVisibility Default { get; } = new ObjectToVisibility();
        public static ObjectToVisibility Inverse { get; } = new ObjectToVisibility() { AnyShow = true };

        private bool AnyShow;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (AnyShow)
                return value == null ? Visibility.Hidden : Visibility.Visible;
            if (value == null)
                return Visibility.Hidden;
            // string.Equals(object) is true only for a string parameter with the same text, so a
            // non-string parameter never matches.
            return value.ToString().Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
