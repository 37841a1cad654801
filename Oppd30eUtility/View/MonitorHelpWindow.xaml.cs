/*
 * Alarm help window code-behind. It only loads its XAML.
 */
using System.Windows;

namespace BELTEDOR.Oppd30eUtility.View
{
    /// <summary>
    /// モニタの警報表示の説明
    /// </summary>
    public partial class MonitorHelpWindow : Window
    {
        public MonitorHelpWindow()
        {
            InitializeComponent();
        }
    }
}
