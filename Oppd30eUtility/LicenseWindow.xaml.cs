/*
 * About window showing the resource title and "Ver. " followed by the FileVersion of the running
 * assembly's file.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// タイトル、バージョンと使用許諾
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();
            title.Text = Properties.Resources.Title;
            version.Text = "Ver. " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
