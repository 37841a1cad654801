/*
 * Sequence waveform window code-behind. It only loads its XAML.
 */
using System.Windows;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// シーケンスの波形表示(DataContextはSequenceViewModel)
    /// </summary>
    public partial class SequenceWindow : Window
    {
        public SequenceWindow()
        {
            InitializeComponent();
        }
    }
}
