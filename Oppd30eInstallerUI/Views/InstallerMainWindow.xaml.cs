/*
 * Main window code-behind. The view-model constructor logs around InitializeComponent and sets the
 * view model as DataContext, and closing the window calls the view model's Close.
 */
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using MahApps.Metro.Controls;

namespace BELTEDOR.Oppd30eInstallerUI
{
    public partial class InstallerMainWindow : MetroWindow
    {
        [PreferredConstructor]
        public InstallerMainWindow()
        {
            InitializeComponent();
        }
        public InstallerMainWindow(ViewModels.InstallerMainWindowViewModel viewModel)
        {
            viewModel.LogEvent("WindowInitial", "Before InitializeComponent");
            InitializeComponent();
            DataContext = viewModel;
            viewModel.LogEvent("WindowInitial", "After InitializeComponent");
        }

        /// <summary>
        /// Dispatcher.Run does not stop when a window closes, so this shutdown path lets the
        /// installer exit from the title bar.
        /// </summary>
        private void MetroWindow_Closed(object sender, System.EventArgs e)
        {
            var viewModel = DataContext as ViewModels.InstallerMainWindowViewModel;
            viewModel.Close();
        }
    }
}
