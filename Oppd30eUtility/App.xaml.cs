/*
 * Sets the culture at startup from the saved Language setting, and on any exception that reaches
 * the WPF dispatcher it shows the exception's type and message and then ends the application.
 */
using System;
using System.Windows;
using BELTEDOR.Oppd30eUtility.Properties;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Marking the exception handled stops WPF's default crash handling. MessageBox.Show blocks
        /// until the user closes the box, so Shutdown runs only after the message has been read.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(string.Format(Oppd30eUtility.Properties.Resources.UnhandledException, e.Exception.GetType(), e.Exception.Message));
            e.Handled = true;
            Current.Shutdown();
        }

        // アプリケーションの言語設定
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A value of 1 selects en-US and 2 selects ja-JP, setting both the formatting and UI
            // culture defaults for threads that set none of their own. A value of 0, or any other
            // value, leaves the system culture in place.
            int lang = Settings.Default.Language;
            switch (lang)
            {
                case 1:   // 英語
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    break;
                case 2:   // 日本語
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("ja-JP");
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("ja-JP");
                    break;
                default:
                    break;
            }
        }
    }
}
