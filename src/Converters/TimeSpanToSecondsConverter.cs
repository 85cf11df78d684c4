/*
 * Exposes a TimeSpan or Duration as a double count of seconds for display or editing, and converts
 * edited seconds back to the target property's type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GifClient.Converters
{
    /// <summary>
    /// 统一转换时间值为秒，便于显示
    /// </summary>
    internal class TimeSpanToSecondsConverter : System.Windows.Data.IValueConverter
    {
        public static TimeSpanToSecondsConverter Default { get; } = new TimeSpanToSecondsConverter();

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case TimeSpan ts:
                    return ts.TotalSeconds;
                case System.Windows.Duration d:
                    // Automatic and Forever durations carry no TimeSpan and show as 0.
                    return d.HasTimeSpan ? d.TimeSpan.TotalSeconds : 0;
                default:
                    return 0.0;
            }
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double dv))
                return 0.0;

            // Example: 1.5 seconds becomes 15,000,000 ticks; Convert.ToInt64 rounds the product to
            // the nearest tick.
            var ts = TimeSpan.FromTicks(System.Convert.ToInt64(TimeSpan.TicksPerSecond * dv));
            if (targetType == typeof(TimeSpan))
                return ts;

            if (targetType == typeof(System.Windows.Duration))
                return new System.Windows.Duration(ts);

            // Any other target type gets a new default instance.
            return Activator.CreateInstance(targetType);
        }
    }
}
