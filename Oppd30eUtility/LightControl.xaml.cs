/*
 * Light tab code-behind. It only builds the XAML and carries a settable owner window for message
 * boxes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// Lightタブ: 照明の設定(DataContextはLightControlViewModel)
    /// </summary>
    public partial class LightControl : UserControl
    {
        /// <summary>
        /// 親Window(MessageBox.Showで必要)
        /// </summary>
        public Window ParentWindow { get; set; }

        public LightControl()
        {
            InitializeComponent();
        }
    }
}
