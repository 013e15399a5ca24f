/*
 * Holds fixed build-wide string settings; InstallEnvironment parses IsNet6Installer as text into a
 * boolean when that type initializes.
 */
namespace SetupHelper
{
    internal class ReplacingConstants
    {
        public const string DownloadUrlBasePart = "https://installers.example/OfficeInstaller";
        public const string PlatformId = "Pelvato";
        public const string IsNet6Installer = "True";
        public const string Environment = "live";
        public const string Region = "GB";
    }
}
