/*
 * Window that loads language index, timeout and adapter from Settings.Default into its controls
 * and writes them back and saves on OK.
 */
using System.Windows;
using BELTEDOR.Oppd30eUtility.Properties;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// 利用者が変える設定(言語、タイムアウト、アダプタ)の編集と保存
    /// </summary>
    public partial class EnvWindow : Window
    {
        public EnvWindow()
        {
            InitializeComponent();
            language.SelectedIndex = Settings.Default.Language;
            timeout.Text = Settings.Default.Timeout.ToString();
            adapter.ItemsSource = AdapterWindow.GetAdapterNames();
            adapter.SelectedItem = Settings.Default.Adapter;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            int value;
            // Timeout text that is not an integer keeps the old timeout, while the other settings
            // are still saved.
            if (int.TryParse(timeout.Text, out value))
            {
                Settings.Default.Timeout = value;
            }
            Settings.Default.Language = language.SelectedIndex;
            // With no adapter selected, the stored adapter string is kept.
            if (adapter.SelectedItem != null)
            {
                Settings.Default.Adapter = (string)adapter.SelectedItem;
            }
            Settings.Default.Save();
            Close();
        }
    }
}
