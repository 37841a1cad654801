/*
 * Monitor tab code-behind. It only builds the XAML, and behaviour comes from its view model.
 */
using System.Windows.Controls;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// Monitorタブ: 状態のグラフと警報(DataContextはMonitorControlViewModel)
    /// </summary>
    public partial class MonitorControl : UserControl
    {
        public MonitorControl()
        {
            InitializeComponent();
        }
    }
}
