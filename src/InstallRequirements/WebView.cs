/*
 * Handles the WebView2 runtime prerequisite, handing detection to WebViewInstallationChecker and
 * installation to ExternalProcessExecutor. A detection failure is logged and read as not
 * installed. The download step skips this package whenever detection reports it present.
 */
using System;

namespace SetupHelper.InstallRequirements
{
    class WebView : InstallRequirement
    {
        public override void Log(object message)
        {
            Service.Logger.Log<WebView>(message);
        }

        private int AnticipatedMaxInstallTimeInSeconds { get; } = 5000;

        public override string RelativeFilePath => "prereq/WebView/MicrosoftEdgeWebview2Setup.exe";

        public override bool IsInstalled()
        {
            Log("Checking if required WebView is installed.");
            var isInstalled = IsWebViewVersionInstalled();
            Log("WebView installed=" + isInstalled);
            return isInstalled;
        }

        /// <summary>
        /// Shared by IsInstalled and RequiresDownload; any exception from the checker yields false,
        /// which makes RequiresDownload true.
        /// </summary>
        private bool IsWebViewVersionInstalled()
        {
            try
            {
                var result = Service.WebViewInstallationChecker.IsWebViewVersionInstalled();

                if (result)
                {
                    Log($"WebView2 installation found.");
                }
                else
                {
                    Log($"WebView installation not detected.");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log($"Cannot get the webview version {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Evaluated on every read, so each access repeats the installation check.
        /// </summary>
        public override bool RequiresDownload => !IsWebViewVersionInstalled();

        private static string InstallationArguments => " /silent /install";

        private string InstallationExecutable => LocalFilePath;

        /// <summary>
        /// Exceptions from the executor are not caught here and reach the caller; a normal return
        /// is reported as success.
        /// </summary>
        public override Service.CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            Service.ExternalProcessExecutor.Install(InstallationExecutable, InstallationArguments, AnticipatedMaxInstallTimeInSeconds, reportProgress);
            return Service.CheckResult.Success;
        }
    }
}
