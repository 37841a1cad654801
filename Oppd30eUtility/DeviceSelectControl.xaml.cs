/*
 * Device tab code-behind. Its one handler passes each cell-edit-ending event to
 * MainViewModel.EditCommentCommand, so the cast requires that DataContext type.
 */
using System.Windows.Controls;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// Deviceタブ: デバイスの検索と一覧(DataContextはMainViewModel)
    /// </summary>
    public partial class DeviceSelectControl : UserControl
    {
        public DeviceSelectControl()
        {
            InitializeComponent();
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            ((ViewModel.MainViewModel)DataContext).EditCommentCommand.Execute(e);
        }
    }
}
