/*
 * MahApps flyout code-behind. It only builds the XAML, and its DataContext is assigned from
 * outside.
 */
using MahApps.Metro.Controls;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// モニタ設定のフライアウト(DataContextはMainWindowがMonitorControlViewModelに設定)
    /// </summary>
    public partial class MonitorFlyout : Flyout
    {
        public MonitorFlyout()
        {
            InitializeComponent();
        }
    }
}
