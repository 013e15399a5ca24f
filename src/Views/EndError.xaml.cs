/*
 * Final failure screen that shows an optional error message and offers either the log file or
 * technician help. Which buttons appear depends on the entry assembly name. The control is its own
 * binding source and raises PropertyChanged, so a UserErrorMessage set after construction still
 * reaches the text box.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Service;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class EndError : UserControl, INotifyPropertyChanged
    {
        private string _showHideErrorDetailsBtnText;
        private string _userErrorMessage;

        public EndError()
        {
            InitializeComponent();

            // A null entry assembly counts as not matching, so only the open-log button stays
            // visible.
            if (Assembly.GetEntryAssembly()?.FullName.Contains("Setup2") ?? false)
            {
                OpenLogFileBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                ConnectToTechnicianBtn.Visibility = Visibility.Collapsed;
                ErrorDetailsHyperlink.Visibility = Visibility.Collapsed;
            }

            // Makes this object the source for the UserErrorMessage binding in the XAML.
            DataContext = this;
            ShowHideErrorDetailsBtnText = ShowHideErrorDetailsBtnText;
        }

        public string ShowHideErrorDetailsBtnText
        {
            get => _showHideErrorDetailsBtnText;
            set
            {
                _showHideErrorDetailsBtnText = value;
                OnPropertyChanged(nameof(ShowHideErrorDetailsBtnText));
            }
        }
        
        public string UserErrorMessage
        {
            get => _userErrorMessage;
            set
            {
                _userErrorMessage = value;
                OnPropertyChanged(nameof(UserErrorMessage));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnShowLogClick(object sender, RoutedEventArgs e)
        {
            Logger.ViewLogFile();
            // Exits with code 1 after opening the log, so the process ends with a nonzero status.
            Application.Current.Shutdown(1);
        }

        private void OnConnectToTechnicianClick(object sender, RoutedEventArgs e)
        {
            ConnectToTechnicianHelper.ConnectToTechnician();
        }
    }
}
