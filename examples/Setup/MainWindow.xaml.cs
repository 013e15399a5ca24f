/*
 * Hosts the SetupHelper screens in a DockPanel, which each screen replaces itself in. It starts with
 * the Warning, followed by CloseApplications while the platform's program runs, else the Downloader.
 * Closing is refused while installing, and cancels a download in progress.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Platform;
using SetupHelper.Service;
using SetupHelper.Views;

namespace Setup
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ApplicationPlatform.Resources });
            Title = ApplicationPlatform.Name;

            var blockingNames = ProcessHandler.GetRunningProcesses().Select(p => p.DisplayName).ToList();
            UserControl next = blockingNames.Count > 0 ? new CloseApplications(blockingNames) : (UserControl)new Downloader();
            var message = $"Setup will close {ApplicationPlatform.Name} and install the components it needs.";

            ScreenPanel.Children.Add(new Warning(message, NextStepType.Continue, next));
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            var installer = ScreenPanel.Children.OfType<Installer>().FirstOrDefault();
            if (installer != null)
            {
                e.Cancel = true;
                installer.ShowDontCloseWarning();
            }

            ScreenPanel.Children.OfType<Downloader>().FirstOrDefault()?.CancelDownload();
        }
    }
}
