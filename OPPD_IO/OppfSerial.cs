/*
 * Sends one command frame over a serial port and turns the reply into an integer. Command opens
 * the port on first use through BeginCom, which copies the current Config into the port, then
 * loops Write and Read until a reply parses. Frames are "@", the area number, the command, the
 * value or "R", then two hex checksum digits or "**", ended by CRLF. Timeouts, short replies and
 * checksum mismatches are retried up to four attempts in total; any other failure closes the port
 * and rethrows. The Token is checked before every attempt.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// シリアルポートで通信を行うクラス
    /// </summary>
    public class OppfSerial : IDisposable
    {
        /// <summary>
        /// OPPFとの通信に使用するSerialPort
        /// </summary>
        protected SerialPort Port;

        /// <summary>
        /// Cancel判定用Token
        /// </summary>
        public CancellationToken Token;

        /// <summary>
        /// 通信パラメータ
        /// </summary>
        public OppfSerialConfigration Config;

        public OppfSerial()
        {
            // BeginCom copies these values into the port, so the config needs a real port name,
            // baud rate and timeouts before the first Command.
            this.Config = new OppfSerialConfigration();
            this.Port = new SerialPort();
        }

        public void Dispose()
        {
            // Closing only an open port, then disposing it, lets Dispose run whether or not any
            // command was sent.
            if (this.Port.IsOpen)
            {
                this.Port.Close();
            }

            this.Port.Dispose();
        }

        /// <summary>
        /// 指定のポートを開く。
        /// </summary>
        public void BeginCom()
        {
            // Closing first means a reopen always picks up the current Config, so a settings
            // change takes effect on the next BeginCom.
            if (Port.IsOpen)
            {
                Port.Close();
            }

            this.Port.PortName = this.Config.PortName;
            this.Port.BaudRate = this.Config.BaudRate;
            this.Port.ReadTimeout = this.Config.ReadTimeout;
            this.Port.WriteTimeout = this.Config.WriteTimeout;
            // WriteLine appends and ReadLine splits on this CRLF, which ends both outgoing and
            // incoming frames.
            this.Port.NewLine = "\r\n";
            this.Port.Open();
        }

        /// <summary>
        /// ポートを閉じる。
        /// </summary>
        public void EndCom()
        {
            if (this.Port.IsOpen)
            {
                this.Port.Close();
            }
        }

        /// <summary>
        /// チェックサムを計算
        /// </summary>
        /// <param name="message">チェックサムに用いる文字列</param>
        /// <param name="verify">boolean</param>
        /// <returns>チェックサム</returns>
        protected byte GetChecksum(string message, bool verify = false)
        {
            // Sums the ASCII bytes modulo 256 and returns the bitwise inverse. For "@0EVOR" the
            // sum is 428, 428 mod 256 is 0xAC, and the result is 0x53. In verify mode the last two
            // characters are read as hex and added to the sum, so a correct frame gives 0xAC +
            // 0x53 = 0xFF, which inverts to 0.
            var encodedMessage = System.Text.Encoding.GetEncoding("ASCII").GetBytes(message);

            // チェックサム初期化
            byte checksum = 0;
            var length = encodedMessage.Length;
            // The trailing two characters are the received checksum, so they are left out of the
            // byte sum.
            if (verify)
            {
                // 末尾からchecksum分繰り下げる
                length -= 2;
            }

            for (var i = 0; i < length; i++)
            {
                // Byte addition wraps, which gives the modulo 256 sum.
                checksum += encodedMessage[i];
            }

            // 送られてきたとチェックサム値に足す
            if (verify)
            {
                // 更に文字列末尾から2つの文字を取り出す
                var messageChecksum = message.Substring(message.Length - 2);
                // Throws FormatException if the last two characters are not hex digits.
                var suffix = (byte)Convert.ToInt32(messageChecksum, 16);
                checksum += suffix;
            }

            // 論理反転したbyteを返す
            return Convert.ToByte(~checksum & 0xFF);
        }

        /// <summary>
        /// コマンドを書き込む
        /// </summary>
        /// <param name="command">コマンド名</param>
        /// <param name="area">ランプ番号</param>
        /// <param name="isWrite">書き込みか</param>
        /// <param name="value">書き込み値</param>
        /// <param name="ignoreChecksum">チェックサムを無視するか</param>
        protected void Write(string command, int area, bool isWrite, int value, bool ignoreChecksum = false)
        {
            // Builds "@", the area and the command, for example "@0EVO".
            string message = string.Format("@{0}{1}", area, command);
            if (isWrite)
            {
                // The value is written in plain decimal with no zero padding, so 5 is sent as "5".
                message += value.ToString();
            }
            else
            {
                message += "R";
            }

            // "**" stands in for the checksum field.
            if (ignoreChecksum)
            {
                message += "**";
            }
            else
            {
                message += this.GetChecksum(message).ToString("X2");
            }

            // WriteLine adds the CRLF terminator set in BeginCom.
            this.Port.WriteLine(message);
        }

        /// <summary>
        /// データを読み込む
        /// </summary>
        /// <param name="ignoreChecksum">チェックサムを無視するか</param>
        /// <returns>読み込んだデータ</returns>
        protected int Read(bool ignoreChecksum = false)
        {
            // Blocks until a CRLF arrives or ReadTimeout expires; expiry throws TimeoutException,
            // which Command retries.
            string readString = Port.ReadLine();

            // Eight is the 5-character header, at least one data character and 2 checksum
            // characters. A shorter reply is raised as TimeoutException so that Command retries
            // it.
            if (readString.Length < 8)
            {
                throw new TimeoutException("OPPFとの通信に失敗しました。データが足りません。");
            }

            if (!ignoreChecksum)
            {
                int recvChecksum = this.GetChecksum(readString, true);
                if (recvChecksum != 0)
                {
                    // A mismatch is also raised as TimeoutException, so the command is resent
                    // rather than failing at once.
                    throw new TimeoutException("OPPFとの通信に失敗しました。チェックサムが不一致です。");
                }
            }

            // Drops the 5-character header and the 2 checksum characters. For "@0EVO100" plus a
            // checksum (length 10), this is Substring(5, 3), which gives "100".
            var numberString = readString.Substring(5, readString.Length - 7);
            // A data field of exactly "W" yields 0 rather than a parse error.
            if (numberString == "W")
            {
                return 0;
            }

            int number;
            // Any other non-numeric field throws IOException, which Command does not retry; it
            // closes the port and rethrows.
            if (!int.TryParse(numberString, out number))
            {
                throw new IOException(String.Format("受信文字列を数値に変換できませんでした。\n{0}", numberString));
            }

            return number;
        }

        /// <summary>
        /// コマンドを送受信する。
        /// </summary>
        /// <param name="command">コマンド名</param>
        /// <param name="area">ランプ番号</param>
        /// <param name="isWrite">書き込みか</param>
        /// <param name="value">書き込み値</param>
        /// <param name="ignoreChecksum">チェックサムを無視するか</param>
        /// <returns>返り値</returns>
        public int Command(string command, int area, bool isWrite, int value, bool ignoreChecksum = false)
        {
            // Opens the port on demand, so callers never need to call BeginCom themselves.
            if (!this.Port.IsOpen)
            {
                this.BeginCom();
            }

            int tryTimeoutCount = 0;
            int readValue = 0;

            var repeat = true;
            while (repeat)
            {
                // Cancellation throws here, before the frame is sent, and leaves the port open.
                this.Token.ThrowIfCancellationRequested();
                try
                {
                    // Each retry sends the whole frame again, not only the read.
                    this.Write(command, area, isWrite, value, ignoreChecksum);
                    readValue = this.Read(ignoreChecksum);
                    repeat = false;
                }
                catch (TimeoutException te1)
                {
                    tryTimeoutCount++;
                    // The fourth timeout closes the port and rethrows; the next Command reopens it
                    // through BeginCom.
                    if (tryTimeoutCount >= 4)
                    {
                        this.Port.Close();
                        throw te1;
                    }
                }
                catch (Exception ex)
                {
                    // Every non-timeout failure closes the port, so the next call starts from a
                    // fresh open.
                    this.Port.Close();
                    throw ex;
                }
            }

            return readValue;
        }

        /// <summary>
        /// OPPFシリアル設定クラス
        /// </summary>
        public class OppfSerialConfigration
        {
            /// <summary>
            /// 通信に使用するPort
            /// </summary>
            public string PortName { get; set; }

            /// <summary>
            /// ボーレート
            /// </summary>
            public int BaudRate { get; set; }

            /// <summary>
            /// 書き込みタイムアウト時間(ms)
            /// </summary>
            public int WriteTimeout { get; set; }

            /// <summary>
            /// 読み込みタイムアウト時間(ms)
            /// </summary>
            public int ReadTimeout { get; set; }
        }
    }
}
