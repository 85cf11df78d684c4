using System.Globalization;
using System.Text.Json;

namespace GifClient.Util
{
    /// <summary>
    /// 程序设置，保存在 Documents/Gifify/config.json
    /// </summary>
    public class Config
    {
        private static readonly string _dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
        private static readonly string _file = Path.Combine(_dir, "config.json");

        /// <summary>
        /// Loaded once, on first use of the type. A missing, unreadable or malformed file, or JSON
        /// null, gives the default settings.
        /// </summary>
        public static Config Instance { get; } = Load();

        private static Config Load()
        {
            try
            {
                if (File.Exists(_file))
                {
                    return JsonSerializer.Deserialize<Config>(File.ReadAllText(_file)) ?? new Config();
                }
            }
            catch { }
            return new Config();
        }

        /// <summary>
        /// Writes the single Instance. IO errors are not caught here.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(Instance));
        }

        //输出目录（各工具启动时已建好的 Documents/Gifify）
        public string Outdir { get; set; } = _dir;

        //临时目录
        public string TempDir { get; set; } = Path.Combine(_dir, "temp");

        //界面语言: en 或 zh-CN
        public string Lang { get; set; } = CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? "zh-CN" : "en";

        //账号服务地址
        public string ApiUrl { get; set; } = "https://api.mimedor.com";

        /// <summary>
        /// Three parts, major.minor.build. System.Text.Json writes this get-only value to the file
        /// but ignores it on load.
        /// </summary>
        public string Version => typeof(Config).Assembly.GetName().Version.ToString(3);
    }
}
