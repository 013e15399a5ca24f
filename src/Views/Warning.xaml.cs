/*
 * Shows a message with either a Continue or a Cancel button, chosen by the NextStepType passed in.
 * Continue swaps this control for the supplied next control in the parent DockPanel, and Cancel
 * exits setup.
 */
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace SetupHelper.Views
{
    public partial class Warning : UserControl
    {
        private readonly UserControl _nextControl;
        private readonly NextStepType _nextStep;

        public Warning(string warningMessage, NextStepType nextStep, UserControl nextControl = null)
        {
            // The message and DataContext are set before InitializeComponent, so the bindings
            // resolve when the XAML loads.
            WarningMessage = warningMessage;
            _nextControl = nextControl;
            _nextStep = nextStep;
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Bound through BooleanToVisibilityConverter, so a false value collapses the button.
        /// </summary>
        public bool IsNextStepContinue => _nextStep == NextStepType.Continue;

        public bool IsNextStepCancel => _nextStep == NextStepType.Cancel;

        public string WarningMessage { get; private set; }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            LoadNextScreen();
        }

        private void LoadNextScreen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var parent = (DockPanel)Parent;

                parent.Children.Add(_nextControl);
                parent.Children.Remove(this);
            });
        }
    }
}
