/*
 * Detects the WebView2 Runtime by its pv (version) value under the EdgeUpdate client key: per
 * machine (32-bit and 64-bit views) or per user. A missing, empty or 0.0.0.0 version is no install.
 */
using System.Linq;

namespace SetupHelper.Service
{
    public static class WebViewInstallationChecker
    {
        private const string ClientKey = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}\pv";

        private static readonly string[] _versionPaths =
        {
            @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\" + ClientKey,
            @"HKEY_LOCAL_MACHINE\SOFTWARE\" + ClientKey,
            @"HKEY_CURRENT_USER\Software\" + ClientKey,
        };

        public static bool IsWebViewVersionInstalled()
        {
            return _versionPaths
                .Select(path => RegistryService.GetRegistryValue(path)?.ToString())
                .Any(version => !string.IsNullOrEmpty(version) && version != "0.0.0.0");
        }
    }
}
