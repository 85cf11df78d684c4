/*
 * Talks to a web API. It builds signed request headers, sends GET and POST requests, refreshes
 * access tokens, loads subscription and profile data into UserConfig.Instance, downloads the
 * avatar and reads or writes a value under the local-machine registry. GetHeaders computes the
 * signature before adding it and the Authorization header, so neither is part of the hash. The two
 * JSON helpers catch every exception and return null, and callers treat null as failure.
 * GetUserInfonAsync marks the user logged in and saves only after both of its requests come back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GifClient.Util
{
    public static class UrlHelp
    {
        /// <summary>
        /// Signature prepends Key to the joined header values before hashing, so the signature
        /// depends on it.
        /// </summary>
        private static string Key = "YOUR_SIGNING_KEY";

        /// <summary>
        /// BaseUrl is read from Config on each access, so a changed API address takes effect on the
        /// next request.
        /// </summary>
        public static string BaseUrl => Config.Instance.ApiUrl;
        public static string MacId => "00:00:00:00:00:00";
        public static string Application => "gifeditor";
        public static string ClientType => "desktop";
        public static string Country()
        {
            // The region comes from the current culture's name; for example "en-US" yields "US".
            return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
        }

        public static string ComputeMd5Hash(string input)
        {
            using MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hashBytes)
            {
                sb.Append(b.ToString("x2")); // 轉換為小寫十六進位
            }
            return sb.ToString();
        }

        public static string Signature(Dictionary<string, string> keyValues)
        {
            StringBuilder sb = new StringBuilder();
            // Entries are hashed in key order, not insertion order. Only values are joined, each
            // preceded by '&'. For example, x-po-a=1 and x-po-b=2 give "&1&2". The match uses
            // Contains, not StartsWith. Leaving out x-po-signature means the same result comes
            // back even after the signature has been added to the dictionary.
            foreach (KeyValuePair<string, string> keyValue in keyValues.OrderBy(o => o.Key).ToArray())
            {
                if (keyValue.Key.Contains("x-po-") && keyValue.Key != "x-po-signature")
                {
                    sb.Append('&');
                    sb.Append(keyValue.Value);
                }
            }

            string sstr = sb.ToString();
            return ComputeMd5Hash(Key + sstr);
        }

        public static Dictionary<string, string> GetHeaders(string accessToken = null)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // The timestamp is in whole seconds since the Unix epoch and is part of the signed
            // values, so each second yields a different signature.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Accept has no "x-po-" in its key, so Signature does not hash it; the eight x-po
            // entries are.
            dict.Add("Accept", "application/json");
            dict.Add("x-po-application", Application);
            dict.Add("x-po-version", Config.Instance.Version);
            dict.Add("x-po-channel", "microsoft_store");
            dict.Add("x-po-client-type", ClientType);
            dict.Add("x-po-device", MacId);
            dict.Add("x-po-country", Country());
            dict.Add("x-po-locale", Config.Instance.Lang);
            dict.Add("x-po-timestamp", timestamp.ToString());
            string sign = Signature(dict);
            dict.Add("x-po-signature", sign);
            // The bearer token is added after signing and is not covered by the signature.
            if (!string.IsNullOrEmpty(accessToken))
            {
                dict.Add("Authorization", "Bearer " + accessToken);
            }
            return dict;
        }

        /// <summary>
        /// Returns the response body whatever the HTTP status code; null means only that an
        /// exception occurred, for example a failed connection or a header that the request
        /// rejects.
        /// </summary>
        public static async Task<string?> GetJsonAsync<T>(string url, Dictionary<string, string>? headers = null)
        {
            try
            {
                using HttpClient httpClient = new();
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (headers != null)
                {
                    foreach (var keyValue in headers)
                    {
                        // Headers are added to the request, not the content, so only request-level
                        // header names are accepted here.
                        request.Headers.Add(keyValue.Key, keyValue.Value);
                    }
                }
                HttpResponseMessage? response = await httpClient.SendAsync(request);

                string responseBody = await response.Content.ReadAsStringAsync();
                return responseBody;
            }
            catch(Exception)
            {
                return null;
            }
        }

        public static async Task<string?> PostJsonAsync(string url, Dictionary<string, string> dict, Dictionary<string, string>? headers = null)
        {
            try
            {
                using HttpClient httpClient = new();
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                // The dictionary is sent as a JSON object body; an empty dictionary sends "{}".
                request.Content = JsonContent.Create(dict);
                if(headers != null)
                {
                    foreach (var keyValue in headers)
                    {
                        request.Headers.Add(keyValue.Key, keyValue.Value);
                    }
                }
                HttpResponseMessage? response = await httpClient.SendAsync(request);

                string responseBody = await response.Content.ReadAsStringAsync();
                return responseBody;
            }
            catch(Exception)
            {
                return null;
            }
        }

        public static async Task<(bool, string)> GetImage(string url)
        {
            using HttpClient http = new();
            try
            {
                // The avatar is always written to the same Photo.png, and FileMode.Create
                // truncates any earlier file. If the folder is missing, the exception is caught
                // and the result is (false, "").
                string photo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "Photo.png");
                var stream = await http.GetStreamAsync(url);
                using FileStream filestream = File.Open(photo, FileMode.Create);
                await stream.CopyToAsync(filestream);
                return (true, photo);
            }
            catch(Exception)
            {
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// Sends the current token as the bearer and reads the "status" field of the JSON body, not
        /// the HTTP status code. On 200 it returns data.access_token and an absolute UTC expiry;
        /// for example, expires_in=3600 gives now plus one hour. Any other outcome returns (null,
        /// null).
        /// </summary>
        public static async Task<(string?, DateTime?)> RefreshTokenAsync(string token)
        {
            var headers = GetHeaders(token);
            var res = await PostJsonAsync($"{BaseUrl}/api/v1/auth/refresh", new(), headers);
            if(res != null)
            {
                var json = JsonSerializer.Deserialize<JsonElement>(res);
                if (json.TryGetProperty("status", out JsonElement result) && result.GetInt32() == 200)
                {
                    //token
                    string accessToken = json.GetProperty("data").GetProperty("access_token").GetString()!;
                    int expiresIn = json.GetProperty("data").GetProperty("expires_in").GetInt32();
                    DateTime expiresUtc = DateTime.UtcNow.AddSeconds(expiresIn);
                    return (accessToken, expiresUtc);
                }
            }
            return (null,null);
        }

        /// <summary>
        /// Fetches the subscription first. On status 200 it sets EndTime, which recomputes IsVip,
        /// and any error reading ends_at is ignored. It then fetches the profile and fills Uid,
        /// Email, Nickname and Photo.
        /// </summary>
        public static async Task<bool> GetUserInfonAsync(string token)
        {
            var headers = GetHeaders(token);
            //vip info
            var res = await GetJsonAsync<string>(BaseUrl + "/api/v1/my-subscriptions/" + Application, headers);
            // A transport failure here returns false before the profile is requested.
            if (res == null) return false;

            var json = JsonSerializer.Deserialize<JsonElement>(res);
            if (json.TryGetProperty("status", out JsonElement result) && result.GetInt32() == 200)
            {
                try
                {
                    // 找到 data.ends_at
                    var data = json.GetProperty("data");
                    UserConfig.Instance.EndTime = data.GetProperty("ends_at").GetDateTime();
                }
                catch(Exception)
                {

                }
            }

            //user info
            res = await GetJsonAsync<string>(BaseUrl + "/api/v1/user/info", headers);
            if (res == null) return false;

            json = JsonSerializer.Deserialize<JsonElement>(res);
            if (json.TryGetProperty("status", out JsonElement result1) && result1.GetInt32() == 200)
            {
                var data = json.GetProperty("data");

                UserConfig.Instance.Uid = data.GetProperty("id").GetInt32();
                UserConfig.Instance.Email = data.GetProperty("email").GetString()!;
                // A JSON null name falls back to the email.
                UserConfig.Instance.Nickname = data.GetProperty("name").GetString()
                    ?? UserConfig.Instance.Email;

                //Photo
                string avatar = data.GetProperty("avatar").GetString()!;
                (bool success, string phoPath) = await GetImage(avatar);
                // If the avatar download fails, the previously stored Photo is kept.
                if (success)
                {
                    UserConfig.Instance.Photo = phoPath;
                }
            }
            else
            {
                // A non-200 profile response returns false, though EndTime may already have been
                // updated above.
                return false;
            }
            // Reached only after the profile succeeded; Save then persists everything gathered,
            // including the new login state.
            UserConfig.Instance.IsLogin = true;
            UserConfig.Save();

            return true;
        }

        /// <summary>
        /// Looks in the 64-bit registry view first and falls back to the 32-bit view when the key
        /// is absent there. Returns the PackageName value as an object, since GetValue is untyped,
        /// or an empty string when the key is missing or any error occurs.
        /// </summary>
        public static object GetRegistry()
        {
            object value = string.Empty;
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry64);
                Microsoft.Win32.RegistryKey? softKey = hklm.OpenSubKey(@"SOFTWARE\calrinor_GIF", false);
                // In case when it is running at 32 bit OS.
                if (softKey == null)
                {
                    hklm.Dispose();
                    hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                        Microsoft.Win32.RegistryHive.LocalMachine,
                        Microsoft.Win32.RegistryView.Registry32);
                    softKey = hklm.OpenSubKey(@"SOFTWARE\calrinor_GIF", false);
                }

                if (softKey != null)
                {
                    value = softKey.GetValue("PackageName", "");
                }

                softKey?.Dispose();
                hklm?.Dispose();

                return value;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Writes Uid only when the key exists and has no Uid yet, so the first value stored is
        /// kept. The view is chosen by the OS bitness. Writing under the local machine hive usually
        /// needs elevated rights, and any failure is silently ignored.
        /// </summary>
        public static void SetRegistry(string uid)
        {
            if (string.IsNullOrEmpty(uid)) return;
            //HKEY_LOCAL_MACHINE\SOFTWARE\calrinor_GIF
            Microsoft.Win32.RegistryKey? hklm;
            if (Environment.Is64BitOperatingSystem)
            {
                hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32);
            }
            try
            {
                using Microsoft.Win32.RegistryKey? setting = hklm.OpenSubKey(@"SOFTWARE\calrinor_GIF", true);
                if (setting != null && setting.GetValue("Uid") == null)
                {
                    setting.SetValue("Uid", uid);
                }
            }
            catch
            {

            }
            hklm?.Dispose();
        }
    }
}
