/*
 * Negates a bool in both directions, so a two-way binding round trips between a flag and its
 * opposite, such as enabling a control while a flag is false.
 */
using System;
using System.Globalization;
using System.Windows;

namespace GifClient.Converters {
    /// <summary>
    /// 布尔倒转转换器
    /// </summary>
    public class InvertedBool : System.Windows.Data.IValueConverter {
        public static InvertedBool Default { get; } = new InvertedBool();

        /// <summary>
        /// 转换源绑定到目标属性，取反
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            bool boolValue;
            // A null or non-bool value gives UnsetValue, leaving the target at its fallback or
            // default value.
            if (value is bool)
                boolValue = (bool)value;
            else
                return DependencyProperty.UnsetValue;

            return !boolValue;
        }

        /// <summary>
        /// 转换返回时取反
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            bool boolValue;
            // ConvertBack mirrors Convert, negating again before writing to the source.
            if (value is bool)
                boolValue = (bool)value;
            else
                return DependencyProperty.UnsetValue;

            return !boolValue;
        }
    }
}
