/*
 * Reduces a collection of font families to those whose normal-style typeface resolves to a glyph
 * typeface, and returns them as a list sorted by Source. Input that is not an IReadOnlyCollection
 * of FontFamily yields UnsetValue, and ConvertBack passes values through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace GifClient.Converters {
    public class FontToSupportedGliph : System.Windows.Data.IValueConverter {
        public static readonly FontToSupportedGliph Instance = new FontToSupportedGliph();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is IReadOnlyCollection<System.Windows.Media.FontFamily> fontFamilies)) {
                return DependencyProperty.UnsetValue;
            }

            var list = new List<System.Windows.Media.FontFamily>();
            foreach (var fontFamily in fontFamilies) {
                try {
                    // A family that throws while being resolved is dropped silently, the same as
                    // one without a glyph typeface.
                    if (new System.Windows.Media.Typeface(fontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal)
                        .TryGetGlyphTypeface(out GlyphTypeface _))
                        list.Add(fontFamily);
                } catch (Exception) {

                }
            }
            // Sorting uses the default string comparer on each family's Source name.
            return list.OrderBy(o=>o.Source).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
