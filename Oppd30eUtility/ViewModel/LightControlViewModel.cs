/*
 * Backs a WPF view for one selected lighting device. Each bindable property reads or writes a
 * field of the OppdClass held in Current. The commands move that object to and from the device
 * through Client, at the endpoint built from SelectedIpAddress and OppdUdpClient.OPPDPORT. Every
 * device call raises PreviewClient first, lowers a busy or Can... flag that a finally block
 * restores, and reports failures as a NotificationMessage through MessengerInstance. After a full
 * read or write, a Clone of Current becomes CurrentMirror, and EditedVisibility compares against
 * it. A sequence simulator (IsSeqTest, two 100 ms DispatcherTimers and SimulateSeqTestLamp) steps
 * up to four lamp steps on a second clone, testObj, and highlights the active step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CsvHelper;
using System.Windows.Threading;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using BELTEDOR.OPPD_IO;
using System.Collections.ObjectModel;
using BELTEDOR.Oppd30eUtility.Properties;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    /// <summary>
    /// Most setters raise change notices for every display property that depends on the edited
    /// field, so a new dependency must be added to each setter that can change it and to
    /// RaisePropertyChangedAll.
    /// </summary>
    public class LightControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Live Light接続クラスの取得
        /// </summary>
        public OppdClient Client;

        /// <summary>
        /// Holds the latest sequence window. MakeNewSeqWindow replaces it and SeqWindow_Closed
        /// clears it.
        /// </summary>
        private SequenceWindow SeqWindow;

        /// <summary>
        /// Release timers for the simulator's two inputs. SeqTestL1CommandExec and the Tick
        /// handlers use them to keep an input on while commands keep arriving.
        /// </summary>
        private DispatcherTimer SeqTestL1Timer;
        private DispatcherTimer SeqTestL2Timer;

        /// <summary>
        /// 書き込み開始等の通知を受け取るためのイベント
        /// </summary>
        public event EventHandler PreviewClient;

        /// <summary>
        /// Rows parsed from the LED CSV resource the first time GetSeries runs. The field is null
        /// until then and is reused for every later read.
        /// </summary>
        private List<LedProduct> Series;
        /// <summary>
        /// The rows matched to each lamp's id by the last GetSeries. Each is null when no row had
        /// that id, and the series properties then show "Unknown" and hide the marker.
        /// </summary>
        private LedProduct Light1SeriesData;
        private LedProduct Light2SeriesData;
        /// <summary>
        /// True when the raw id read for that lamp was 0x800 or higher. The matching Stroke
        /// property turns DarkGray for it.
        /// </summary>
        private bool Light1SeriesFlag;
        private bool Light2SeriesFlag;
        /// <summary>
        /// Eight waveform slots. Entries 0 to 3 back Trigger1Waveform1 to 4 and take Lamp1
        /// polarity; entries 4 to 7 back Trigger2Waveform1 to 4 and take Lamp2 polarity.
        /// </summary>
        private TriggerPath[] _TriggerWaveforms;

        /// <summary>
        /// Passing Messenger.Default to the base makes MessengerInstance, used by every error
        /// report below, the application-wide messenger. Only the network, restore, backup and
        /// reset commands take CanClientExec as their can-execute check. The series, open, window
        /// and simulator commands have no check.
        /// </summary>
        public LightControlViewModel() : base(Messenger.Default)
        {
            SetNetworkCommand = new RelayCommand(SetNetworkCommandExec, CanClientExec);
            IsClientReady = true;
            RestoreCommand = new RelayCommand(RestoreCommandExec, CanClientExec);
            BackupCommand = new RelayCommand(BackupCommandExec, CanClientExec);
            SeqResetCommand = new RelayCommand(SeqResetCommandExec, CanClientExec);
            GetSeriesCommand = new RelayCommand(GetSeriesCommandExec);
            OpenCommand = new RelayCommand(OpenCommandExec);
            SeqWindowCommand = new RelayCommand(MakeNewSeqWindow);
            SeqTestL1Command = new RelayCommand(SeqTestL1CommandExec);
            SeqTestL2Command = new RelayCommand(SeqTestL2CommandExec);

            // Both timers tick every 100 ms; the TimeSpan arguments are days, hours, minutes,
            // seconds and milliseconds. The ticks run on the dispatcher thread, so the handlers
            // can set bound properties directly.
            SeqTestL1Timer = new DispatcherTimer();
            SeqTestL1Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            SeqTestL1Timer.Tick += SeqTestL1Timer_Tick;
            SeqTestL2Timer = new DispatcherTimer();
            SeqTestL2Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            SeqTestL2Timer.Tick += SeqTestL2Timer_Tick;

            // The array has to exist before the setters below store into it. All eight slots are
            // filled here, so the waveform getters can set Polarity without a null check.
            _TriggerWaveforms = new TriggerPath[8];
            Trigger1Waveform1 = new TriggerPath(0d, 30d, false);
            Trigger1Waveform2 = new TriggerPath(0d, 30d, false);
            Trigger1Waveform3 = new TriggerPath(0d, 30d, false);
            Trigger1Waveform4 = new TriggerPath(0d, 30d, false);
            Trigger2Waveform1 = new TriggerPath(0d, 30d, false);
            Trigger2Waveform2 = new TriggerPath(0d, 30d, false);
            Trigger2Waveform3 = new TriggerPath(0d, 30d, false);
            Trigger2Waveform4 = new TriggerPath(0d, 30d, false);
        }

        /// <summary>
        /// 表示項目すべての変更を通知する
        /// </summary>
        private void RaisePropertyChangedAll()
        {
            // Called whenever Current is replaced. Any property that reads Current has to be
            // listed here, or the view would keep showing the previous device's value for it.
            // Series, version, busy and simulator properties are not listed; they change through
            // their own setters.
            RaisePropertyChanged(() => EditedVisibility);
            RaisePropertyChanged(() => SelectedIpAddress);
            RaisePropertyChanged(() => SelectedNickName);
            RaisePropertyChanged(() => UseDhcp);
            RaisePropertyChanged(() => UdpPort);
            RaisePropertyChanged(() => Lock);
            RaisePropertyChanged(() => BootMode);
            RaisePropertyChanged(() => ForceTurnOff);
            RaisePropertyChanged(() => Freq);
            RaisePropertyChanged(() => InputFilter);
            RaisePropertyChanged(() => SeqL2Reset);

            RaisePropertyChanged(() => Light1Length);
            RaisePropertyChanged(() => Light1Sequence1);
            RaisePropertyChanged(() => Light1Sequence2);
            RaisePropertyChanged(() => Light1Sequence3);
            RaisePropertyChanged(() => Light1Sequence4);
            RaisePropertyChanged(() => Light1Select);
            RaisePropertyChanged(() => Light1SelectInv);
            RaisePropertyChanged(() => Light1Volume);
            RaisePropertyChanged(() => Light1Width);
            RaisePropertyChanged(() => Light1Polarity);
            RaisePropertyChanged(() => Light1WidthUnit);
            RaisePropertyChanged(() => Light1Delay);
            RaisePropertyChanged(() => Light1DelayUnit);
            RaisePropertyChanged(() => Light1Delay2);
            RaisePropertyChanged(() => Light1DelayUnit2);
            RaisePropertyChanged(() => Light1Delay3);
            RaisePropertyChanged(() => Light1DelayUnit3);
            RaisePropertyChanged(() => Light1Delay4);
            RaisePropertyChanged(() => Light1DelayUnit4);
            RaisePropertyChanged(() => Light1Monitor);
            RaisePropertyChanged(() => Light1Feedback);
            RaisePropertyChanged(() => Light1cPb);
            RaisePropertyChanged(() => Light1MonitorLow);
            RaisePropertyChanged(() => Light1MonitorHigh);
            RaisePropertyChanged(() => Light1Select2);
            RaisePropertyChanged(() => Light1Select2Inv);
            RaisePropertyChanged(() => Light1Volume2);
            RaisePropertyChanged(() => Light1Width2);
            RaisePropertyChanged(() => Light1Select3);
            RaisePropertyChanged(() => Light1Select3Inv);
            RaisePropertyChanged(() => Light1Volume3);
            RaisePropertyChanged(() => Light1Width3);
            RaisePropertyChanged(() => Light1Select4);
            RaisePropertyChanged(() => Light1Select4Inv);
            RaisePropertyChanged(() => Light1Volume4);
            RaisePropertyChanged(() => Light1Width4);

            RaisePropertyChanged(() => Light2Length);
            RaisePropertyChanged(() => Light2Sequence1);
            RaisePropertyChanged(() => Light2Sequence2);
            RaisePropertyChanged(() => Light2Sequence3);
            RaisePropertyChanged(() => Light2Sequence4);
            RaisePropertyChanged(() => Light2Select);
            RaisePropertyChanged(() => Light2SelectInv);
            RaisePropertyChanged(() => Light2Volume);
            RaisePropertyChanged(() => Light2Width);
            RaisePropertyChanged(() => Light2Polarity);
            RaisePropertyChanged(() => Light2WidthUnit);
            RaisePropertyChanged(() => Light2Delay);
            RaisePropertyChanged(() => Light2DelayUnit);
            RaisePropertyChanged(() => Light2Delay2);
            RaisePropertyChanged(() => Light2DelayUnit2);
            RaisePropertyChanged(() => Light2Delay3);
            RaisePropertyChanged(() => Light2DelayUnit3);
            RaisePropertyChanged(() => Light2Delay4);
            RaisePropertyChanged(() => Light2DelayUnit4);
            RaisePropertyChanged(() => Light2Monitor);
            RaisePropertyChanged(() => Light2Feedback);
            RaisePropertyChanged(() => Light2cPb);
            RaisePropertyChanged(() => Light2MonitorLow);
            RaisePropertyChanged(() => Light2MonitorHigh);
            RaisePropertyChanged(() => Light2Select2);
            RaisePropertyChanged(() => Light2Select2Inv);
            RaisePropertyChanged(() => Light2Volume2);
            RaisePropertyChanged(() => Light2Width2);
            RaisePropertyChanged(() => Light2Select3);
            RaisePropertyChanged(() => Light2Select3Inv);
            RaisePropertyChanged(() => Light2Volume3);
            RaisePropertyChanged(() => Light2Width3);
            RaisePropertyChanged(() => Light2Select4);
            RaisePropertyChanged(() => Light2Select4Inv);
            RaisePropertyChanged(() => Light2Volume4);
            RaisePropertyChanged(() => Light2Width4);

            // The trigger waveform getters copy lamp polarity into their TriggerPath when read, so
            // raising them here is what brings those objects in line with the new device.
            RaisePropertyChanged(() => Trigger1Waveform1);
            RaisePropertyChanged(() => Trigger1Waveform2);
            RaisePropertyChanged(() => Trigger1Waveform3);
            RaisePropertyChanged(() => Trigger1Waveform4);
            RaisePropertyChanged(() => Trigger2Waveform1);
            RaisePropertyChanged(() => Trigger2Waveform2);
            RaisePropertyChanged(() => Trigger2Waveform3);
            RaisePropertyChanged(() => Trigger2Waveform4);

            RaisePropertyChanged(() => Light1Trigger1Waveform1Brush);
            RaisePropertyChanged(() => Light1Trigger1Waveform2Brush);
            RaisePropertyChanged(() => Light1Trigger1Waveform3Brush);
            RaisePropertyChanged(() => Light1Trigger1Waveform4Brush);
            RaisePropertyChanged(() => Light1Trigger2Waveform1Brush);
            RaisePropertyChanged(() => Light1Trigger2Waveform2Brush);
            RaisePropertyChanged(() => Light1Trigger2Waveform3Brush);
            RaisePropertyChanged(() => Light1Trigger2Waveform4Brush);
            RaisePropertyChanged(() => Light2Trigger1Waveform1Brush);
            RaisePropertyChanged(() => Light2Trigger1Waveform2Brush);
            RaisePropertyChanged(() => Light2Trigger1Waveform3Brush);
            RaisePropertyChanged(() => Light2Trigger1Waveform4Brush);
            RaisePropertyChanged(() => Light2Trigger2Waveform1Brush);
            RaisePropertyChanged(() => Light2Trigger2Waveform2Brush);
            RaisePropertyChanged(() => Light2Trigger2Waveform3Brush);
            RaisePropertyChanged(() => Light2Trigger2Waveform4Brush);

            RaisePropertyChanged(() => Light1Waveform1Trigger);
            RaisePropertyChanged(() => Light1Waveform2Trigger);
            RaisePropertyChanged(() => Light1Waveform3Trigger);
            RaisePropertyChanged(() => Light1Waveform4Trigger);
            RaisePropertyChanged(() => Light2Waveform1Trigger);
            RaisePropertyChanged(() => Light2Waveform2Trigger);
            RaisePropertyChanged(() => Light2Waveform3Trigger);
            RaisePropertyChanged(() => Light2Waveform4Trigger);
        }

        #region バインドプロパティ

        /// <summary>
        /// 現在選択されている端末クラス
        /// </summary>
        private OppdClass CurrentMirror;
        /// <summary>
        /// The device model that every binding reads and writes. It is null until a device is
        /// selected, and while it is null each property falls back to a fixed default and drops
        /// writes.
        /// </summary>
        private OppdClass _Current;
        /// <summary>
        /// 現在選択されている端末クラスを取得または設定
        /// </summary>
        public OppdClass Current
        {
            get
            {
                return _Current;
            }
            set
            {
                _Current = value;
                // 編集の有無は読み書きした端末の写しとだけ比べる
                CurrentMirror = null;
                // Raised after the mirror is cleared, so EditedVisibility is re-read as Hidden
                // together with the new device's values.
                RaisePropertyChangedAll();
            }
        }

        /// <summary>
        /// Shared busy flag. It is false while OpenCommandExec or GetSeriesCommandExec talk to the
        /// device and while the simulator runs, which also blocks the commands gated by
        /// CanClientExec.
        /// </summary>
        private bool _ClientReady = true;
        /// <summary>
        /// 端末との接続が確立しているかを示すプロパティの取得または設定
        /// </summary>
        public bool IsClientReady
        {
            get
            {
                return _ClientReady;
            }
            set
            {
                _ClientReady = value;
                RaisePropertyChanged(() => IsClientReady);
                // Each of these Can... getters ANDs in IsClientReady, so their notices must be
                // raised here or bound buttons would keep the old enabled state.
                RaisePropertyChanged(() => CanBackupCommandExec);
                RaisePropertyChanged(() => CanRestoreCommandExec);
                RaisePropertyChanged(() => CanResetCommandExec);
                RaisePropertyChanged(() => CanGetSeriesCommand);
            }
        }

        /// <summary>
        /// Client系のプロパティ書き込み、読み込みが許可されているかを取得
        /// </summary>
        /// <returns>bool値</returns>
        public bool CanClientExec()
        {
            // Can-execute delegate for SetNetworkCommand, RestoreCommand, BackupCommand and
            // SeqResetCommand. It reads the backing field, so it agrees with IsClientReady.
            return _ClientReady;
        }

        /// <summary>
        /// 例外オブジェクトからメッセージを抽出し取得する
        /// </summary>
        /// <param name="ex">例外、AggregateExceptionの場合すべて</param>
        /// <returns>メッセージ</returns>
        private string GetExceptionMessage(Exception ex)
        {
            // Inner messages are joined with no separator: an AggregateException holding "A" and
            // "B" gives "AB". Any other exception gives only its own Message, and its
            // InnerException is not read.
            string result = string.Empty;

            if (ex is AggregateException)
            {
                AggregateException aex = ex as AggregateException;
                foreach (Exception inner in aex.InnerExceptions)
                {
                    result += inner.Message;
                }
            }
            else
            {
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 機能切り替え窓を出す
        /// </summary>
        private void MakeNewSeqWindow()
        {
            // Makes a new window on every call; the field only keeps the latest one. The window's
            // DataContext must be a SequenceViewModel, because the cast result is used without a
            // null check. The child receives this view model and the value of Current at this
            // moment.
            SeqWindow = new SequenceWindow();
            SeqWindow.Closed += SeqWindow_Closed;
            var svm = SeqWindow.DataContext as SequenceViewModel;
            svm.SetParentViewModel(this);
            svm.Current = this.Current;
            SeqWindow.Show();
        }

        /// <summary>
        /// シーケンス表示ボタンのコマンド
        /// </summary>
        public RelayCommand SeqWindowCommand{ get; private set; }

        /// <summary>
        /// Drops the reference once the window closes, so MakeNewSeqWindow's field never points at
        /// a closed window.
        /// </summary>
        void SeqWindow_Closed(object sender, EventArgs e)
        {
            SeqWindow = null;
        }

        /// <summary>
        /// 開くボタンのコマンド
        /// </summary>
        public RelayCommand OpenCommand{ get; private set; }
        /// <summary>
        /// 開くボタンのコマンド処理
        /// </summary>
        private async void OpenCommandExec()
        {
            // With no device selected, the command returns silently. Otherwise the series read,
            // version read and full settings read run in that order on a worker thread while
            // IsClientReady is false. A failure in GetSeries or GetVersion skips the later steps,
            // marks the device disconnected and reports the message.
            try
            {
                if(Current == null)
                {
                    return;
                }
                IsClientReady = false;

                await Task.Run(() =>
                {
                    GetSeries();
                    GetVersion();
                    // BackupCommandExec wraps all of its work in its own try block and reports its
                    // own failures, so errors from the full read never reach the catch below.
                    BackupCommandExec();
                });
            }
            catch(Exception ex)
            {
                Current.IsConnected = false;
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
            finally
            {
                IsClientReady = true;
            }
            
        }

        /// <summary>
        /// 接続情報タブの接続先IP
        /// </summary>
        public string SelectedIpAddress
        {
            // Every device call parses this string into the endpoint address and pairs it with
            // port OppdUdpClient.OPPDPORT. The setter changes only the stored address; nothing is
            // sent to the device.
            get{
                if(Current == null)
                {
                    return string.Empty;
                }else{
                    return Current.IpAddress.ToString();
                }
            }
            set{
                if(Current != null)
                {
                    Current.IpAddress = value;
                    RaisePropertyChanged(() => SelectedIpAddress);
                    RaisePropertyChanged(() => EditedVisibility);
                }
            }
        }

        /// <summary>
        /// 接続情報タブのニックネーム
        /// </summary>
        public string SelectedNickName
        {
            get{
                if(Current == null)
                {
                    return string.Empty;
                }else{
                    return Current.Comment;
                }
            }
            set{
                // A write with no device selected is dropped and raises no notices, unlike the
                // other connection fields, which still raise theirs.
                if(Current != null)
                {
                    Current.Comment = value;
                    RaisePropertyChanged(() => EditedVisibility);
                    RaisePropertyChanged(() => SelectedNickName);
                    // Header has different function: ListBox
                    RaisePropertyChanged("NickName");
                }
            }
        }

        /// <summary>
        /// 接続情報タブのDHCP使用
        /// </summary>
        public bool? UseDhcp
        {
            get
            {
                // Reads as checked when no device is selected, while Lock and BootMode read as
                // unchecked. A null from a three-state box is stored as false.
                return (Current == null) || Current.UseDhcp;
            }
            set
            {
                if(Current != null)
                {
                    Current.UseDhcp = value == true;
                }
                RaisePropertyChanged(() => UseDhcp);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        /// <summary>
        /// 接続情報タブのUDPポート
        /// </summary>
        public int UdpPort
        {
            get{
                if(Current != null)
                {
                    return Current.UdpPort;
                }
                // Fallback port shown when no device is selected. A value written without a device
                // is dropped, but the notices are still raised.
                return 40062;
            }
            set{
                if(Current != null)
                {
                    Current.UdpPort = value;
                }

                RaisePropertyChanged(() => UdpPort);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        /// <summary>
        /// ネットワーク設定タブの送信ボタンのコマンド
        /// </summary>
        public RelayCommand SetNetworkCommand{ get; private set; }
        /// <summary>
        /// ネットワーク設定タブの送信ボタンのコマンド処理
        /// </summary>
        private void SetNetworkCommandExec()
        {
            // Sends the new address, mask and gateway to the device at its current address. On
            // success it stores them in Current, so later calls go to the new address.
            // CanSetNetworkCommand is false during the call and restored in finally. An unparsable
            // field makes IPAddress.Parse throw before SetNetwork runs, and that failure is
            // reported like any other.
            try{
                if(Current == null)
                {
                    throw new Exception(Resources.NotFoundClientException);
                }

                CanSetNetworkCommand = false;

                if(PreviewClient != null)
                {
                    PreviewClient(this, null);
                }

                IPAddress sipa= IPAddress.Parse(SelectedIpAddress);

                // The DHCP choice comes from the model, not from the new-address fields, so
                // UseDhcp has to be set before sending.
                Client.SetNetwork(new IPEndPoint(sipa, OppdUdpClient.OPPDPORT),
                                    IPAddress.Parse(NewIpAddress), 
                                    IPAddress.Parse(NewNetMask),
                                    IPAddress.Parse(NewGateway),
                                    Current.UseDhcp);

                // Assigned through the property, so the address field and EditedVisibility
                // refresh. Mask and gateway go straight into the model and raise no notice of
                // their own.
                SelectedIpAddress = NewIpAddress;
                Current.NetMask = NewNetMask;
                Current.GateWay = NewGateway;

                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, null, Resources.CompleteWithReboot));
            }
            catch(Exception ex)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
            finally{
                CanSetNetworkCommand = true;
            }
        }

        private bool _CanSetNetworkCommand = true;
        /// <summary>
        /// ネットワーク設定タブの送信ボタンが押されているかを示すプロパティの取得または設定
        /// </summary>
        public bool CanSetNetworkCommand
        {
            get
            {
                // Combines the local flag with IsClientReady and the simulator state. The
                // IsSeqTest setter writes the local flag false when the simulator starts and true
                // when it stops.
                return (_CanSetNetworkCommand && IsClientReady && !IsSeqTest);
            }
            set
            {
                _CanSetNetworkCommand = value;
                RaisePropertyChanged(() => CanSetNetworkCommand);
            }
        }

        private string _NewIpAddress = "0.0.0.0";
        /// <summary>
        /// ネットワーク設定タブのIPアドレスの取得または設定
        /// </summary>
        public string NewIpAddress
        {
            get{
                return _NewIpAddress;
            }
            set{
                _NewIpAddress = value;
                RaisePropertyChanged(() => NewIpAddress);
                RaisePropertyChanged(() => NewIpAddressBrush);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// ネットワーク設定タブのIPアドレステキストボックスの背景色
        /// </summary>
        public Brush NewIpAddressBrush
        {
            get
            {
                // White for an empty string or any text IPAddress.TryParse accepts, Pink
                // otherwise: "abc" turns the box Pink. The brush only colours the box;
                // SetNetworkCommandExec parses the text again when it sends.
                IPAddress addr;
                if (NewIpAddress == string.Empty || IPAddress.TryParse(NewIpAddress, out addr))
                {
                    return Brushes.White;
                }
                else
                {
                    return Brushes.Pink;
                }
            }
        }

        private string _NewNetMask = "0.0.0.0";
        /// <summary>
        /// ネットワーク設定タブのネットマスクの取得または設定
        /// </summary>
        public string NewNetMask
        {
            get{
                return _NewNetMask;
            }
            set{
                _NewNetMask = value;
                RaisePropertyChanged(() => NewNetMask);
                RaisePropertyChanged(() => NewNetMaskBrush);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// ネットワーク設定タブのNETMASKテキストボックスの背景色
        /// </summary>
        public Brush NewNetMaskBrush
        {
            get
            {
                IPAddress addr;
                // Same colouring rule as NewIpAddressBrush, applied to the net mask text.
                if (NewNetMask == string.Empty || IPAddress.TryParse(NewNetMask, out addr))
                {
                    return Brushes.White;
                }
                else
                {
                    return Brushes.Pink;
                }
            }
        }

        private string _NewGateway = "0.0.0.0";
        /// <summary>
        /// ネットワーク設定タブのデフォルトゲートウェイの取得または設定
        /// </summary>
        public string NewGateway
        {
            get {
                return _NewGateway;
            }
            set {
                _NewGateway = value;
                RaisePropertyChanged(() => NewGateway);
                RaisePropertyChanged(() => NewGatewayBrush);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// ネットワーク設定タブのGATEWAYテキストボックスの背景色
        /// </summary>
        public Brush NewGatewayBrush
        {
            get
            {
                IPAddress addr;
                // Same colouring rule as NewIpAddressBrush, applied to the gateway text.
                if (NewGateway == string.Empty || IPAddress.TryParse(NewGateway, out addr))
                {
                    return Brushes.White;
                }
                else
                {
                    return Brushes.Pink;
                }
            }
        }

        /// <summary>
        /// 設定保存ボタンのコマンド
        /// </summary>
        public RelayCommand RestoreCommand{ get; private set; }
        /// <summary>
        /// 設定保存ボタンのコマンド処理
        /// </summary>
        private async void RestoreCommandExec()
        {
            // Writes every setting from Current to the device on a worker thread; the null index
            // list means all parameters. Afterwards a Clone becomes the new mirror, so
            // EditedVisibility reads Hidden again. Any failure, including a missing device, marks
            // Current disconnected when there is one and reports the message.
            try
            {
                if (Current == null)
                {
                    throw new Exception(Resources.NotFoundClientException);
                }

                CanRestoreCommandExec = false;

                if(PreviewClient != null)
                {
                    PreviewClient(this, null);
                }

                await Task.Run(() => Client.Restore(new IPEndPoint(IPAddress.Parse(SelectedIpAddress), OppdUdpClient.OPPDPORT),
                                                    (ParamIndex[])null, Current, true)); //全リストア
                // The mirror is taken only after the await succeeds. A failed write keeps the old
                // mirror, so the edited marker stays visible.
                CurrentMirror = (OppdClass)Current.Clone();
                Current.IsConnected = true;
                // A null property name tells bindings that every property changed, which refreshes
                // all values after the write.
                RaisePropertyChanged(null);
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, "", Resources.WriteSuccess));
            }
            catch (Exception ex)
            {
                if (Current != null)
                {
                    Current.IsConnected = false;
                }
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
            finally
            {
                CanRestoreCommandExec = true;
            }
        }

        private bool _CanRestoreCommandExec = true;
        /// <summary>
        /// 設定保存ボタンが押されているかを示すプロパティの取得または設定
        /// </summary>
        public bool CanRestoreCommandExec
        {
            get
            {
                return _CanRestoreCommandExec && IsClientReady;
            }
            set
            {
                _CanRestoreCommandExec = value;
                RaisePropertyChanged(() => CanRestoreCommandExec);
            }
        }

        /// <summary>
        /// 設定読み出しボタンのコマンド
        /// </summary>
        public RelayCommand BackupCommand{ get; private set; }
        /// <summary>
        /// 設定読み出しボタンのコマンド処理
        /// </summary>
        private async void BackupCommandExec()
        {
            // Reads every setting from the device into Current on a worker thread. Because the
            // read changes the model in place, the mirror is cloned only afterwards and the view
            // is refreshed with a null name.
            try
            {
                if (Current == null)
                {
                    throw new Exception(Resources.NotFoundClientException);
                }

                CanBackupCommandExec = false;

                if(PreviewClient != null)
                {
                    PreviewClient(this, null);
                }

                await Task.Run(() => Client.Backup(new IPEndPoint(IPAddress.Parse(SelectedIpAddress), OppdUdpClient.OPPDPORT),
                                                   (ParamIndex[])null, Current));//全バックアップ
                CurrentMirror = (OppdClass)Current.Clone();
                Current.IsConnected = true;
                RaisePropertyChanged(null);
                RaisePropertyChanged(() => EditedVisibility);
            }
            catch (Exception ex)
            {
                if (Current != null)
                {
                    Current.IsConnected = false;
                }
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
            finally
            {
                CanBackupCommandExec = true;
            }
        }

        private bool _CanBackupCommandExec = true;
        /// <summary>
        /// 設定読出しボタンが押されているかを示すプロパティの取得または設定
        /// </summary>
        public bool CanBackupCommandExec
        {
            get
            {
                return _CanBackupCommandExec && IsClientReady;
            }
            set
            {
                _CanBackupCommandExec = value;
                RaisePropertyChanged(() => CanBackupCommandExec);
            }
        }

        /// <summary>
        /// シーケンスリセットボタンのコマンド
        /// </summary>
        public RelayCommand SeqResetCommand{ get; private set; }
        /// <summary>
        /// シーケンスリセットボタンのコマンド処理
        /// </summary>
        private void SeqResetCommandExec()
        {
            try{
                // Runs on the calling thread, unlike the read and write commands, so the UI waits
                // for the device. It writes 1 to 指令入力制御. While the simulator runs, both lamps are
                // also put back to step 1, inactive, so the highlight matches the restart.
                CanResetCommandExec = false;
                if(PreviewClient != null)
                {
                    PreviewClient(this, null);
                }
                Client.Restore(new IPEndPoint(IPAddress.Parse(SelectedIpAddress), OppdUdpClient.OPPDPORT),
                               ParamIndex.指令入力制御, 1, true); //スタートコマンド
                if (IsSeqTest)
                {
                    SeqTestNo[0] = 1;
                    SeqTestNo[1] = 1;
                    SeqTestActivate[0] = false;
                    SeqTestActivate[1] = false;
                }
                RaisePropertyChanged(null);
            }
            catch(Exception e)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, e, GetExceptionMessage(e)));
            }finally{
                CanResetCommandExec = true;
            }
        }

        private bool _CanResetCommandExec = true;
        /// <summary>
        /// リセットボタンが押されているかを示すプロパティの取得または設定
        /// </summary>
        public bool CanResetCommandExec
        {
            get
            {
                return _CanResetCommandExec && IsClientReady;
            }
            set
            {
                _CanResetCommandExec = value;
                RaisePropertyChanged(() => CanResetCommandExec);
            }
        }

        /// <summary>
        /// パネルからの操作禁止状態を示す値の取得または設定
        /// </summary>
        public bool? Lock
        {
            get
            {
                // Unchecked when no device is selected; a null value is stored as false.
                // EditedVisibility is raised after each edit so the unsaved marker can appear.
                return (Current != null) && Current.Lock;
            }
            set
            {
                if(Current != null)
                {
                    Current.Lock = value == true;
                }
                RaisePropertyChanged(() => Lock);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        /// <summary>
        /// 起動時の状態を示す値の取得または設定
        /// </summary>
        public bool? BootMode
        {
            get
            {
                return (Current != null) && Current.BootMode;
            }
            set
            {
                if(Current!= null)
                {
                    Current.BootMode = value == true;
                }
                RaisePropertyChanged(() => BootMode);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        /// <summary>
        /// 指令入力のLOレベルでの強制消灯状態を示す値の取得または設定
        /// </summary>
        public bool? ForceTurnOff
        {
            get
            {
                // Maps the check box onto two enum values only: checked is ForceTurn.LO一致で消灯 and
                // unchecked is ForceTurn.禁止. Any other stored value reads as unchecked and becomes
                // 禁止 the next time false is written.
                return (Current != null) && (Current.ForceTurnOff == ForceTurn.LO一致で消灯);
            }
            set
            {
                if(Current != null)
                {
                    Current.ForceTurnOff = (value == true) ? ForceTurn.LO一致で消灯 : ForceTurn.禁止;
                }
                RaisePropertyChanged(() => ForceTurnOff);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        private ObservableCollection<string> _FreqSource;
        /// <summary>
        /// PWM発振周波数のリストを取得
        /// </summary>
        public ObservableCollection<string> FreqSource
        {
            get{
                // Built once from the ';'-separated resource string. Freq converts between int and
                // FreqUnit with a plain cast, so a position bound to Freq is used as the enum
                // value with that number.
                if(_FreqSource == null)
                {
                    var freqSource = Resources.PwmFreqSource.Split(';');
                    _FreqSource = new ObservableCollection<string>(freqSource);
                }
                return _FreqSource;
            }
        }

        /// <summary>
        /// PWM発振周波数の取得または設定
        /// </summary>
        public int Freq
        {
            get
            {
                if(Current != null)
                {
                    return (int)Current.Freq;
                }
                // The value shown when no device is selected. A write without a device is dropped
                // but still raises notices.
                return 1;
            }
            set
            {
                if(Current != null)
                {
                    Current.Freq = (FreqUnit)value;
                }
                RaisePropertyChanged(() => Freq);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        private ObservableCollection<string> _InputFilterSource;
        /// <summary>
        /// 指令入力フィルターのリストを取得
        /// </summary>
        public ObservableCollection<string> InputFilterSource
        {
            get{
                if(_InputFilterSource == null)
                {
                    // Built once from the ';'-separated resource string. InputFilter casts
                    // straight to FilterUnit in the same way Freq does.
                    var infltSource = Resources.InputFilterSource.Split(';');
                    _InputFilterSource = new ObservableCollection<string>(infltSource);
                }
                return _InputFilterSource;
            }
        }

        public int InputFilter
        {
            get
            {
                if(Current != null)
                {
                    return (int)Current.InputFilter;
                }
                // The value shown when no device is selected.
                return 1;
            }
            set
            {
                if (Current != null)
                {
                    Current.InputFilter = (FilterUnit)value;
                }
                RaisePropertyChanged(() => InputFilter);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        private ObservableCollection<string> _TimeUnitSource;
        /// <summary>
        /// 時間単位リストを取得
        /// </summary>
        public ObservableCollection<string> TimeUnitSource
        {
            get{
                if(_TimeUnitSource == null)
                {
                    // Shared by every width and delay unit selector. The unit properties cast to
                    // and from TimeUnit, so a bound position is used as that enum value.
                    var timeUnitsSource = Resources.TimeUnitSource.Split(';');
                    _TimeUnitSource = new ObservableCollection<string>(timeUnitsSource);
                }
                return _TimeUnitSource;
            }
        }

        private ObservableCollection<string> _LightSequenceSource;
        /// <summary>
        /// 点灯制御シーケンスリストを取得
        /// </summary>
        public ObservableCollection<string> LightSequenceSource
        {
            get{
                if(_LightSequenceSource == null)
                {
                    var lightSequenceSource = Resources.LightSequenceSource.Split(';');
                    _LightSequenceSource = new ObservableCollection<string>(lightSequenceSource);
                }
                return _LightSequenceSource;
            }
        }

        //共通の部分抜き出してみる
        private void SetLightDelay(int seq, bool select, int value)
        {
            // Stores a delay for step seq (0 to 3) of lamp 1 (select false) or lamp 2 (select
            // true). Only two delay values exist, Lamp[0].Delay and Lamp[1].Delay. With
            // Lamp[0].Length 0, select picks the slot. Otherwise the chosen lamp's selector for
            // that step picks it: false for Lamp[0], true for Lamp[1]. Example: Length 2, seq 1,
            // select false and Lamp[0].Select2 true write Lamp[1].Delay.
            if (Current == null)
            {
                return;
            }
            var index = select ? 1 : 0;
            if (Current.Lamp[0].Length > 0)
            {
                switch (seq)
                {
                    case 1:
                        index = Current.Lamp[index].Select2 ? 1 : 0;
                        break;
                    case 2:
                        index = Current.Lamp[index].Select3 ? 1 : 0;
                        break;
                    case 3:
                        index = Current.Lamp[index].Select4 ? 1 : 0;
                        break;
                    default:
                        index = Current.Lamp[index].Select ? 1 : 0;
                        break;
                }
            }

            Current.Lamp[index].Delay = value;
        }

        //共通の部分抜き出してみる
        private int GetLightDelay(int seq, bool select)
        {
            // Reads through the same choice as SetLightDelay, so a Light1 step and a Light2 step
            // whose selectors agree show the same number. This is why every delay setter raises
            // all eight delay properties. Example: Length 1, seq 0, select true and Lamp[1].Select
            // false return Lamp[0].Delay.
            if (Current == null)
            {
                return 0;
            }

            // Only lamp 1's Length decides between the two rules; lamp 2's Length is never read
            // here.
            if (Current.Lamp[0].Length == 0)
            {
                if (!select)
                {
                    return Current.Lamp[0].Delay;
                }
                else
                {
                    return Current.Lamp[1].Delay;
                }
            }
            else
            {
                int index = select ? 1 : 0;
                switch(seq)
                {
                    case 1:
                        if (!Current.Lamp[index].Select2)
                        {
                            return Current.Lamp[0].Delay;
                        }
                        return Current.Lamp[1].Delay;
                    case 2:
                        if (!Current.Lamp[index].Select3)
                        {
                            return Current.Lamp[0].Delay;
                        }
                        return Current.Lamp[1].Delay;
                    case 3:
                        if (!Current.Lamp[index].Select4)
                        {
                            return Current.Lamp[0].Delay;
                        }
                        return Current.Lamp[1].Delay;
                    default:
                        if (!Current.Lamp[index].Select)
                        {
                            return Current.Lamp[0].Delay;
                        }
                        return Current.Lamp[1].Delay;
                }
            }
        }

        //共通の部分抜き出してみる
        private void SetLightDelayUnit(int seq, bool select, TimeUnit value)
        {
            // Unit counterpart of SetLightDelay. It uses the same slot choice, so a unit is stored
            // beside the delay value it belongs to.
            if (Current == null)
            {
                return;
            }

            var index = select ? 1 : 0;
            if (Current.Lamp[0].Length > 0)
            {
                switch (seq)
                {
                    case 1:
                        index = Current.Lamp[index].Select2 ? 1 : 0;
                        break;
                    case 2:
                        index = Current.Lamp[index].Select3 ? 1 : 0;
                        break;
                    case 3:
                        index = Current.Lamp[index].Select4 ? 1 : 0;
                        break;
                    default:
                        index = Current.Lamp[index].Select ? 1 : 0;
                        break;
                }
            }

            Current.Lamp[index].DelayUnit = value;
        }

        //共通の部分抜き出してみる
        private TimeUnit GetLightDelayUnit(int seq, bool select)
        {
            // Unit counterpart of GetLightDelay, with the same slot choice. μs is the unit shown
            // when no device is selected.
            if (Current == null)
            {
                return TimeUnit.μs;
            }

            if (Current.Lamp[0].Length == 0)
            {
                if (!select)
                {
                    return Current.Lamp[0].DelayUnit;
                }
                else
                {
                    return Current.Lamp[1].DelayUnit;
                }
            }
            else
            {
                int index = select ? 1 : 0;
                switch(seq)
                {
                    case 1:
                        if (!Current.Lamp[index].Select2)
                        {
                            return Current.Lamp[0].DelayUnit;
                        }
                        return Current.Lamp[1].DelayUnit;
                    case 2:
                        if (!Current.Lamp[index].Select3)
                        {
                            return Current.Lamp[0].DelayUnit;
                        }
                        return Current.Lamp[1].DelayUnit;
                    case 3:
                        if (!Current.Lamp[index].Select4)
                        {
                            return Current.Lamp[0].DelayUnit;
                        }
                        return Current.Lamp[1].DelayUnit;
                    default:
                        if (!Current.Lamp[index].Select)
                        {
                            return Current.Lamp[0].DelayUnit;
                        }
                        return Current.Lamp[1].DelayUnit;
                }
            }
        }

        //L2 Reset
        public bool SeqL2Reset
        {
            get{
                if(Current == null){
                    // False with no device. Values written without a device are dropped, but
                    // notices are still raised.
                    return false;
                }
                return Current.SeqL2Reset;
            }
            set{
                if(Current != null){
                    Current.SeqL2Reset = value;
                    // The value is stored even on older firmware. When IsLaterVersion(4, 2) is
                    // false, a notice built from Resources.OlderVersionException and
                    // OppdClass.GetVersion(4, 2) is sent.
                    if (!Current.IsLaterVersion(4, 2))
                    {
                        MessengerInstance.Send<NotificationMessage>(
                            new NotificationMessage(this, null, string.Format(Resources.OlderVersionException,
                                                        OppdClass.GetVersion(4, 2))));
                    }
                }
                RaisePropertyChanged(() => SeqL2Reset);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        private bool IsSeqL2Reset
        {
            get
            {
                // The value the simulator acts on: the stored flag counts only when
                // IsLaterVersion(4, 2) is true. With no device it falls back to SeqL2Reset, which
                // is then false.
                if (Current == null)
                {
                    return SeqL2Reset;
                }
                else
                {
                    return Current.IsLaterVersion(4, 2) && SeqL2Reset;
                }
            }
        }

        //Light1
        public int Light1Length
        {
            // Lamp 1's step count. 0 shows no step rows, and each larger value shows one more row.
            // It also decides which rule GetLightDelay uses, so the setter raises every delay,
            // waveform and step property of lamp 1.
            get{
                if(Current == null){
                    return 0;
                }
                return Current.Lamp[0].Length;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Length = value;
                }
                RaisePropertyChanged(() => Light1Length);
                RaisePropertyChanged(() => Light1Sequence1);
                RaisePropertyChanged(() => Light1Sequence2);
                RaisePropertyChanged(() => Light1Sequence3);
                RaisePropertyChanged(() => Light1Sequence4);

                RaisePropertyChanged(() => Light1Waveform1Trigger);
                RaisePropertyChanged(() => Light1Waveform2Trigger);
                RaisePropertyChanged(() => Light1Waveform3Trigger);
                RaisePropertyChanged(() => Light1Waveform4Trigger);
                RaisePropertyChanged(() => Light1Trigger1Waveform1Brush);
                RaisePropertyChanged(() => Light1Trigger1Waveform2Brush);
                RaisePropertyChanged(() => Light1Trigger1Waveform3Brush);
                RaisePropertyChanged(() => Light1Trigger1Waveform4Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform1Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform2Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform3Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform4Brush);

                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1Delay4);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);

                // Lamp 2 is made to follow, so after an edit here both lamps share the same step
                // count. Editing Light2Length does not change lamp 1.
                Light2Length = value;   //Light2Lengthも変更
            }
        }
        public Visibility Light1Sequence1
        {
            get{
                // Row 1 shows for any Length other than 0. Rows 2, 3 and 4 show for Length of at
                // least 1, 2 and 3. Length 2 shows rows 1 to 3.
                if((Current != null) && (Current.Lamp[0].Length != 0)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light1Sequence2
        {
            get{
                if((Current != null) && (Current.Lamp[0].Length >= 1)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light1Sequence3
        {
            get{
                if((Current != null) && (Current.Lamp[0].Length >= 2)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light1Sequence4
        {
            get{
                if((Current != null) && (Current.Lamp[0].Length >= 3)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Selector for step 1 of lamp 1. It decides which trigger line is drawn black, where the
        /// lamp 1 output line sits for step 1, and which delay slot step 1 uses. That is why those
        /// notices follow each change.
        /// </summary>
        public bool? Light1Select
        {
            get{
                return (Current != null) && Current.Lamp[0].Select;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Select = (value == true);
                }
                RaisePropertyChanged(() => Light1Select);
                RaisePropertyChanged(() => Light1SelectInv);

                RaisePropertyChanged(() => Light1Waveform1Trigger);
                RaisePropertyChanged(() => Light1Trigger1Waveform1Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform1Brush);

                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1DelayUnit);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Negated view for the paired control. Only a write of true acts, and it clears
        /// Light1Select. A write of false is ignored, so unchecking one side never undoes the other
        /// side's check.
        /// </summary>
        public bool? Light1SelectInv
        {
            get{
                var val = Light1Select;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue){
                    Light1Select = false;
                }
            }
        }
        /// <summary>
        /// Step 1 level of lamp 1, stored in Lamp[0].Light. Steps 2 to 4 use Light2, Light3 and
        /// Light4 below.
        /// </summary>
        public int Light1Volume
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Light;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Light = value;
                }
                RaisePropertyChanged(() => Light1Volume);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1Width
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Width;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Width = value;
                }
                RaisePropertyChanged(() => Light1Width);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// The Trigger1 waveform getters copy Lamp1 polarity into their TriggerPath when read, so
        /// raising them here is what redraws those waveforms.
        /// </summary>
        public bool? Light1Polarity
        {
            get{
                return (Current != null) && Current.Lamp[0].Polarity;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Polarity = (value == true);
                }
                RaisePropertyChanged(() => Light1Polarity);

                RaisePropertyChanged(() => Trigger1Waveform1);
                RaisePropertyChanged(() => Trigger1Waveform2);
                RaisePropertyChanged(() => Trigger1Waveform3);
                RaisePropertyChanged(() => Trigger1Waveform4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Plain int cast of TimeUnit; 0 is shown with no device.
        /// </summary>
        public int Light1WidthUnit
        {
            get{
                if(Current != null){
                    return (int)Current.Lamp[0].WidthUnit;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].WidthUnit = (TimeUnit)value;
                }
                RaisePropertyChanged(() => Light1WidthUnit);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Delay of lamp 1 step 1, read through GetLightDelay. One write can change the value shown
        /// by any of the eight delay properties, so all eight are raised.
        /// </summary>
        public int Light1Delay
        {
            get{
                return GetLightDelay(0, false);
            }
            set{
                SetLightDelay(0, false, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Unit for lamp 1 step 1. Units share the two slots used by delays, so all eight unit
        /// properties are raised.
        /// </summary>
        public int Light1DelayUnit
        {
            get{
                return (int)GetLightDelayUnit(0, false);
            }
            set{
                SetLightDelayUnit(0, false, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Delay of lamp 1 step 2. Its slot is chosen by Lamp[0].Select2 once Length is above 0.
        /// </summary>
        public int Light1Delay2
        {
            get{
                return GetLightDelay(1, false);
            }
            set{
                SetLightDelay(1, false, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1DelayUnit2
        {
            get{
                return (int)GetLightDelayUnit(1, false);
            }
            set{
                SetLightDelayUnit(1, false, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Delay of lamp 1 step 3. Its slot is chosen by Lamp[0].Select3 once Length is above 0.
        /// </summary>
        public int Light1Delay3
        {
            get{
                return GetLightDelay(2, false);
            }
            set{
                SetLightDelay(2, false, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1DelayUnit3
        {
            get{
                return (int)GetLightDelayUnit(2, false);
            }
            set{
                SetLightDelayUnit(2, false, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Delay of lamp 1 step 4. Its slot is chosen by Lamp[0].Select4 once Length is above 0.
        /// </summary>
        public int Light1Delay4
        {
            get{
                return GetLightDelay(3, false);
            }
            set{
                SetLightDelay(3, false, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1DelayUnit4
        {
            get{
                return (int)GetLightDelayUnit(3, false);
            }
            set{
                SetLightDelayUnit(3, false, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// One of three exclusive modes stored in Lamp[0].Feedback. A write of true selects モニタ; a
        /// write of false changes nothing, because the other choice's true write sets the mode. All
        /// three are raised so the whole group redraws.
        /// </summary>
        public bool Light1Monitor
        {
            get{
                return (Current != null) && (Current.Lamp[0].Feedback == FeedbackMode.モニタ);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[0].Feedback = FeedbackMode.モニタ;
                    }
                }
                RaisePropertyChanged(() => Light1Monitor);
                RaisePropertyChanged(() => Light1Feedback);
                RaisePropertyChanged(() => Light1cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool Light1Feedback
        {
            get{
                // Selects フィードバック on a write of true; a write of false does nothing.
                return (Current != null) && (Current.Lamp[0].Feedback == FeedbackMode.フィードバック);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[0].Feedback = FeedbackMode.フィードバック;
                    }
                }
                RaisePropertyChanged(() => Light1Monitor);
                RaisePropertyChanged(() => Light1Feedback);
                RaisePropertyChanged(() => Light1cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool Light1cPb
        {
            get{
                // Selects 外部点灯制御 on a write of true; a write of false does nothing.
                return (Current != null) && (Current.Lamp[0].Feedback == FeedbackMode.外部点灯制御);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[0].Feedback = FeedbackMode.外部点灯制御;
                    }
                }
                RaisePropertyChanged(() => Light1Monitor);
                RaisePropertyChanged(() => Light1Feedback);
                RaisePropertyChanged(() => Light1cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1MonitorLow
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].MonitorLow;
                }
                return 0;
            }
            set{
                // Capped at 200: entering 250 stores 200, and the notice shows 200. There is no
                // lower bound here, and MonitorHigh has no cap.
                if(value > 200){
                    value = 200;
                }
                if(Current != null){
                    Current.Lamp[0].MonitorLow = value;
                }
                RaisePropertyChanged(() => Light1MonitorLow);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1MonitorHigh
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].MonitorHigh;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].MonitorHigh = value;
                }
                RaisePropertyChanged(() => Light1MonitorHigh);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 2 of lamp 1, with the same effects as Light1Select, but only on step
        /// 2's trigger lines, output line and delay slot.
        /// </summary>
        public bool? Light1Select2
        {
            get{
                return (Current != null) && Current.Lamp[0].Select2;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Select2 = (value == true);
                }
                RaisePropertyChanged(() => Light1Select2);
                RaisePropertyChanged(() => Light1Select2Inv);

                RaisePropertyChanged(() => Light1Waveform2Trigger);
                RaisePropertyChanged(() => Light1Trigger1Waveform2Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform2Brush);

                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1DelayUnit2);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light1Select2Inv
        {
            get{
                var val = Light1Select2;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light1Select2 = false;
                }
            }
        }
        public int Light1Volume2
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Light2;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Light2 = value;
                }
                RaisePropertyChanged(() => Light1Volume2);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1Width2
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Width2;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Width2 = value;
                }
                RaisePropertyChanged(() => Light1Width2);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 3 of lamp 1; it refreshes step 3's waveform and delay properties.
        /// </summary>
        public bool? Light1Select3
        {
            get{
                return (Current != null) && Current.Lamp[0].Select3;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Select3 = (value == true);
                }
                RaisePropertyChanged(() => Light1Select3);
                RaisePropertyChanged(() => Light1Select3Inv);

                RaisePropertyChanged(() => Light1Waveform3Trigger);
                RaisePropertyChanged(() => Light1Trigger1Waveform3Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform3Brush);

                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1DelayUnit3);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light1Select3Inv
        {
            get{
                var val = Light1Select3;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light1Select3 = false;
                }
            }
        }
        public int Light1Volume3
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Light3;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Light3 = value;
                }
                RaisePropertyChanged(() => Light1Volume3);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1Width3
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Width3;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Width3 = value;
                }
                RaisePropertyChanged(() => Light1Width3);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 4 of lamp 1; it refreshes step 4's waveform and delay properties.
        /// </summary>
        public bool? Light1Select4
        {
            get{
                return (Current != null) && Current.Lamp[0].Select4;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Select4 = (value == true);
                }
                RaisePropertyChanged(() => Light1Select4);
                RaisePropertyChanged(() => Light1Select4Inv);

                RaisePropertyChanged(() => Light1Waveform4Trigger);
                RaisePropertyChanged(() => Light1Trigger1Waveform4Brush);
                RaisePropertyChanged(() => Light1Trigger2Waveform4Brush);

                RaisePropertyChanged(() => Light1Delay4);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light1Select4Inv
        {
            get{
                var val = Light1Select4;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light1Select4 = false;
                }
            }
        }
        public int Light1Volume4
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Light4;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Light4 = value;
                }
                RaisePropertyChanged(() => Light1Volume4);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light1Width4
        {
            get{
                if(Current != null){
                    return Current.Lamp[0].Width4;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[0].Width4 = value;
                }
                RaisePropertyChanged(() => Light1Width4);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }

        //Light2
        public int Light2Length
        {
            // The Light2 properties mirror the Light1 ones on Lamp[1]. This setter does not feed
            // back into Light1Length.
            get{
                if(Current != null){
                    return Current.Lamp[1].Length;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Length = value;
                }
                RaisePropertyChanged(() => Light2Length);
                RaisePropertyChanged(() => Light2Sequence1);
                RaisePropertyChanged(() => Light2Sequence2);
                RaisePropertyChanged(() => Light2Sequence3);
                RaisePropertyChanged(() => Light2Sequence4);

                RaisePropertyChanged(() => Light2Waveform1Trigger);
                RaisePropertyChanged(() => Light2Waveform2Trigger);
                RaisePropertyChanged(() => Light2Waveform3Trigger);
                RaisePropertyChanged(() => Light2Waveform4Trigger);
                RaisePropertyChanged(() => Light2Trigger1Waveform1Brush);
                RaisePropertyChanged(() => Light2Trigger1Waveform2Brush);
                RaisePropertyChanged(() => Light2Trigger1Waveform3Brush);
                RaisePropertyChanged(() => Light2Trigger1Waveform4Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform1Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform2Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform3Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform4Brush);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2Delay4);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public Visibility Light2Sequence1
        {
            get{
                // Row rules match Light1Sequence1, applied to Lamp[1].Length.
                if((Current != null) && (Current.Lamp[1].Length != 0)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light2Sequence2
        {
            get{
                if((Current != null) && (Current.Lamp[1].Length >= 1)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light2Sequence3
        {
            get{
                if((Current != null) && (Current.Lamp[1].Length >= 2)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility Light2Sequence4
        {
            get{
                if((Current != null) && (Current.Lamp[1].Length >= 3)){
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Selector for step 1 of lamp 2. With Length above 0, it picks the delay slot for
        /// Light2Delay.
        /// </summary>
        public bool? Light2Select
        {
            get{
                return (Current != null) && Current.Lamp[1].Select;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Select = (value == true);
                }
                RaisePropertyChanged(() => Light2Select);
                RaisePropertyChanged(() => Light2SelectInv);

                RaisePropertyChanged(() => Light2Waveform1Trigger);
                RaisePropertyChanged(() => Light2Trigger1Waveform1Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform1Brush);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2DelayUnit);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Negated view; only a write of true acts, and it clears Light2Select.
        /// </summary>
        public bool? Light2SelectInv
        {
            get{
                var val = Light2Select;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light2Select = false;
                }
            }
        }
        public int Light2Volume
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Light;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Light = value;
                }
                RaisePropertyChanged(() => Light2Volume);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Width
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Width;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Width = value;
                }
                RaisePropertyChanged(() => Light2Width);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Redraws the Trigger2 waveforms, whose getters copy Lamp2 polarity when read.
        /// </summary>
        public bool? Light2Polarity
        {
            get{
                return (Current != null) && Current.Lamp[1].Polarity;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Polarity = (value == true);
                }
                RaisePropertyChanged(() => Light2Polarity);

                RaisePropertyChanged(() => Trigger2Waveform1);
                RaisePropertyChanged(() => Trigger2Waveform2);
                RaisePropertyChanged(() => Trigger2Waveform3);
                RaisePropertyChanged(() => Trigger2Waveform4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2WidthUnit
        {
            get{
                if(Current != null){
                    return (int)Current.Lamp[1].WidthUnit;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].WidthUnit = (TimeUnit)value;
                }
                RaisePropertyChanged(() => Light2WidthUnit);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Passing select true puts lamp 2's selectors in charge; with lamp 1 Length 0 it reads and
        /// writes Lamp[1].Delay. The shared slots are why lamp 1's delays are raised too.
        /// </summary>
        public int Light2Delay
        {
            get{
                return GetLightDelay(0, true);
            }
            set{
                SetLightDelay(0, true, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Lamp 2 unit. It shares slots with lamp 1's units, so all eight unit properties are
        /// raised.
        /// </summary>
        public int Light2DelayUnit
        {
            get{
                return (int)GetLightDelayUnit(0, true);
            }
            set{
                SetLightDelayUnit(0, true, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Delay2
        {
            get{
                return GetLightDelay(1, true);
            }
            set{
                SetLightDelay(1, true, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2DelayUnit2
        {
            get{
                return (int)GetLightDelayUnit(1, true);
            }
            set{
                SetLightDelayUnit(1, true, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Delay3
        {
            get{
                return GetLightDelay(2, true);
            }
            set{
                SetLightDelay(2, true, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2DelayUnit3
        {
            get{
                return (int)GetLightDelayUnit(2, true);
            }
            set{
                SetLightDelayUnit(2, true, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Delay4
        {
            get{
                return GetLightDelay(3, true);
            }
            set{
                SetLightDelay(3, true, value);
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Delay2);
                RaisePropertyChanged(() => Light1Delay3);
                RaisePropertyChanged(() => Light1Delay4);

                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2Delay4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2DelayUnit4
        {
            get{
                return (int)GetLightDelayUnit(3, true);
            }
            set{
                SetLightDelayUnit(3, true, (TimeUnit)value);
                RaisePropertyChanged(() => Light1DelayUnit);
                RaisePropertyChanged(() => Light1DelayUnit2);
                RaisePropertyChanged(() => Light1DelayUnit3);
                RaisePropertyChanged(() => Light1DelayUnit4);

                RaisePropertyChanged(() => Light2DelayUnit);
                RaisePropertyChanged(() => Light2DelayUnit2);
                RaisePropertyChanged(() => Light2DelayUnit3);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Exclusive mode group for Lamp[1].Feedback. As with lamp 1, only a write of true changes
        /// the mode.
        /// </summary>
        public bool Light2Monitor
        {
            get{
                return (Current != null) && (Current.Lamp[1].Feedback == FeedbackMode.モニタ);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[1].Feedback = FeedbackMode.モニタ;
                    }
                }
                RaisePropertyChanged(() => Light2Monitor);
                RaisePropertyChanged(() => Light2Feedback);
                RaisePropertyChanged(() => Light2cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool Light2Feedback
        {
            get{
                return (Current != null) && (Current.Lamp[1].Feedback == FeedbackMode.フィードバック);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[1].Feedback = FeedbackMode.フィードバック;
                    }
                }
                RaisePropertyChanged(() => Light2Monitor);
                RaisePropertyChanged(() => Light2Feedback);
                RaisePropertyChanged(() => Light2cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool Light2cPb
        {
            get{
                return (Current != null) && (Current.Lamp[1].Feedback == FeedbackMode.外部点灯制御);
            }
            set{
                if(Current != null){
                    if(value){
                        Current.Lamp[1].Feedback = FeedbackMode.外部点灯制御;
                    }
                }
                RaisePropertyChanged(() => Light2Monitor);
                RaisePropertyChanged(() => Light2Feedback);
                RaisePropertyChanged(() => Light2cPb);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2MonitorLow
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].MonitorLow;
                }
                return 0;
            }
            set{
                // Same 200 cap as Light1MonitorLow.
                if(value > 200){
                    value = 200;
                }
                if(Current != null){
                    Current.Lamp[1].MonitorLow = value;
                }
                RaisePropertyChanged(() => Light2MonitorLow);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2MonitorHigh
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].MonitorHigh;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].MonitorHigh = value;
                }
                RaisePropertyChanged(() => Light2MonitorHigh);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 2 of lamp 2; it refreshes step 2's lamp 2 waveform and delay
        /// properties.
        /// </summary>
        public bool? Light2Select2
        {
            get{
                return (Current != null) && Current.Lamp[1].Select2;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Select2 = (value == true);
                }
                RaisePropertyChanged(() => Light2Select2);
                RaisePropertyChanged(() => Light2Select2Inv);

                RaisePropertyChanged(() => Light2Waveform2Trigger);
                RaisePropertyChanged(() => Light2Trigger1Waveform2Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform2Brush);

                RaisePropertyChanged(() => Light2Delay2);
                RaisePropertyChanged(() => Light2DelayUnit2);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light2Select2Inv
        {
            get{
                var val = Light2Select2;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light2Select2 = false;
                }
            }
        }
        public int Light2Volume2
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Light2;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Light2 = value;
                }
                RaisePropertyChanged(() => Light2Volume2);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Width2
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Width2;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Width2 = value;
                }
                RaisePropertyChanged(() => Light2Width2);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 3 of lamp 2; it refreshes step 3's lamp 2 waveform and delay
        /// properties.
        /// </summary>
        public bool? Light2Select3
        {
            get{
                return (Current != null) && Current.Lamp[1].Select3;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Select3 = (value == true);
                }
                RaisePropertyChanged(() => Light2Select3);
                RaisePropertyChanged(() => Light2Select3Inv);

                RaisePropertyChanged(() => Light2Waveform3Trigger);
                RaisePropertyChanged(() => Light2Trigger1Waveform3Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform3Brush);

                RaisePropertyChanged(() => Light2Delay3);
                RaisePropertyChanged(() => Light2DelayUnit3);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light2Select3Inv
        {
            get{
                var val = Light2Select3;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light2Select3 = false;
                }
            }
        }
        public int Light2Volume3
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Light3;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Light3 = value;
                }
                RaisePropertyChanged(() => Light2Volume3);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Width3
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Width3;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Width3 = value;
                }
                RaisePropertyChanged(() => Light2Width3);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Selector for step 4 of lamp 2; it refreshes step 4's lamp 2 waveform and delay
        /// properties.
        /// </summary>
        public bool? Light2Select4
        {
            get{
                return (Current != null) && Current.Lamp[1].Select4;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Select4 = (value == true);
                }
                RaisePropertyChanged(() => Light2Select4);
                RaisePropertyChanged(() => Light2Select4Inv);

                RaisePropertyChanged(() => Light2Waveform4Trigger);
                RaisePropertyChanged(() => Light2Trigger1Waveform4Brush);
                RaisePropertyChanged(() => Light2Trigger2Waveform4Brush);

                RaisePropertyChanged(() => Light2Delay4);
                RaisePropertyChanged(() => Light2DelayUnit4);

                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public bool? Light2Select4Inv
        {
            get{
                var val = Light2Select4;
                if(!val.HasValue){
                    return null;
                }
                return !val;
            }
            set{
                if(value == true && value.HasValue)
                {
                    Light2Select4 = false;
                }
            }
        }
        public int Light2Volume4
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Light4;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Light4 = value;
                }
                RaisePropertyChanged(() => Light2Volume4);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        public int Light2Width4
        {
            get{
                if(Current != null){
                    return Current.Lamp[1].Width4;
                }
                return 0;
            }
            set{
                if(Current != null){
                    Current.Lamp[1].Width4 = value;
                }
                RaisePropertyChanged(() => Light2Width4);
                RaisePropertyChanged(() => EditedVisibility);
            }
        }
        /// <summary>
        /// Lightのシリーズ取得
        /// </summary>
        public RelayCommand GetSeriesCommand{ get; private set; }

        private void GetVersion()
        {
            // Called by OpenCommandExec on a worker thread, with Current already set. It reads the
            // two version parameters, unpacks them into Current with UnpackFromBytes(data.Data, 2)
            // and shows Current.GetVersion(). Errors propagate to the caller.
            if(PreviewClient != null)
            {
                PreviewClient(this, null);
            }

            var data = this.Client.Backup(new IPEndPoint(IPAddress.Parse(SelectedIpAddress), OppdUdpClient.OPPDPORT), new ParamIndex[]{ParamIndex.Software_Version, ParamIndex.Software_SubVersion});
            Current.UnpackFromBytes(data.Data, 2);

            DeviceVersion = Current.GetVersion();
        }

        /// <summary>
        /// 対象デバイスのop-1シリーズを取得
        /// </summary>
        private void GetSeries()
        {
            // Reads both lamp series ids from the device, loads the LED table on first use and
            // matches each id to a row. Exceptions propagate, so each caller wraps this in its own
            // try block.
            if(PreviewClient != null)
            {
                PreviewClient(this, null);
            }

            var data = this.Client.Backup(new IPEndPoint(IPAddress.Parse(this.SelectedIpAddress), OppdUdpClient.OPPDPORT), new ParamIndex[]{ParamIndex.ランプ1シリーズ, ParamIndex.ランプ2シリーズ});

            // The CSV resource is parsed once per view model with CsvHelper and kept in Series for
            // later reads.
            if(Series == null)
            {
                Series = new List<LedProduct>();
                using (var stringReader = new StringReader(Resources.LED))
                {
                    var csvReader = new CsvReader(stringReader);
                    var lst = csvReader.GetRecords<LedProduct>();
                    foreach (var m in lst)
                    {
                        Series.Add(m);
                    }
                }
            }
            // Bit 0x800 is split off as a flag, and the lower 11 bits are the table id. A raw
            // 0x0805 sets the flag and looks up id 5; a raw 0x0005 looks up id 5 with the flag
            // clear.
            var ids = OppdClass.BytesToUShort(data.Data, 2);

            Light1SeriesFlag = ids[0] >= 0x800;
            ids[0] &= 0x7ff;
            // Find returns null when no row has the id. The display then shows "Unknown", hides
            // the marker and uses a Transparent colour.
            var series1 = Series.Find(m => m.Id == ids[0]);
            Light1SeriesData = series1;

            Light2SeriesFlag = ids[1] >= 0x800;
            ids[1] &= 0x7ff;
            var series2 = Series.Find(m => m.Id == ids[1]);
            Light2SeriesData = series2;

            // These notices are raised on whichever thread ran GetSeries, which is a worker thread
            // when it is called from OpenCommandExec.
            RaisePropertyChanged(() => Light1Series);
            RaisePropertyChanged(() => Light1SeriesColor);
            RaisePropertyChanged(() => Light1SeriesStroke);
            RaisePropertyChanged(() => Light1SeriesVisibility);

            RaisePropertyChanged(() => Light2Series);
            RaisePropertyChanged(() => Light2SeriesColor);
            RaisePropertyChanged(() => Light2SeriesStroke);
            RaisePropertyChanged(() => Light2SeriesVisibility);
        }

        private void GetSeriesCommandExec()
        {
            // Runs GetSeries on the calling thread while IsClientReady is false, and reports
            // failures through the messenger.
            try
            {
                IsClientReady = false;

                GetSeries();
            }
            catch(Exception ex)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }finally{
                IsClientReady = true;
            }
        }

        /// <summary>
        /// シリーズ情報ボタンを押すことが可能か取得する
        /// </summary>
        public bool CanGetSeriesCommand
        {
            get
            {
                // Disabled while busy or while the simulator runs. Both the IsClientReady setter
                // and the IsSeqTest setter raise it.
                return IsClientReady && !IsSeqTest;
            }
        }

        private Brush GetColor(string series)
        {
            // Maps the table's colour code to a brush: "W", "R" and "B" give white, red and blue.
            // An empty code gives Transparent, and any other code gives LightGray.
            if(series == string.Empty)
            {
                return Brushes.Transparent;
            }

            switch(series)
            {
                case "W":
                    return Brushes.White;
                case "R":
                    return Brushes.Red;
                case "B":
                    return Brushes.Blue;
                default:
                    return Brushes.LightGray;
            }
        }

        private Brush GetColor(LedProduct prd)
        {
            if(prd == null){
                return Brushes.Transparent;
            }

            return GetColor(prd.Color);
        }

        private string GetSeriesName(LedProduct prd)
        {
            // Returns Name alone when Power is "-", and otherwise name, a space, the power and
            // "W": Name "A" with Power "10" gives "A 10W".
            if(prd == null){
                return "Unknown";
            }
            if(prd.Power == "-")
            {
                return prd.Name;
            }
            else
            {
                return prd.Name + " " + prd.Power + "W";
            }
        }

        public string Light1Series
        {
            get
            {
                return GetSeriesName(Light1SeriesData);
            }
        }
        public Brush Light1SeriesColor
        {
            get
            {
                return GetColor(Light1SeriesData);
            }
        }
        public Brush Light1SeriesStroke
        {
            get
            {
                // Black for an id read without the 0x800 flag, DarkGray when the flag was set.
                if(!Light1SeriesFlag)
                {
                    return Brushes.Black;
                }
                else
                {
                    return Brushes.DarkGray;
                }
            }
        }
        public Visibility Light1SeriesVisibility
        {
            get
            {
                // Hidden keeps the marker's layout space while it is invisible, unlike the
                // Collapsed used for the sequence rows.
                if(Light1SeriesData != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }
        public string Light2Series
        {
            get
            {
                return GetSeriesName(Light2SeriesData);
            }
        }
        public Brush Light2SeriesColor
        {
            get
            {
                return GetColor(Light2SeriesData);
            }
        }
        public Brush Light2SeriesStroke
        {
            get
            {
                if(!Light2SeriesFlag)
                {
                    return Brushes.Black;
                }
                else
                {
                    return Brushes.DarkGray;
                }
            }
        }
        public Visibility Light2SeriesVisibility
        {
            get
            {
                if(Light2SeriesData != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        private Brush GetLightOutputBrush(bool select)
        {
            // DarkCyan when select is false, DarkMagenta when it is true.
            if(!select)
            {
                return Brushes.DarkCyan;
            }
            else
            {
                return Brushes.DarkMagenta;
            }
        }
        private Brush GetTriggerBrush(bool select, int len)
        {
            // Black when select is true, LightGray otherwise; the result depends on select alone.
            if (!select)
            {
                return Brushes.LightGray;
            }
            else
            {
                return Brushes.Black;
            }
        }
        private int GetLightOutputLine(bool select, int len)
        {
            // -10 when the step's selector is set and -90 when it is clear. The Waveform Trigger
            // properties bind these numbers and fall back to -30 with no device.
            if(!select)
            {
                return -90;
            }
            else{
                return -10;
            }
        }

        public TriggerPath Trigger1Waveform1
        {
            get
            {
                // Before returning the stored TriggerPath, the getter copies Lamp1 polarity into
                // it, so the object follows polarity only when it is read. The setter stores the
                // object without touching polarity.
                if(Current != null)
                {
                    _TriggerWaveforms[0].Polarity = Current.Lamp1.Polarity;
                }
                return _TriggerWaveforms[0];
            }
            set
            {
                _TriggerWaveforms[0] = value;
            }
        }
        public TriggerPath Trigger1Waveform2
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[1].Polarity = Current.Lamp1.Polarity;
                }
                return _TriggerWaveforms[1];
            }
            set
            {
                _TriggerWaveforms[1] = value;
            }
        }
        public TriggerPath Trigger1Waveform3
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[2].Polarity = Current.Lamp1.Polarity;
                }
                return _TriggerWaveforms[2];
            }
            set
            {
                _TriggerWaveforms[2] = value;
            }
        }
        public TriggerPath Trigger1Waveform4
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[3].Polarity = Current.Lamp1.Polarity;
                }
                return _TriggerWaveforms[3];
            }
            set
            {
                _TriggerWaveforms[3] = value;
            }
        }
        public TriggerPath Trigger2Waveform1
        {
            get
            {
                // Trigger 2 slots take their polarity from Lamp2 instead of Lamp1.
                if(Current != null)
                {
                    _TriggerWaveforms[4].Polarity = Current.Lamp2.Polarity;
                }
                return _TriggerWaveforms[4];
            }
            set
            {
                _TriggerWaveforms[4] = value;
            }
        }
        public TriggerPath Trigger2Waveform2
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[5].Polarity = Current.Lamp2.Polarity;
                }
                return _TriggerWaveforms[5];
            }
            set
            {
                _TriggerWaveforms[5] = value;
            }
        }
        public TriggerPath Trigger2Waveform3
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[6].Polarity = Current.Lamp2.Polarity;
                }
                return _TriggerWaveforms[6];
            }
            set
            {
                _TriggerWaveforms[6] = value;
            }
        }
        public TriggerPath Trigger2Waveform4
        {
            get
            {
                if(Current != null)
                {
                    _TriggerWaveforms[7].Polarity = Current.Lamp2.Polarity;
                }
                return _TriggerWaveforms[7];
            }
            set
            {
                _TriggerWaveforms[7] = value;
            }
        }

        public Brush Light1Trigger1Waveform1Brush
        {
            get
            {
                // Trigger1 brushes pass the negated selector and Trigger2 brushes pass the
                // selector itself. For each step, one of the two lines is black and the other
                // LightGray: Lamp1.Select true makes this brush LightGray and
                // Light1Trigger2Waveform1Brush black.
                if(Current != null){
                    return GetTriggerBrush(!Current.Lamp1.Select, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger1Waveform2Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp1.Select2, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger1Waveform3Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp1.Select3, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger1Waveform4Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp1.Select4, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger2Waveform1Brush
        {
            get
            {
                if(Current != null){
                    return GetTriggerBrush(Current.Lamp1.Select, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger2Waveform2Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp1.Select2, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger2Waveform3Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp1.Select3, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light1Trigger2Waveform4Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp1.Select4, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger1Waveform1Brush
        {
            get
            {
                // Lamp 2's brushes follow the same pairing rule with Lamp2's selectors.
                if(Current != null){
                    return GetTriggerBrush(!Current.Lamp2.Select, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger1Waveform2Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp2.Select2, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger1Waveform3Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp2.Select3, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger1Waveform4Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(!Current.Lamp2.Select4, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger2Waveform1Brush
        {
            get
            {
                if(Current != null){
                    return GetTriggerBrush(Current.Lamp2.Select, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger2Waveform2Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp2.Select2, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger2Waveform3Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp2.Select3, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }
        public Brush Light2Trigger2Waveform4Brush
        {
            get
            {
                if (Current != null)
                {
                    return GetTriggerBrush(Current.Lamp2.Select4, Current.Lamp[0].Length);
                }
                return Brushes.Transparent;
            }
        }

        public int Light1Waveform1Trigger
        {
            get{
                // Position for lamp 1 step 1's output line: -10 when Lamp1.Select is set, -90 when
                // it is clear, and -30 with no device.
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp1.Select, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light1Waveform2Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp1.Select2, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light1Waveform3Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp1.Select3, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light1Waveform4Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp1.Select4, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light2Waveform1Trigger
        {
            get{
                // Lamp 2's positions follow the same rule with Lamp2's selectors.
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp2.Select, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light2Waveform2Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp2.Select2, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light2Waveform3Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp2.Select3, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        public int Light2Waveform4Trigger
        {
            get{
                if(Current != null){
                    return GetLightOutputLine(Current.Lamp2.Select4, Current.Lamp[0].Length);
                }
                return -30;
            }
        }
        #endregion

        #region ダンプデータ用変数の取得または設定
        private string _DeviceVersion = string.Empty;
        /// <summary>
        /// Set by GetVersion from Current.GetVersion(). It is empty until the first open, and
        /// replacing Current does not clear it.
        /// </summary>
        public string DeviceVersion
        {
            get{
                return _DeviceVersion;
            }
            set{
                _DeviceVersion = value;
                RaisePropertyChanged(() => DeviceVersion);
            }
        }
        #endregion
        
        #region 点灯シーケンスシミュレータ
        private bool _IsSeqTest;
        public bool IsSeqTest
        {
            get{
                return _IsSeqTest;
            }
            set {
                // Only real transitions act. Turning on resets both lamps to step 1, inactive,
                // clones Current into testObj, fixes the endpoint, starts the parameter read and
                // disables the device commands. Turning off sets both steps to 0, writes the
                // device back through FinSeqTest and re-enables the commands. Setting the same
                // value again only re-raises notices.
                if (!_IsSeqTest && (value != false))
                {
                    IsSeqTestL1 = false;
                    IsSeqTestL2 = false;
                    SeqTestNo[0] = 1;
                    SeqTestNo[1] = 1;
                    SeqTestActivate[0] = false;
                    SeqTestActivate[1] = false;
                    // Current must be set before the simulator starts. The stepping and polarity
                    // writes read lamp settings from testObj, not from Current.
                    testObj = (OppdClass)Current.Clone();
                    testIPE = new IPEndPoint(IPAddress.Parse(SelectedIpAddress), OppdUdpClient.OPPDPORT);
                    // ReadSeqTest is async void and returns at its first await, so the lines below
                    // run before the device read has finished.
                    ReadSeqTest();
                    CanBackupCommandExec = false;
                    CanRestoreCommandExec = false;
                    CanSetNetworkCommand = false;
                    IsClientReady = false;
                }
                else if(_IsSeqTest && (value != true))
                {
                    // Step 0 matches none of the numbers 1 to 4 checked by GetSeqBrush, so every
                    // step cell turns Transparent and every label White.
                    SeqTestNo[0] = 0;
                    SeqTestNo[1] = 0;
                    SeqTestActivate[0] = false;
                    SeqTestActivate[1] = false;
                    FinSeqTest();
                    CanBackupCommandExec = true;
                    CanRestoreCommandExec = true;
                    CanSetNetworkCommand = true;
                    IsClientReady = true;
                }
                _IsSeqTest = value;
                RaisePropertyChanged(() => IsSeqTest);
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => CanGetSeriesCommand);
                RaisePropertyChanged(() => SeqTestVisibility);
                RaisePropertyChanged(() => SeqNo11Brush);
                RaisePropertyChanged(() => SeqNo12Brush);
                RaisePropertyChanged(() => SeqNo13Brush);
                RaisePropertyChanged(() => SeqNo14Brush);
                RaisePropertyChanged(() => SeqNo21Brush);
                RaisePropertyChanged(() => SeqNo22Brush);
                RaisePropertyChanged(() => SeqNo23Brush);
                RaisePropertyChanged(() => SeqNo24Brush);
                RaisePropertyChanged(() => SeqNo11LabelBrush);
                RaisePropertyChanged(() => SeqNo12LabelBrush);
                RaisePropertyChanged(() => SeqNo13LabelBrush);
                RaisePropertyChanged(() => SeqNo14LabelBrush);
                RaisePropertyChanged(() => SeqNo21LabelBrush);
                RaisePropertyChanged(() => SeqNo22LabelBrush);
                RaisePropertyChanged(() => SeqNo23LabelBrush);
                RaisePropertyChanged(() => SeqNo24LabelBrush);
            }
        }

        private Color _SeqTestColor = Colors.LightSteelBlue;
        /// <summary>
        /// Highlight colour for the active step. A change re-raises the sixteen step brushes only
        /// while the simulator runs; outside it, no cell is highlighted.
        /// </summary>
        public Color SeqTestColor
        {
            get
            {
                return  _SeqTestColor;
            }
            set
            {
                _SeqTestColor = value;
                RaisePropertyChanged(() => SeqTestColor);
                if(IsSeqTest)
                {
                    RaisePropertyChanged(() => SeqNo11Brush);
                    RaisePropertyChanged(() => SeqNo12Brush);
                    RaisePropertyChanged(() => SeqNo13Brush);
                    RaisePropertyChanged(() => SeqNo14Brush);
                    RaisePropertyChanged(() => SeqNo21Brush);
                    RaisePropertyChanged(() => SeqNo22Brush);
                    RaisePropertyChanged(() => SeqNo23Brush);
                    RaisePropertyChanged(() => SeqNo24Brush);
                    RaisePropertyChanged(() => SeqNo11LabelBrush);
                    RaisePropertyChanged(() => SeqNo12LabelBrush);
                    RaisePropertyChanged(() => SeqNo13LabelBrush);
                    RaisePropertyChanged(() => SeqNo14LabelBrush);
                    RaisePropertyChanged(() => SeqNo21LabelBrush);
                    RaisePropertyChanged(() => SeqNo22LabelBrush);
                    RaisePropertyChanged(() => SeqNo23LabelBrush);
                    RaisePropertyChanged(() => SeqNo24LabelBrush);
                }
            }
        }

        private SolidColorBrush _SeqTestBrush;
        private Brush SeqTestBrush
        {
            // One SolidColorBrush is made on first use and recoloured in place when SeqTestColor
            // differs, so every highlighted cell shares the same brush object.
            get
            {
                if (_SeqTestBrush == null)
                {
                    _SeqTestBrush = new SolidColorBrush(SeqTestColor);
                }
                else if (_SeqTestBrush.Color != SeqTestColor)
                {
                    _SeqTestBrush.Color = SeqTestColor;
                }
                return _SeqTestBrush;
            }
        }

        private Brush GetSeqBrush(int no, int lamp)
        {
            // Highlight when cell number no equals the lamp's current step, Transparent otherwise.
            // With SeqTestNo[0] at 2, only SeqNo12Brush is highlighted among the lamp 1 cells.
            if(no != lamp)
            {
                return Brushes.Transparent;
            }
            else
            {
                return SeqTestBrush;
            }
        }

        /// <summary>
        /// In SeqNoLS, L is the lamp (1 reads SeqTestNo[0], 2 reads SeqTestNo[1]) and S is the step
        /// number compared against it.
        /// </summary>
        public Brush SeqNo11Brush
        {
            get{ return GetSeqBrush(1, SeqTestNo[0]); }
        }
        public Brush SeqNo12Brush
        {
            get{ return GetSeqBrush(2, SeqTestNo[0]); }
        }
        public Brush SeqNo13Brush
        {
            get{ return GetSeqBrush(3, SeqTestNo[0]); }
        }
        public Brush SeqNo14Brush
        {
            get{ return GetSeqBrush(4, SeqTestNo[0]); }
        }
        public Brush SeqNo21Brush
        {
            get{ return GetSeqBrush(1, SeqTestNo[1]); }
        }
        public Brush SeqNo22Brush
        {
            get{ return GetSeqBrush(2, SeqTestNo[1]); }
        }
        public Brush SeqNo23Brush
        {
            get{ return GetSeqBrush(3, SeqTestNo[1]); }
        }
        public Brush SeqNo24Brush
        {
            get{ return GetSeqBrush(4, SeqTestNo[1]); }
        }

        private Brush GetSeqLabelBrush(int no, int lamp)
        {
            // Label counterpart of GetSeqBrush: the highlight on a match, White otherwise.
            if(no != lamp)
            {
                return Brushes.White;
            }
            else
            {
                return SeqTestBrush;
            }
        }
        public Brush SeqNo11LabelBrush
        {
            get{ return GetSeqLabelBrush(1, SeqTestNo[0]); }
        }
        public Brush SeqNo12LabelBrush
        {
            get{ return GetSeqLabelBrush(2, SeqTestNo[0]); }
        }
        public Brush SeqNo13LabelBrush
        {
            get{ return GetSeqLabelBrush(3, SeqTestNo[0]); }
        }
        public Brush SeqNo14LabelBrush
        {
            get{ return GetSeqLabelBrush(4, SeqTestNo[0]); }
        }
        public Brush SeqNo21LabelBrush
        {
            get{ return GetSeqLabelBrush(1, SeqTestNo[1]); }
        }
        public Brush SeqNo22LabelBrush
        {
            get{ return GetSeqLabelBrush(2, SeqTestNo[1]); }
        }
        public Brush SeqNo23LabelBrush
        {
            get{ return GetSeqLabelBrush(3, SeqTestNo[1]); }
        }
        public Brush SeqNo24LabelBrush
        {
            get{ return GetSeqLabelBrush(4, SeqTestNo[1]); }
        }

        public Visibility SeqTestVisibility
        {
            get{
                // The simulator's step markers are shown only while IsSeqTest is true.
                if(!IsSeqTest)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private bool _IsSeqTestL1;
        public bool IsSeqTestL1
        {
            get{
                return _IsSeqTestL1;
            }
            set{
                // While the simulator runs, each change writes lamp 1's polarity to the device and
                // then advances the simulated steps. Outside the test, the value is only stored.
                _IsSeqTestL1 = value;
                if (IsSeqTest)
                {
                    WriteSeqTest(0, value);
                    SimulateSeqTest();
                }
                RaisePropertyChanged(() => IsSeqTestL1);
            }
        }
        public RelayCommand SeqTestL1Command{ get; private set; }
        private void SeqTestL1CommandExec()
        {
            // The first call presses input 1 and starts the 100 ms timer; each later call only
            // sets IsSeqTestL1Clicked. A tick clears that mark, and the first tick that finds it
            // clear releases the input. After the last call, the input stays on for one to two
            // ticks, about 100 to 200 ms.
            if (!IsSeqTestL1Clicked)
            {
                IsSeqTestL1 = true;
                if (!SeqTestL1Timer.IsEnabled)
                {
                    SeqTestL1Timer.Start();
                }
            }
            IsSeqTestL1Clicked = true;
        }
        private bool IsSeqTestL1Clicked = false;
        /// <summary>
        /// Repeated calls reset the release countdown through this flag; the Tick handler clears
        /// it.
        /// </summary>
        private async void WriteSeqTest(int lamp, bool on)
        {
            try
            {
                // Writes lamp 0 or lamp 1's polarity parameter. It sends the polarity read into
                // testObj when on is false and its inverse when on is true. Example: a stored
                // false is sent as 1 while the input is on and as 0 after release. The caller does
                // not await this, so failures are reported here.
                var index = (lamp > 0) ? ParamIndex.ランプ2ポラリティ : ParamIndex.ランプ1ポラリティ;
                var polarity = (testObj.Lamp[lamp].Polarity);
                var newPolarity = on ? !polarity : polarity;
                await Task.Run(() =>
                    {
                        Client.Restore(testIPE, index, (ushort)(newPolarity? 1 : 0), false);
                    });
            }
            catch (Exception ex)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
        }
        void SeqTestL1Timer_Tick(object sender, EventArgs e)
        {
            // A mark from a call since the last tick keeps the input on for one more period.
            if (IsSeqTestL1Clicked)
            {
                IsSeqTestL1Clicked = false;
                return;
            }
            SeqTestL1Timer.Stop();
            IsSeqTestL1 = false;
        }

        private bool _IsSeqTestL2;
        public bool IsSeqTestL2
        {
            get{
                return _IsSeqTestL2;
            }
            set
            {
                // Same as IsSeqTestL1 for lamp 2's polarity. With IsSeqL2Reset, SimulateSeqTest
                // uses this input as a reset instead of a step input.
                _IsSeqTestL2 = value;
                if (IsSeqTest)
                {
                    WriteSeqTest(1, value);
                    SimulateSeqTest();
                }
                RaisePropertyChanged(() => IsSeqTestL2);
            }
        }
        public RelayCommand SeqTestL2Command{ get; private set; }
        private void SeqTestL2CommandExec()
        {
            // Same press-and-release timing as SeqTestL1CommandExec, using the second timer and
            // flag.
            if (!IsSeqTestL2Clicked)
            {
                IsSeqTestL2 = true;
                if (!SeqTestL2Timer.IsEnabled)
                {
                    SeqTestL2Timer.Start();
                }
            }
            IsSeqTestL2Clicked = true;
        }
        private bool IsSeqTestL2Clicked = false;
        void SeqTestL2Timer_Tick(object sender, EventArgs e)
        {
            if (IsSeqTestL2Clicked)
            {
                IsSeqTestL2Clicked = false;
                return;
            }
            SeqTestL2Timer.Stop();
            IsSeqTestL2 = false;
        }

        /// <summary>
        /// testObj is the clone taken when the simulator starts, and testIPE is the endpoint fixed
        /// at that moment. Both are used until FinSeqTest writes back.
        /// </summary>
        private OppdClass testObj;
        private IPEndPoint testIPE;
        private async void ReadSeqTest()
        {
            // Reads the listed lamp and version parameters from the device into testObj, so the
            // simulator and WriteSeqTest work from the device's values. Failures are reported
            // through the messenger rather than thrown.
            try
            {
                await Task.Run(() =>
                {
                    var indexes = new ParamIndex[]
                    {
                        ParamIndex.ランプ1入力3以降の取扱い,
                        ParamIndex.ランプ1Sel保持条件,
                        ParamIndex.ランプ1の要素数,
                        ParamIndex.ランプ1ポラリティ,
                        ParamIndex.ランプ1Sel3ポラリティ反転,
                        ParamIndex.ランプ2入力3以降の取扱い,
                        ParamIndex.ランプ2Sel保持条件,
                        ParamIndex.ランプ2ポラリティ,
                        ParamIndex.ランプ2Sel3ポラリティ反転,
                        ParamIndex.Software_Version,
                        ParamIndex.Software_SubVersion
                    };
                    Client.Backup(testIPE, indexes, testObj, false);
                });
            }
            catch (Exception ex)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
        }
        private async void FinSeqTest()
        {
            // Writes the polarities held in testObj back to both lamps, then writes 1 to 指令入力制御,
            // the value SeqResetCommandExec also sends. It runs after the IsSeqTest setter has
            // returned.
            try
            {
                await Task.Run(() =>
                    {
                        var indexes = new ParamIndex[]
                        {
                            ParamIndex.ランプ1ポラリティ,
                            ParamIndex.ランプ2ポラリティ
                        };
                        Client.Restore(testIPE, indexes, testObj, false);
                        Client.Restore(testIPE, ParamIndex.指令入力制御, 1, false);
                    }
                    );
            }
            catch (Exception ex)
            {
                MessengerInstance.Send<NotificationMessage>(new NotificationMessage(this, ex, GetExceptionMessage(ex)));
            }
        }

        /// <summary>
        /// Current step per lamp: 1 to 4 while the simulator runs, 0 after it ends. Index 0 is lamp
        /// 1.
        /// </summary>
        private int[] SeqTestNo = new int[2];
        /// <summary>
        /// Whether each lamp's current step has seen its input turn on. A step advances only after
        /// activation followed by release.
        /// </summary>
        private bool[] SeqTestActivate = new bool[2];
        private void SimulateSeqTest()
        {
            // Packs the inputs into a bit mask, 0x1 for input 1 and 0x2 for input 2, and steps
            // both lamps with it. With IsSeqL2Reset, input 2 is left out of the mask. While it is
            // on, it instead sends both lamps back to step 1, inactive.
            int output = 0;
            output |= (IsSeqTestL1) ? 0x1 : 0x0;
            if (!IsSeqL2Reset)
            {
                output |= (IsSeqTestL2) ? 0x2 : 0x0;
            }

            if (IsSeqL2Reset && IsSeqTestL2)
            {
                SeqTestNo[0] = 1;
                SeqTestNo[1] = 1;
                SeqTestActivate[0] = false;
                SeqTestActivate[1] = false;
            }else
            {
                SimulateSeqTestLamp(output, testObj.Lamp1, ref SeqTestNo[0], ref SeqTestActivate[0]);
                SimulateSeqTestLamp(output, testObj.Lamp2, ref SeqTestNo[1], ref SeqTestActivate[1]);
            }
            
            RaisePropertyChanged(() => SeqNo11Brush);
            RaisePropertyChanged(() => SeqNo12Brush);
            RaisePropertyChanged(() => SeqNo13Brush);
            RaisePropertyChanged(() => SeqNo14Brush);
            RaisePropertyChanged(() => SeqNo21Brush);
            RaisePropertyChanged(() => SeqNo22Brush);
            RaisePropertyChanged(() => SeqNo23Brush);
            RaisePropertyChanged(() => SeqNo24Brush);
            RaisePropertyChanged(() => SeqNo11LabelBrush);
            RaisePropertyChanged(() => SeqNo12LabelBrush);
            RaisePropertyChanged(() => SeqNo13LabelBrush);
            RaisePropertyChanged(() => SeqNo14LabelBrush);
            RaisePropertyChanged(() => SeqNo21LabelBrush);
            RaisePropertyChanged(() => SeqNo22LabelBrush);
            RaisePropertyChanged(() => SeqNo23LabelBrush);
            RaisePropertyChanged(() => SeqNo24LabelBrush);
        }

        private void SimulateSeqTestLamp(int onoff, OppdLampClass cfg, ref int testNo, ref bool activate)
        {
            // Advances one lamp by at most one step for the input mask onoff. A step becomes
            // active when its own input is on. It advances when it is active and both its own
            // input and the next step's input are off.
            int len = cfg.Length;

            // Length must be 0 or more; a negative value throws instead of stepping.
            if(len < 0)
            {
                throw new ArgumentException("点灯制御シーケンスの設定になっていません。");
            }

            int index = testNo - 1;
            // Five entries let sel[index + 1] be read when the lamp is on its last possible step,
            // index 3.
            bool[] sel = new bool[]{
                cfg.Select,
                cfg.Select2,
                cfg.Select3,
                cfg.Select4,
                cfg.Select};

            if (IsSeqL2Reset)
            {
                // In L2 reset mode every step waits on input 1.
                for (int i = 0; i < sel.Length; i++)
                {
                    sel[i] =false;
                }
            }
            // Entries past the last step copy step 1's selector, so the step after the last looks
            // like step 1. Length 1 with Select false and Select2 true gives [false, true, false,
            // false, false].
            for (int i = len + 1; i < sel.Length; i++)
            {
                sel[i] = sel[0];
            }

            // A false selector means the step listens to input 1 (mask 1); a true selector means
            // input 2 (mask 2).
            int forward = sel[index] ? 2 : 1;
            int next = sel[(index+1)] ? 2 : 1;

            // Trace with that Length 1 example: pressing input 1 (onoff 1) on step 1 activates it.
            // Releasing (onoff 0) finds mask 1 and mask 2 both off, so the lamp moves to step 2,
            // inactive. Holding input 2 while releasing 1 would block the advance.
            if (activate && (forward & onoff) == 0 && (next & onoff) == 0)
            {
                index++;
                // Past the last step the lamp wraps to step 1: with Length 1, leaving step 2
                // returns index to 0.
                if (index > len)
                {
                    index = 0;
                }
                activate = false;
            }
            else if (!activate && (forward & onoff) > 0)
            {
                activate = true;
            }
            // Stored back as a 1-based step number, the form the SeqNo brushes compare against.
            testNo = index + 1;
        }

        public bool IsEditable
        {
            get
            {
                // Editing is locked while the simulator runs; the IsSeqTest setter raises this.
                return !IsSeqTest;
            }
        }
        #endregion

        #region 編集された項目
        public Visibility EditedVisibility
        {
            get
            {
                // Hidden until a full read or write has set a mirror. After that it is Visible
                // whenever Current.Equals reports a difference. Current is non-null whenever the
                // mirror is set, because the mirror is only set with a device present and
                // replacing Current clears it.
                if(CurrentMirror == null)
                {
                    return Visibility.Hidden;
                }

                if(Current.Equals(CurrentMirror))
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion
    }
}
