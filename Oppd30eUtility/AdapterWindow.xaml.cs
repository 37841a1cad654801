/*
 * Window listing every adapter from NetDevice.GetAllNetDevice as a "MAC-address" string and saving
 * the chosen one to Settings.Default.Adapter on OK. EnvWindow reuses GetAdapterNames for its own
 * list.
 */
using System.Linq;
using System.Windows;
using BELTEDOR.OPPD_IO;
using BELTEDOR.Oppd30eUtility.Properties;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// 使用するネットワークアダプタを選び、Settings.Adapterに"MAC-IPv4"で保存する
    /// </summary>
    public partial class AdapterWindow : Window
    {
        public AdapterWindow()
        {
            InitializeComponent();
            adapterList.ItemsSource = GetAdapterNames();
            // A saved string that matches no current item leaves nothing selected.
            adapterList.SelectedItem = Settings.Default.Adapter;
        }

        public static string[] GetAdapterNames()
        {
            // Only the first address of each adapter goes into its name.
            return NetDevice.GetAllNetDevice().Select(d => d.MacAddress + "-" + d.IPAddresses[0]).ToArray();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // OK with no selection closes without touching the saved setting.
            if (adapterList.SelectedItem != null)
            {
                Settings.Default.Adapter = (string)adapterList.SelectedItem;
                Settings.Default.Save();
            }
            Close();
        }
    }
}
