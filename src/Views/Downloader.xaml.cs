/*
 * Downloads the install requirements on a thread-pool task while showing progress. It then
 * replaces itself with the Installer screen on success, or with the EndError screen on a false
 * result or an exception. The Cancel button and the task share one CancellationTokenSource.
 * Progress reports reach the UI thread through Progress<T>, because it is created on that thread
 * in DownloadFilesOnBackgroundThread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using SetupHelper.Service;
using SetupHelper.Service.Download;
using SetupHelper.Service.Progress;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class Downloader : UserControl
    {
        private readonly CancellationTokenSource _downloadCancellationTokenSource;

        public Downloader()
        {
            InitializeComponent();
            _downloadCancellationTokenSource = new CancellationTokenSource();

            Loaded += Downloader_Loaded;
        }

        public void CancelDownload()
        {
            _downloadCancellationTokenSource.Cancel();
        }

        private void Downloader_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the control re-enters the visual tree, so
            // unsubscribing keeps the download from starting twice.
            Loaded -= Downloader_Loaded;
            // Runs synchronously on the UI thread and finishes before the download task starts.
            EnvironmentChecker.CheckAndRemoveInvalidProductKeys();
            DownloadFilesOnBackgroundThread();
        }

        private void DownloadFilesOnBackgroundThread()
        {
            var progress = new Progress<SetupProgress>((SetupProgress sp) =>
            {
                DownloadStatusProgressBar.Value = sp.Percentage;
                // For example, Rank 2 and Total 5 show "2 of 5" beside the label.
                LabelDownloadCount.Content = $"{sp.Rank} of {sp.Total}";
            });

            Task.Run(async () =>
            {
                try
                {
                    var downloadResult = await DownloadService.DownloadAllInstallRequirementsAsync(_downloadCancellationTokenSource.Token, progress);

                    if (!downloadResult)
                    {
                        ShowErrorScreen();
                        return;
                    }

                    ShowInstallerScreen();

                }
                catch (Exception e)
                {
                    Logger.Log<Downloader>($"Failed to download. Exception:{e}");
                    ShowErrorScreen();
                }
            });
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            CancelDownload();
            Logger.Log<Downloader>($"User cancelled download. Aborting installation process..");
        }

        private void ShowInstallerScreen()
        {
            // Invoke is needed because this runs on the thread-pool task, and WPF elements may
            // only be touched on their own thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var installer = new Installer();

                var parent = (DockPanel)Parent;

                parent.Children.Add(installer);
                parent.Children.Remove(this);
            });
        }

        private void ShowErrorScreen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var endError = new EndError();

                var parent = (DockPanel)Parent;

                parent.Children.Add(endError);
                parent.Children.Remove(this);
            });
        }
    }
}
