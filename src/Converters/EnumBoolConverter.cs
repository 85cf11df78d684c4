/*
 * Binds an enum value to a check state, e.g. for radio buttons: true when the value equals
 * ConverterParameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GifClient.Converters {
    public class EnumToBool : System.Windows.Data.IValueConverter {
        public static EnumToBool Default { get; } = new EnumToBool();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null)
                return false;
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Unchecking returns Binding.DoNothing, so only the option being checked writes its
            // parameter back to the source.
            if (!value.Equals(true))
                return Binding.DoNothing;
            return parameter;
        }
    }
}
