/*
 * The example setup program; App.xaml starts MainWindow.
 */
using System.Windows;

namespace Setup
{
    public partial class App : Application
    {
    }
}
