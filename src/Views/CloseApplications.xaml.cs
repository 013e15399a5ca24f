/*
 * Shows the names of processes that block setup and lets the user retry or quit. Retry asks
 * ProcessHandler again. If nothing is running, this control is swapped for a Downloader in the
 * parent DockPanel; otherwise the list is redrawn with the display names that are still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SetupHelper.Service;

namespace SetupHelper.Views
{
    public partial class CloseApplications : UserControl
    {
        public CloseApplications(IReadOnlyCollection<string> blockingProcessesNames)
        {
            InitializeComponent();
            RefreshBlockingProcessesListView(blockingProcessesNames);
        }

        private void RefreshBlockingProcessesListView(IEnumerable<string> blockingProcessesNames)
        {
            // Clearing first makes a retry replace the old list instead of adding to it.
            this.ListViewCurrentlyBlockingApplications.Items.Clear();

            foreach (var name in blockingProcessesNames)
            {
                ListViewCurrentlyBlockingApplications.Items.Add("    •  " + name);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void LoadNextScreen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var downloader = new Downloader();

                // Parent must be a DockPanel, or the cast throws.
                var parent = (DockPanel)Parent;

                parent.Children.Add(downloader);
                parent.Children.Remove(this);
            });
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            // Each Retry checks the processes again, so a user who closes one of two blocking
            // programs still sees the other one listed.
            var processes = ProcessHandler.GetRunningProcesses().ToList();

            if (processes.Count == 0)
            {
                LoadNextScreen();
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshBlockingProcessesListView(processes.ConvertAll(b => b.DisplayName));
            }));
        }
    }
}
