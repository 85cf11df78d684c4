/*
 * Keeps the signed-in user's session in one shared instance. The instance is loaded from a JSON
 * file under Documents when the type is first touched and written back by Save. The static
 * constructor starts with an empty instance when the file was last written more than 10 hours ago,
 * cannot be parsed or holds JSON null. GetAccessToken returns the stored token while it is
 * unexpired and otherwise asks UrlHelp to refresh it, saving any new token. Setting EndTime
 * recomputes IsVip, whose setter publishes "isvip" or "novip" through MessageBroker.Default so
 * subscribers can react.
 */
using Reactive.Bindings.Notifiers;
using GifClient.ViewModels;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GifClient.Util
{
    public class UserConfig: BindableBase
    {
        private static readonly string _appData;
        // 靜態建構式，程式啟動時自動執行
        static UserConfig()
        {
            // Despite the .bin extension, the file holds plain UTF-8 JSON bytes, because
            // BinaryWriter.Write(byte[]) writes raw bytes with no length prefix.
            _appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GifAdvanced", "user.bin");
            if (File.Exists(_appData))
            {
                var fileInfo = new FileInfo(_appData);
                // Save rewrites the file each time, so every save restarts the 10-hour window. For
                // example, a file saved at 08:00 is ignored at 18:01 the same day.
                if(fileInfo.LastWriteTime < DateTime.Now.AddHours(-10))
                {
                    Instance = new UserConfig();
                    return;
                }
                using FileStream fsRead = new FileStream(_appData, FileMode.Open);
                using BinaryReader binaryReader = new BinaryReader(fsRead, System.Text.Encoding.UTF8);
                byte[] bytes = new byte[fsRead.Length];
                binaryReader.Read(bytes, 0, bytes.Length);
                string json = System.Text.Encoding.UTF8.GetString(bytes);
                try
                {
                    // Deserialize returns null for the JSON literal null; the check below catches
                    // that as well as a parse failure.
                    Instance = JsonSerializer.Deserialize<UserConfig>(json)!;
                }
                catch { }
            }
            // Covers a missing file, unreadable content and a null result.
            if(Instance == null)
            {
                Instance = new UserConfig();
            }
        }

        /// <summary>
        /// Ensures that the folder and file exist, stamps LoginDt with local time and overwrites
        /// the file with the serialized Instance, using the JsonPropertyName names. Any error
        /// during writing is swallowed.
        /// </summary>
        public static void Save()
        {
            if (!File.Exists(_appData))
            {
                //檢查直接是否存在，若不存在則創建
                var directory = Path.GetDirectoryName(_appData);
                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory!);
                }
                File.Create(_appData).Dispose();
            }
            try
            {
                Instance.LoginDt = DateTime.Now;
                string json = JsonSerializer.Serialize(Instance);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
                using FileStream fsWrite = new FileStream(_appData, FileMode.Create);
                using BinaryWriter binaryWriter = new BinaryWriter(fsWrite, System.Text.Encoding.UTF8);
                binaryWriter.Write(bytes);
                binaryWriter.Close();
            }
            catch { }
        }

        /// <summary>
        /// Removes the file, then saves a fresh empty instance, so the file exists again holding
        /// defaults. Code that kept a reference to the old Instance still sees the old data.
        /// </summary>
        public static void Delete()
        {
            if (File.Exists(_appData))
            {
                File.Delete(_appData);
            }
            Instance = new UserConfig();
            Save();
        }

        /// <summary>
        /// AccessToken
        /// </summary>
        [JsonPropertyName("at")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("ei")]
        public DateTime? ExpiresIn { get; set; }

        /// <summary>
        /// Returns null when no token or expiry is stored. A token is returned as-is until its
        /// expiry passes. After that it is refreshed; if the refresh yields no token, the stored
        /// expired token is still returned.
        /// </summary>
        public async Task<string?> GetAccessToken()
        {
            if (ExpiresIn == null || string.IsNullOrEmpty(AccessToken)) return null;

            if (ExpiresIn > DateTime.UtcNow)
            {
                return AccessToken;
            }

            (string? at,DateTime? ei) = await UrlHelp.RefreshTokenAsync(AccessToken);
            if (!string.IsNullOrEmpty(at))
            {
                AccessToken = at;
                ExpiresIn = ei;
                Save();
            }
            return AccessToken;
        }

        /// <summary>
        /// User ID
        /// </summary>
        [JsonPropertyName("uid")]
        public int? Uid { 
            get; 
            set; 
        }

        private DateTime? endTime;

        /// <summary>
        /// The setter recomputes IsVip from the time left: for example, an end two hours ahead
        /// gives TotalDays of about 0.08, which is above zero, so the user is VIP. Setting null
        /// leaves IsVip unchanged. This property has no JsonPropertyName, so it is serialized as
        /// "EndTime", and loading it runs this setter.
        /// </summary>
        public DateTime? EndTime
        {
            get { return endTime; }
            set {
                SetProperty(ref endTime, value);
                if (endTime.HasValue)
                {
                    try
                    {
                        var timeSpan = endTime.Value - DateTimeOffset.UtcNow;
                        IsVip = timeSpan.TotalDays > 0;
                    }
                    catch 
                    { 
                    }
                }
            }
        }

        [JsonPropertyName("nickpath")]
        public string? Photo { get; set; }

        [JsonPropertyName("openid")]
        public string? Email { get; set; }

        [JsonPropertyName("username")]
        public string? Nickname { get; set; }

        /// <summary>
        /// Save overwrites this with the local time on every save.
        /// </summary>
        public DateTime? LoginDt { get; set; }

        private bool isVip;
        /// <summary>
        /// The private setter is not used by System.Text.Json without JsonInclude, so "p" is
        /// written but not read back; after loading, IsVip comes from the EndTime setter.
        /// </summary>
        [JsonPropertyName("p")]
        public bool IsVip
        {
            get { return isVip; }
            private set { 
                SetProperty(ref isVip, value);
                // Published on every assignment, whether or not the value changed.
                MessageBroker.Default.Publish(value ? "isvip" :"novip");
            }
        }

        private bool isLogin;
        [JsonPropertyName("l")]
        public bool IsLogin
        {
            get { return isLogin; }
            set { SetProperty(ref isLogin, value); }
        }

        /// <summary>
        /// Set by the static constructor and replaced by Delete; other code can only read it.
        /// </summary>
        public static UserConfig Instance { get; private set; }
    }
}
