/*
 * Success screen whose Close button launches the installed application through explorer and then
 * exits setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.InstallRequirements;
using SetupHelper.Platform;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class EndSuccess : UserControl
    {
        public EndSuccess()
        {
            InitializeComponent();
        }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the shortcut when its file exists; otherwise the executable path is passed
                // to explorer.
                var launchPath = File.Exists(PelvatoInstaller.ShortcutPath()) ? PelvatoInstaller.ShortcutPath() : PelvatoInstaller.ExePath();

                var appLauncher = new ProcessStartInfo("explorer", launchPath);

                using (var explorerProcess = Process.Start(appLauncher))
                {
                    // Polls every 200 ms, for at most 30 seconds, until at least one process named
                    // ApplicationPlatform.Name is running.
                    for (var polls = 0; polls < 150 && Process.GetProcessesByName(ApplicationPlatform.Name).Length < 1; polls++)
                    {
                        Thread.Sleep(200);
                    }

                    explorerProcess?.Close();
                }
            }
            catch (Exception ex)
            {
                Service.Logger.Log<EndSuccess>(ex);
            }
            finally
            {
                // Runs both on success and after a logged exception, so setup always exits after
                // Close.
                Application.Current?.Shutdown();
            }
        }
    }
}
