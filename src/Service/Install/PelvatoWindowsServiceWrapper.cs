/*
 * The platform's Windows service, {ApplicationPlatform.Name}Service. It counts as installed when
 * its registration under the Services key has an ImagePath.
 */
using SetupHelper.Platform;

namespace SetupHelper.Service.Install
{
    public class PelvatoWindowsServiceWrapper
    {
        public string ServiceName => ApplicationPlatform.Name + "Service";

        public bool IsInstalled()
        {
            return RegistryService.GetRegistryValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\{ServiceName}\ImagePath") != null;
        }
    }
}
