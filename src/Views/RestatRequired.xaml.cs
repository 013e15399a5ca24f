/*
 * Asks whether to restart now or later; both choices log the decision and close setup.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class RestatRequired : UserControl
    {
        public RestatRequired()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Service.Logger.Log<RestatRequired>("'Reboot required' but closing application with 'later' option.");
            Application.Current.Shutdown();
        }

        private void OnRebootClick(object sender, RoutedEventArgs e)
        {
            Service.Logger.Log<RestatRequired>("'Reboot required' closing application with 'Reboot' option.");

            // Asks shutdown.exe for a restart with zero delay.
            var processInfo = new ProcessStartInfo("shutdown.exe", "-r -t 0")
            {
                UseShellExecute = false
            };

            // Disposing at once only releases the process handle; setup does not wait for
            // shutdown.exe before exiting.
            using (Process.Start(processInfo))
            {
            }

            Application.Current.Shutdown();
        }
    }
}
