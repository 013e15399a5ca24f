/*
 * Exposes IsNet6, which is true only when the IsNet6Installer constant parses as boolean true;
 * text that does not parse gives false.
 */
namespace SetupHelper
{
    internal class InstallEnvironment
    {
        public static readonly bool IsNet6;

        static InstallEnvironment()
        {
            IsNet6 = bool.TryParse(ReplacingConstants.IsNet6Installer, out bool isNet6) && isNet6;
        }
    }
}
