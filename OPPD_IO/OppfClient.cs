using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BELTEDOR.OPPD_IO.Properties;
using static System.Convert;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// OPPDのコントローラに通信するクラス
    /// </summary>
    public class OppfClient : IDisposable
    {
        /// <summary>
        /// OPPFとの通信にUDPを使用
        /// </summary>
        protected OppdUdpClient UdpSocket;

        /// <summary>
        /// OPPFとの通信にTCPを使用
        /// </summary>
        protected OppdTcpClient TcpSocket;

        /// <summary>
        /// OPPFとの通信にシリアルポートを使用
        /// </summary>
        protected OppfSerial Serial;

        /// <summary>
        /// デバイスとの通信状態
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// OPPFへ送信するデータ値の桁数を固定する。
        /// trueであれば一の位から数えて4桁を送信する。それに満たない場合、先頭をゼロで埋めて送信する。
        /// </summary>
        public bool LengthConst { get; set; }

        /// <summary>
        /// OPPFと通信に使用するインターフェイス
        /// </summary>
        public OppfInterface Interface { get; set; }

        /// <summary>
        /// 通信で使用するローカルIPアドレス
        /// </summary>
        public IPAddress LocalIP
        {
            // Must be set before any UDP command, since opening the socket throws when it is null.
            get { return this.UdpSocket.LocalIP; }
            set { this.UdpSocket.LocalIP = value; }
        }

        /// <summary>
        /// OPPFと通信に使用するインターフェイス列挙型
        /// </summary>
        public enum OppfInterface
        {
            /// <summary>
            /// UDP通信
            /// </summary>
            UDP,

            /// <summary>
            /// TCP通信
            /// </summary>
            TCP,

            /// <summary>
            /// シリアル通信
            /// </summary>
            Serial
        }

        /// <summary>
        /// デバイスとの通信状態が</br>
        /// True→Falseになったイベント
        /// </summary>
        public event EventHandler IsBusyChanged;

        private readonly object thisLock = new object();

        /// <summary>
        /// UseOppfCommand is set so the ASCII message goes out without the two-byte prefix.
        /// </summary>
        public OppfClient(OppfSerial.OppfSerialConfigration config = null)
        {
            UdpSocket = new OppdUdpClient { UseOppfCommand = true };
            TcpSocket = new OppdTcpClient();
            Serial = new OppfSerial { Config = config };
            IsBusy = false;
            LengthConst = false;
            Interface = OppfInterface.UDP;
        }

        /// <summary>
        /// Serialインターフェイスの通信パラメータ設定
        /// </summary>
        /// <param name="config">通信パラメータ</param>
        public void SetSerialConfig(OppfSerial.OppfSerialConfigration config) => Serial.Config = config;

        public void Dispose()
        {
            UdpSocket.Dispose();
            TcpSocket.Dispose();
        }

        /// <summary>
        /// 文字列をASCII配列に変換する。
        /// </summary>
        /// <param name="value">変換対象文字列</param>
        /// <returns>ASCII配列</returns>
        protected static byte[] ConvertStringToBytes(string value)
        {
            // An empty message is rejected; characters outside ASCII are sent as '?'.
            if (value.Length == 0)
            {
                throw new ArgumentException("value is 0");
            }

            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// ASCII配列を文字列に変換する。
        /// </summary>
        /// <param name="value">変換対象ASCII配列</param>
        /// <returns>文字列</returns>
        protected static string ConvertBytesToString(byte[] value)
        {
            if (value.Length == 0)
            {
                return string.Empty;
            }

            return Encoding.ASCII.GetString(value);
        }

        /// <summary>
        /// OPPF通信の送受信Timeoutプロパティ設定
        /// </summary>
        /// <param name="timeout">Timeout時間</param>
        public void SetTimeout(int timeout)
        {
            UdpSocket.Timeout = timeout;
            TcpSocket.Timeout = timeout;
        }

        /// <summary>
        /// チェックサムを計算
        /// </summary>
        /// <param name="message">チェックサムに用いる文字列</param>
        /// <param name="verify">boolean</param>
        /// <returns>チェックサム</returns>
        protected byte GetChecksum(string message, bool verify = false)
        {
            // Sums the ASCII bytes modulo 256 and returns the inverted sum. For "@0LCTR" the sum
            // is 0xA5, so the checksum is 0x5A. With verify set, the last two characters are read
            // as the hex checksum and added instead of summed; a valid message gives 0xA5 + 0x5A =
            // 0xFF, which inverts to 0.
            var encodedMessage = Encoding.GetEncoding("ASCII").GetBytes(message);

            // チェックサム初期化
            byte checksum = 0;
            var length = encodedMessage.Length;
            if (verify)
            {
                // 末尾からchecksum分繰り下げる
                length -= 2;
            }

            for (var i = 0; i < length; i++)
            {
                checksum += encodedMessage[i];
            }

            // 送られてきたとチェックサム値に足す
            if (verify)
            {
                // 更に文字列末尾から2つの文字を取り出す
                var messageChecksum = message.Substring(message.Length - 2);
                // The last two characters must be hex digits, otherwise Convert.ToInt32 throws
                // FormatException; a message shorter than two characters throws as well.
                var suffix = (byte)Convert.ToInt32(messageChecksum, 16);
                checksum += suffix;
            }

            // 論理反転したbyteを返す
            return Convert.ToByte(~checksum & 0xFF);
        }

        /// <summary>
        /// OPPDとパソコンでUDP通信を行う
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="command">コマンド3文字</param>
        /// <param name="lamp">通信相手のID</param>
        /// <param name="read">書き込み(False)か読み込み(True)か</param>
        /// <param name="value">書き込みの場合の書き込む値</param>
        /// <param name="ignore">チェックサム0やコマンド確認を無視するかどうか</param>
        /// <returns>OPPDから返ってきたデータ</returns>
        protected int NetworkCommand(IPEndPoint remoteEP, string command, int lamp, bool read = true, int value = 0, bool ignore = false)
        {
            // Negative values become large unsigned ones: -1 turns into 4294967295 and is rejected
            // by the length check below.
            uint uVal = (uint)value;

            string cValue;
            if (read)
            {
                cValue = "R";
            }
            else
            {
                if (LengthConst)
                {
                    // D4 pads with zeros, so 7 is sent as "0007". Either way, values above 9999 do
                    // not fit in four characters and are rejected.
                    cValue = uVal.ToString("D4");
                }
                else
                {
                    cValue = uVal.ToString();
                }

                if (cValue.Length > 4)
                {
                    throw new ArgumentException(string.Format(Resources.InvalidOppfValue, uVal), "value");
                }
            }

            // Message layout: '@', one lamp digit, a three-character command, "R" or the value,
            // two hex checksum characters, then CRLF. Reading LCT on lamp 0 gives "@0LCTR5A\r\n".
            var sendMessage = "@" + lamp + command + cValue;
            if (ignore)
            {
                sendMessage += "**\r\n";
            }
            else
            {
                // メッセージからチェックサムを生成
                var sCheckSum = this.GetChecksum(sendMessage).ToString("X2");
                sendMessage += sCheckSum + "\r\n";
            }

            var sendByte = ConvertStringToBytes(sendMessage);

            var response = this.UdpSocket.SendAndReceive(remoteEP, sendByte);

            if (response.Error != SocketError.Success)
            {
                throw new SocketException((int)response.Error);
            }

            // ASCII配列を文字列に変換
            var recvMessage = ConvertBytesToString(response.RawData);
            // \n is trimmed before \r so that a reply ending in "\r\n" loses both; leading line
            // breaks are removed too.
            recvMessage = recvMessage.Trim('\n');
            recvMessage = recvMessage.Trim('\r');

            if (!ignore)
            {
                // A reply whose own checksum is valid gives 0 here.
                int recvChecksum = this.GetChecksum(recvMessage, true);
                if (recvChecksum != 0)
                {
                    var calcChecksum = this.GetChecksum(recvMessage.Substring(0, recvMessage.Length - 2)).ToString("X2");
                    throw new ApplicationException(string.Format(Resources.InvalidChecksum, recvMessage.Substring(recvMessage.Length - 2, 2), calcChecksum));
                }
            }

            // The first five characters ('@', the lamp and the command) must be echoed. This
            // relies on a single-digit lamp and a three-character command.
            var header = sendMessage.Substring(0, 5);
            var recHeader = recvMessage.Substring(0, 5);

            if (header != recHeader)
            {
                throw new ApplicationException(string.Format(Resources.InvalidRecvCommand, recHeader, header));
            }

            // Index 5 holds 'R' only for reads; for writes it holds a digit.
            if (sendMessage[5] == 'R')
            {
                // Drops the five header characters and the two checksum characters: "@0EVO123"
                // plus two checksum characters is 10 long and parses as "123". In ignore mode the
                // reply must still end with two such characters.
                return Convert.ToInt32(recvMessage.Substring(5, recvMessage.Length - 7));
            }

            return 0;
        }

        /// <summary>
        /// OPPFと通信を行う。
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="command">コマンド3文字</param>
        /// <param name="lamp">送信先ID</param>
        /// <param name="read">読み出し(true) or 書込み(false)</param>
        /// <param name="value">書込み時の値</param>
        /// <param name="ignore">チェックサム0やコマンド確認を無視するかどうか</param>
        /// <returns>モニタ値 or ゼロ</returns>
        public int Communicate(IPEndPoint remoteEP, string command, int lamp, bool read = true, int value = 0, bool ignore = false)
        {
            // Checked before locking, so a bad lamp fails without raising IsBusyChanged.
            CheckArgLamp(lamp);

            // Serialises commands on this instance. IsBusy and its event are set inside the lock
            // and reset in finally, even when the command throws. The lock is re-entrant, so an
            // event handler calling Communicate on the same thread is not blocked.
            lock (thisLock)
            {
                try
                {
                    IsBusy = true;
                    IsBusyChanged?.Invoke(this, new EventArgs());

                    // コマンドが3文字に満たない場合は空白で埋める
                    if (command.Length != 3)
                    {
                        // Shorter commands are padded, so "DL" becomes "DL "; longer ones are
                        // passed on unchanged.
                        command = command.PadRight(3, ' ');
                    }

                    switch (this.Interface)
                    {
                        case OppfInterface.Serial:
                            // The serial path takes a write flag, hence the negation of read.
                            return this.Serial.Command(command, lamp, !read, value, ignore);

                        default:
                            // Every interface other than Serial takes this path.
                            return this.NetworkCommand(remoteEP, command, lamp, read, value, ignore);
                    }
                }
                finally
                {
                    IsBusy = false;
                    IsBusyChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// OPPFと通信を行う。
        /// </summary>
        /// <param name="command">コマンド3文字</param>
        /// <param name="lamp">送信先ID</param>
        /// <param name="read">読み出し(true) or 書込み(false)</param>
        /// <param name="value">書込み時の値</param>
        /// <param name="ignore">チェックサム0やコマンド確認を無視するかどうか</param>
        /// <returns>モニタ値 or ゼロ</returns>
        public int Communicate(string command, int lamp, bool read = true, int value = 0, bool ignore = false)
        {
            // Leaves Interface set to Serial, so later calls that pass an endpoint also go over
            // the serial port until Interface is set back.
            Interface = OppfInterface.Serial;
            return Communicate(null, command, lamp, read, value, ignore);
        }

        /// <summary>
        /// OPPFとの通信用value引数について、範囲外の値が設定された時にArgumentOutOfRangeException例外
        /// </summary>
        /// <param name="value">チェックしたい値</param>
        /// <param name="min">最小可能値</param>
        /// <param name="max">最大可能値</param>
        protected void CheckArgValue(int value, int min, int max)
        {
            if (value > max || value < min)
            {
                throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// indexが範囲外の時に例外
        /// </summary>
        /// <param name="seq">値を取得する配列の位置</param>
        protected void CheckArgSeq(int seq)
        {
            // Sequence index 0 to 3, mapped by the brightness and strobe methods to command
            // suffixes.
            if (seq > 3 || seq < 0)
            {
                throw new ArgumentOutOfRangeException("seq");
            }
        }

        /// <summary>
        /// lampが範囲外の時に例外
        /// </summary>
        /// <param name="lamp">ランプID</param>
        protected void CheckArgLamp(int lamp)
        {
            // Lamp 0 to 7 keeps the lamp a single digit, which the five-character reply header
            // check needs.
            if (lamp < 0 || lamp > 7)
            {
                throw new ArgumentOutOfRangeException("lamp");
            }
        }

        /// <summary>
        /// 明るさの設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">ランプID</param>
        /// <param name="value">設定値</param>
        /// <param name="seq">0-3</param>
        public void SetBrightness(IPEndPoint remoteEP, int lamp, int value, int seq = 0)
        {
            this.CheckArgSeq(seq);
            this.CheckArgValue(value, 0, 999);
            string command = "EVO";
            if (seq > 0)
            {
                // seq 0 keeps "EVO"; otherwise the letter O becomes '1' + seq, so seq 1 gives
                // "EV2" and seq 3 gives "EV4".
                command = command.Replace('O', ToChar('1' + seq));
            }

            this.Communicate(remoteEP, command, lamp, false, value);
        }

        /// <summary>
        /// OPPF EVO の値を取得する為のメソッド。
        /// </summary>
        /// <remarks>
        /// EVO は明るさの設定であり、値は0～999までの範囲。<para />
        /// その他のコマンドはコマンド・引数が違うだけで使い方は EVO と同じ。
        /// </remarks>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="seq">図6-7シーケンス</param>
        /// <returns>コマンド値</returns>
        public int GetBrightness(IPEndPoint remoteEP, int lamp, int seq = 0)
        {
            this.CheckArgSeq(seq);
            string command = "EVO";
            if (seq > 0)
            {
                command = command.Replace('O', ToChar('1' + seq));
            }

            return this.Communicate(remoteEP, command, lamp);
        }

        /// <summary>
        /// ストロボ光照射時間
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">設定値</param>
        /// <param name="seq">図6-7シーケンス</param>
        public void SetStrobeWidth(IPEndPoint remoteEP, int lamp, int value, int seq = 0)
        {
            this.CheckArgSeq(seq);
            this.CheckArgValue(value, 0, 999);
            string command = "STB";
            if (seq > 0)
            {
                // Same mapping on the last letter: seq 2 gives "ST3".
                command = command.Replace('B', ToChar('1' + seq));
            }

            this.Communicate(remoteEP, command, lamp, false, value);
        }

        /// <summary>
        /// ストロボ光照射時間
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="seq">図6-7シーケンス</param>
        public int GetStrobeWidth(IPEndPoint remoteEP, int lamp, int seq = 0)
        {
            this.CheckArgSeq(seq);
            string command = "STB";
            if (seq > 0)
            {
                command = command.Replace('B', ToChar('1' + seq));
            }

            return this.Communicate(remoteEP, command, lamp);
        }

        /// <summary>
        /// ストロボ単位設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetStrobeUnit(IPEndPoint remoteEP, int lamp, TimeUnit value) => this.Communicate(remoteEP, "STU", lamp, false, (short)value);

        /// <summary>
        /// ストロボ単位設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public TimeUnit GetStrobeUnit(IPEndPoint remoteEP, int lamp)
        {
            return (TimeUnit)this.Communicate(remoteEP, "STU", lamp);
        }

        /// <summary>
        /// ライト点消灯
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="lighton">値</param>
        public void SetLightControl(IPEndPoint remoteEP, int lamp, bool lighton) => this.Communicate(remoteEP, "LCT", lamp, false, lighton ? 1 : 0);

        /// <summary>
        /// ライト点消灯
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public bool GetLightControl(IPEndPoint remoteEP, int lamp)
        {
            this.CheckArgLamp(lamp);
            return this.Communicate(remoteEP, "LCT", lamp) > 0;
        }

        /// <summary>
        /// 遅延時間
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetDelayTime(IPEndPoint remoteEP, int lamp, int value)
        {
            // Only 0 and 1 are accepted.
            this.CheckArgValue(value, 0, 1);
            // The trailing space keeps the command three characters long.
            this.Communicate(remoteEP, "DL ", lamp, false, value);
        }

        /// <summary>
        /// 遅延時間
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetDelayTime(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "DL ", lamp);

        /// <summary>
        /// 遅延時間単位
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetDelayUnit(IPEndPoint remoteEP, int lamp, TimeUnit value) => this.Communicate(remoteEP, "DLU", lamp, false, (short)value);

        /// <summary>
        /// 遅延時間単位
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public TimeUnit GetDelayUnit(IPEndPoint remoteEP, int lamp) => (TimeUnit)this.Communicate(remoteEP, "DLU", lamp);

        /// <summary>
        /// Triggerフィルタ設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetTriggerFilter(IPEndPoint remoteEP, int lamp, FilterUnit value) => this.Communicate(remoteEP, "TFL", lamp, false, (short)value);

        /// <summary>
        /// Triggerフィルタ設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public FilterUnit GetTriggerFilter(IPEndPoint remoteEP, int lamp) => (FilterUnit)this.Communicate(remoteEP, "TFL", lamp);

        /// <summary>
        /// Trigger極性
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="fallingEdge">値</param>
        public void SetTriggerPolarity(IPEndPoint remoteEP, int lamp, bool fallingEdge) => this.Communicate(remoteEP, "TPL", lamp, false, fallingEdge ? 1 : 0);

        /// <summary>
        /// Trigger極性
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public bool GetTriggerPolarity(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "TPL", lamp) > 0;

        /// <summary>
        /// ､明るさ警報値(下限)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetMonitorAlarmLow(IPEndPoint remoteEP, int lamp, int value)
        {
            this.CheckArgValue(value, 0, 200);
            this.Communicate(remoteEP, "BAL", lamp, false, value);
        }

        /// <summary>
        /// ､明るさ警報値(下限)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetMonitorAlarmLow(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "BAL", lamp);

        /// <summary>
        /// ､明るさ警報値(上限)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetMonitorAlarmHigh(IPEndPoint remoteEP, int lamp, int value)
        {
            // The high alarm accepts 0 to 255, while the low alarm accepts only up to 200.
            this.CheckArgValue(value, 0, 255);
            this.Communicate(remoteEP, "BAH", lamp, false, value);
        }

        /// <summary>
        /// ､明るさ警報値(上限)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetMonitorAlarmHigh(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "BAH", lamp);

        /// <summary>
        /// モニタ値
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetMonitor(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "MON", lamp);

        /// <summary>
        /// 点灯継続時間(パルス発光内でのフィードバック発光タイミング)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetFeedback(IPEndPoint remoteEP, int lamp, int value)
        {
            this.CheckArgValue(value, 0, 2);
            this.Communicate(remoteEP, "FB ", lamp, false, value);
        }

        /// <summary>
        /// 点灯継続時間(パルス発光内でのフィードバック発光タイミング)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetFeedback(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "FB ", lamp);

        /// <summary>
        /// 発光周波数
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetFrequency(IPEndPoint remoteEP, int lamp, FreqUnit value) => this.Communicate(remoteEP, "PFR", lamp, false, (short)value);

        /// <summary>
        /// 発光周波数
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public FreqUnit GetFrequency(IPEndPoint remoteEP, int lamp) => (FreqUnit)this.Communicate(remoteEP, "PFR", lamp);

        /// <summary>
        /// 明るさ絶対値モニタ
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetMonitorAbs(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LAB", lamp);

        /// <summary>
        /// ライト温度
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLampTemperature(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "TM0", lamp);

        /// <summary>
        /// コントローラ温度
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="controller">送信先</param>
        public int GetControllerTemperature(IPEndPoint remoteEP, int controller) => this.Communicate(remoteEP, controller > 0 ? "TM2" : "TM1", 0);

        /// <summary>
        /// コマンド桁数固定設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="value">値</param>
        public void SetCommandLength(IPEndPoint remoteEP, bool value) => this.Communicate(remoteEP, "SDL", 0, false, value ? 1 : 0);

        /// <summary>
        /// コマンド桁数固定設定
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        public bool GetCommandLength(IPEndPoint remoteEP) => this.Communicate(remoteEP, "SDL", 0) > 0;

        /// <summary>
        /// シーケンス(1～4)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="value">値</param>
        public void SetSequence(IPEndPoint remoteEP, int lamp, int value)
        {
            // Accepts 0 to 3, one less than the sequence numbers 1 to 4 in the summary.
            this.CheckArgValue(value, 0, 3);
            this.Communicate(remoteEP, "SEQ", lamp, false, value);
        }

        /// <summary>
        /// シーケンス(1～4)
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetSequence(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "SEQ", lamp);

        /// <summary>
        /// 動作条件
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        public int GetCondition(IPEndPoint remoteEP) => this.Communicate(remoteEP, "CND", 0);

        /// <summary>
        /// シーケンス(1～4)トリガ設定時
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="seq">図6-7シーケンス</param>
        /// <param name="value">値</param>
        public void SetSequenceTrigger(IPEndPoint remoteEP, int lamp, int seq, bool value)
        {
            // seq 0 gives "SQ1" and seq 3 gives "SQ4"; only seq 0 to 8 keeps the command at three
            // characters, which the reply header check needs.
            var cmd = "SQ" + (seq + 1);
            this.Communicate(remoteEP, cmd, 0, false, value ? 1 : 0);
        }

        /// <summary>
        /// シーケンス(1～4)トリガ取得時
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        /// <param name="seq">図6-7シーケンス</param>
        public bool GetSequenceTrigger(IPEndPoint remoteEP, int lamp, int seq)
        {
            var cmd = "SQ" + (seq + 1);
            return this.Communicate(remoteEP, cmd, 0) > 0;
        }

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightVolume(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LVO", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightBaseVolume(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LBV", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightBaseStrobe(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LBS", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightTempCoeff(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LSC", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightTempCalib(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LCL", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightType(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LTY", lamp);

        /// <summary>
        /// ライトモジュールデータ読出
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        /// <param name="lamp">送信先</param>
        public int GetLightAbsBase(IPEndPoint remoteEP, int lamp) => this.Communicate(remoteEP, "LAR", lamp);

        /// <summary>
        /// OPPF CPUバージョン
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        public int GetCpuVersion(IPEndPoint remoteEP) => this.Communicate(remoteEP, "DVR", 0);

        /// <summary>
        /// OPPF FPGAバージョン
        /// </summary>
        /// <param name="remoteEP">デバイスのEndpoint</param>
        public int GetFpgaVersion(IPEndPoint remoteEP) => this.Communicate(remoteEP, "PVR", 0);
    }
}
