using GifClient.Util;
using System.Windows;

namespace GifClient
{
    /// <summary>
    /// 界面语言：按 Config.Lang 选 Lang/en.xaml 或 Lang/zh-CN.xaml，App 启动时合并进资源
    /// </summary>
    public static class LanguageManager
    {
        public static ResourceDictionary CurrentLanguage { get; } = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/Lang/{(Config.Instance.Lang == "zh-CN" ? "zh-CN" : "en")}.xaml", UriKind.Absolute)
        };
    }
}
