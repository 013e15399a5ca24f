/*
 * Checks after the installers ran that the platform's Windows service is registered.
 */
namespace SetupHelper.Service.Install
{
    public class SuccessChecker
    {
        private readonly PelvatoWindowsServiceWrapper _serviceWrapper;

        public SuccessChecker(PelvatoWindowsServiceWrapper serviceWrapper)
        {
            _serviceWrapper = serviceWrapper;
        }

        public bool InstallationSuccessful()
        {
            var isInstalled = _serviceWrapper.IsInstalled();
            Logger.Log<SuccessChecker>($"Service {_serviceWrapper.ServiceName} installed={isInstalled}.");
            return isInstalled;
        }
    }
}
