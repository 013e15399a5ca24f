/*
 * Installs all requirements on a thread-pool task once the control loads, reporting progress as
 * "rank of total". It then replaces itself with RestatRequired, EndSuccess or EndError. A
 * validation failure passes its error message to EndError, while an exception is logged and gives
 * EndError with no message. ShowDontCloseWarning can be called from outside to show a notice for
 * six seconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Service;
using SetupHelper.Service.Install;
using SetupHelper.Service.Progress;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class Installer : UserControl
    {
        public Installer()
        {
            InitializeComponent();
            Loaded += Installer_Loaded;
        }

        public void ShowDontCloseWarning()
        {
            // Only Hidden counts as idle, so a call while the notice is already visible starts no
            // second timer thread.
            if (TextBlockStopClosing.Visibility != Visibility.Hidden) return;

            // A background thread keeps the six-second wait off the UI thread and does not keep
            // the process alive at exit; any exception inside it is swallowed.
            new Thread(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TextBlockStopClosing.Visibility = Visibility.Visible;
                    });

                    Thread.Sleep(6000);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TextBlockStopClosing.Visibility = Visibility.Hidden;
                    });
                }
                catch
                {
                    // ignored
                }
            })
            { IsBackground = true, Name = "PleaseDontInterruptInstallationPhase" }.Start();
        }

        private void Installer_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Installer_Loaded;
            InstallFilesOnBackgroundThread();
        }

        private void InstallFilesOnBackgroundThread()
        {
            var progress = new Progress<SetupProgress>((SetupProgress sp) =>
            {
                InstallationStatusProgressBar.Value = sp.Percentage;
                LabelInstallCount.Content = $"{sp.Rank} of {sp.Total}";
            });

            // InstallAllRequirements is synchronous, so running it on a task leaves the UI thread
            // free to apply progress updates.
            Task.Run(() =>
            {
                try
                {
                    var checkResult = InstallService.InstallAllRequirements(progress);

                    if (!checkResult.IsValid)
                    {
                        ShowErrorScreen(checkResult.ErrorMessage);
                        return;
                    }

                    ShowSuccessScreen();
               
                }
                catch (Exception e)
                {
                    Logger.Log<Installer>($"Failed to install. Exception:{e}");
                    ShowErrorScreen();
                }
            });
        }

        private void ShowSuccessScreen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserControl nextScreen;

                // The restart screen takes the place of the success screen whenever
                // InstallerService reports that a restart is required.
                if (InstallerService.RestartRequired)
                {
                    nextScreen = new RestatRequired();
                }
                else
                {
                    nextScreen = new EndSuccess();
                }
                
                var parent = (DockPanel)Parent;

                parent.Children.Add(nextScreen);
                parent.Children.Remove(this);
            });
        }

        private void ShowErrorScreen(string errorMessage = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The message is set after the constructor has set DataContext, so the property
                // change notification updates the bound text box.
                var endError = new EndError() {UserErrorMessage = errorMessage};

                var parent = (DockPanel)Parent;

                parent.Children.Add(endError);
                parent.Children.Remove(this);
            });
        }
    }
}
