/*
 * Reads and writes five proxy values as strings under one current-user registry key, with the
 * booleans written through ToString and read back with bool.Parse.
 */
using Microsoft.Win32;

namespace IxbeZo.Http
{
    /// <summary>
    /// プロキシ設定. HKCU\Software\IxbeZo\Proxy に保存し、ConnectCloud が接続時に読む.
    /// </summary>
    public static class ProxyServer
    {
        private const string KEY_NAME = "Software\\IxbeZo\\Proxy";

        /// <summary>
        /// 保存されていなければ、プロキシなし・認証なし・空文字を返す.
        /// </summary>
        public static void GetFromRegistry(out bool useProxy, out string url, out bool useAuth, out string account, out string password)
        {
            // When the key is absent OpenSubKey returns null, so each ?. yields null and ??
            // supplies the default.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_NAME, false))
            {
                // bool.Parse accepts the True or False text that SetToRegistry writes, in any
                // letter case; any other text throws FormatException.
                useProxy = bool.Parse((string)key?.GetValue("useProxy") ?? "false");
                url = (string)key?.GetValue("url") ?? "";
                useAuth = bool.Parse((string)key?.GetValue("useAuth") ?? "false");
                account = (string)key?.GetValue("account") ?? "";
                password = (string)key?.GetValue("password") ?? "";
            }
        }

        public static void SetToRegistry(bool useProxy, string url, bool useAuth, string account, string password)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, and each SetValue
            // overwrites the value already stored under that name.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_NAME))
            {
                key.SetValue("useProxy", useProxy.ToString());
                key.SetValue("url", url);
                key.SetValue("useAuth", useAuth.ToString());
                key.SetValue("account", account);
                key.SetValue("password", password);
            }
        }
    }
}
