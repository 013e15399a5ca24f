/*
 * Opens the culture-specific ConnectToTechnicianUrl resource string through Process.Start, which
 * hands it to the shell.
 */
using System.Diagnostics;
using System.Globalization;
using SetupHelper.Properties;

namespace SetupHelper.Service
{
    public static class ConnectToTechnicianHelper
    {
        public static void ConnectToTechnician()
        {
            Process.Start(Resources.ResourceManager.GetString("ConnectToTechnicianUrl", CultureInfo.CurrentCulture));
        }
    }
}
