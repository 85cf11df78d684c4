/*
 * Picks a localized image by name, ignoring the bound value.
 */
using System.Windows.Media.Imaging;
using System;
using System.Windows.Data;

namespace GifClient.Converters
{
    [ValueConversion(typeof(string), typeof(BitmapImage))]
    public class LanguageToImageConverter : IValueConverter
    {
        public static readonly LanguageToImageConverter Instance = new LanguageToImageConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The language is "zh-CN" when the path of LanguageManager.CurrentLanguage.Source
            // contains that text; every other language uses "en".
            string languageCode = LanguageManager.CurrentLanguage.Source.LocalPath.Contains("zh-CN") ? "zh-CN" : "en";
            string imageName = parameter as string ?? "default"; // 允许通过参数指定图片名
            // Example: parameter "logo" under zh-CN gives "/Images/zh-CN/logo.png".
            string imagePath = $"/Images/{languageCode}/{imageName}.png";

            // The path without a language folder is tried only when building the first image
            // throws; an exception from the second attempt is not caught.
            try
            {
                // 尝试加载指定语言的图片
                return new BitmapImage(new Uri(imagePath, UriKind.Relative));
            }
            catch
            {
                // 如果失败，加载默认语言图片
                return new BitmapImage(new Uri("/Images/" + imageName + ".png", UriKind.Relative));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
