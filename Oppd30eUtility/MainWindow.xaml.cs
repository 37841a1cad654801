/* SYSTEM STANDARD */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

/* FOR CUSTOM */
using System.Deployment.Application;
using System.Reflection;
using BELTEDOR.OPPD_IO;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    ///

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Wires the view model to the window by registering four message handlers and forwarding
        /// window events. It relies on InitializeComponent having set DataContext to a
        /// MainViewModel.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // メッセンジャーによるメッセージBOX通知
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, NotifyMessage);
            // Each registration is keyed by message type: plain notifications show a dialog, int
            // payloads toggle a flyout, action messages ask a yes/no question, and Window payloads
            // open a child window.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<int>>(this, NotifyFlyout);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageDialogResult>>(this, NotifyResultMessage);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<Window>>(this, NotifyNewWindow);

            //同じDataContextを明示的にセットしてしまっているため，バインディングの重複防止のためContainerの指定は無しに
            var mainDataContext = this.DataContext as ViewModel.MainViewModel;
            // Hands the child controls' own view models to the main view model so it can
            // coordinate them, then reuses the monitor view model for the flyout.
            mainDataContext.SetLcVM(this.lightControl.DataContext);
            mainDataContext.SetMonVM(this.monitorControl.DataContext);
            this.monitorFlyoutControl.DataContext = mainDataContext.MonVM;
            // Loaded, Closing and tab changes are forwarded as commands with no parameter, so the
            // view model sees no event arguments.
            this.Loaded += (s, e) => mainDataContext.LoadedCommand.Execute(null);
            this.Closing += (s, e) => mainDataContext.ClosingCommand.Execute(null);
            this.mainTab.SelectionChanged += (s, e) => mainDataContext.TabSelectionChangedCommand.Execute(null);

            //Light Controlに親Windowオブジェクトのポインタを渡す(MessageBox.Showで必要)
            lightControl.ParentWindow = this;

            //タイトルにバージョン表示追加(Prod/Devting版ともにバージョンは自動的にｲﾝｸﾘﾒﾝﾄされる)
            this.Title = Properties.Resources.Title + "  Ver." + GetVersion();
        }

        //Prod/Devting版で動的にバージョンを取得
        private string GetVersion()
        {
            // A network-deployed build reports its deployment version; any other build falls back
            // to the assembly file version.
            if (ApplicationDeployment.IsNetworkDeployed == true)
            {
                Version ver = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                return string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            }
            else
            {
                AssemblyFileVersionAttribute versionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
                string[] appVersion = versionAttribute.Version.Split('.');
                return string.Format("{0}.{1}.{2}", appVersion[0], appVersion[1], appVersion[2]);
            }
        }

        //フライアウトのトグル
        private void ToggleFlyout(int index)
        {
            // The index must be within Flyouts.Items; an item that is not a Flyout is ignored.
            var flyout = this.Flyouts.Items[index] as Flyout;
            if (flyout == null)
            {
                return;
            }

            flyout.IsOpen = !flyout.IsOpen;
        }

        //受信メッセージの処理(MessageBox使用)
        private async void NotifyMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            // Restart and exit are only flagged here and acted on after the user dismisses the
            // dialog.
            bool willRestart = false;
            bool isExit = false;
            string title = string.Empty;
            string message = msg.Notification;

            // An exception target gives the title "Error" and, unless aggregated, keeps the
            // notification text as the message.
            if (msg.Target is Exception)
            {
                title = "Error";

                //例外がAggregateException型であれば，元の例外(Inner-Exception)のMessageを順にmessageに詰める
                if (msg.Target is AggregateException)
                {
                    var err = msg.Target as AggregateException;
                    message = string.Empty;
                    foreach (var e in err.InnerExceptions )
                    {
                        // Inner exception messages are appended in order with nothing between
                        // them.
                        message += e.Message;
                    }
                }
            }
            else if (msg.Target is string)
            {
                title = msg.Target as string;
                // "Reboot" and "NoAdapter" are special keys; any other string is shown as the
                // title unchanged.
                switch (title)
                {
                    case "Reboot":
                        title = Properties.Resources.RebootTitle;
                        willRestart = true;
                        break;

                    case "NoAdapter":
                        title = string.Empty;
                        isExit = true;
                        break;
                }
            }

            //MessageBoxダイアログ
            await this.ShowMessageAsync(title, message);

            if (willRestart)
            {
                // Closing first runs ClosingCommand through the Closing handler, then Restart
                // starts a new instance of the application.
                this.Close();
                System.Windows.Forms.Application.Restart();

            }
            if (isExit)
            {
                this.Close();
            }

        }

        private void NotifyFlyout(GalaSoft.MvvmLight.Messaging.NotificationMessage<int> msg)
        {
            ToggleFlyout(msg.Content);
        }

        private async void NotifyResultMessage(GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageDialogResult> msg)
        {
            var okCaption = string.Empty;
            if (msg.Target is string)
            {
                okCaption = msg.Target as string;
            }
            // The Target string, when present, becomes the dialog title; otherwise the title is
            // empty.
            var result = await this.ShowMessageAsync(okCaption, msg.Notification, MessageDialogStyle.AffirmativeAndNegative);
            // The sender's callback receives Affirmative or Negative depending on the button
            // pressed.
            msg.Execute(result);
        }

        private void NotifyNewWindow(GalaSoft.MvvmLight.Messaging.NotificationMessage<System.Windows.Window> msg)
        {
            var subWindow = msg.Content;
            // Setting Owner keeps the new window tied to the main window, so it closes and
            // minimizes along with it.
            subWindow.Owner = this;
            subWindow.Show();
        }
    }
}
