/*
 * Talks to lamp controllers over UDP through two paths: a broadcast search that finds controllers
 * reachable from each local interface, and a request-reply path that sends one command datagram to
 * one or more controllers with a per-attempt timeout and retries. Both paths share the single
 * UdpClient held in Client. SocketOpen creates and binds it only when it is null, and SocketClose
 * releases it, so the local address in effect is the one given at the first open after a close.
 * The search closes the socket when it finishes, while a successful request leaves it open for the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;


using BELTEDOR.OPPD_IO.Properties;
using System.Threading;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// OptexのOPPF、OPPDコントローラーをコントロールするUDPクライアントクラスです。
    /// </summary>
    public class OppdUdpClient : IDisposable
    {
        /// <summary>
        /// Pairs a received datagram with the endpoint that sent it, so search replies can be
        /// collected first and parsed after listening ends.
        /// </summary>
        private class SocketEventArgs
        {
            //
            // 概要:
            //     Socket から受信したデータないしは Socket に送信するデータを含むバッファーを取得します。
            //
            // 戻り値:
            //     Socket から受信したデータないしは Socket に送信するデータを含む System.Byte[] 配列。
            public byte[] Buffer;
            //
            // 概要:
            //     受信したデータを送信したデバイスのエンドポイントを取得します。
            //
            // 戻り値:
            //     受信したデータを送信したデバイスのエンドポイント。
            public IPEndPoint RemoteEP;
            public SocketEventArgs(IPEndPoint ep, byte[] buffer)
            {
                RemoteEP = ep;
                Buffer = buffer;
            }
        }

        /// <summary>
        /// UDPクライアントを初期化します。
        /// </summary>
        public OppdUdpClient()
        {
            rcvBuffer = new byte[1024 * 4];
        }


        #region データフィールド

        public static readonly int OPPDPORT = 61440;
        public static readonly int OPPFPORT = 40061;
        
        protected UdpClient Client = null;
        protected CancellationToken cancelToken;
        protected byte[] rcvBuffer;
        protected IPEndPoint localEP;

        /// <summary>
        /// 通信で使用するデータグラムを、OPPDController専用のコマンドに変換するかどうかを示す値を取得するかまたは設定します。
        /// </summary>
        public bool UseOppfCommand = false;
        /// <summary>
        /// 通信で使用するローカルIPアドレスを取得するかまたは設定します。
        /// </summary>
        public IPAddress LocalIP = null;

        /// <summary>
        /// 通信のタイムアウト値を取得するかまたは設定します。ミリ秒単位で指定します。デフォルトは500ms
        /// </summary>
        public int Timeout = 500;
        /// <summary>
        /// 通信のリトライ数を取得するかまたは設定します。デフォルトは4回
        /// </summary>
        public int Retry = 4;

        #endregion

        #region printerSocket制御


        /// <summary>
        /// データ受信用Socketを初期化します。
        /// </summary>
        private void SocketOpen(IPAddress localIP)
        {
            // An already open socket is kept as is, so a new localIP has no effect until
            // SocketClose runs.
            if (Client != null)
                return;

            if (localIP == null)
            {
                throw new NullReferenceException(Resources.LocalIPIsNull);
            }

            // Port 0 lets the system choose a free local port on the chosen interface.
            localEP = new IPEndPoint(localIP, 0);
            Client = new UdpClient(localEP.AddressFamily);
            // Both options are set before Bind because address options only affect a later bind;
            // they let this socket share its address with other sockets.
            Client.Client.SetSocketOption(
                SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);
            Client.Client.SetSocketOption(
                SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Client.Client.Bind(localEP);
        }

        /// <summary>
        /// Setting Client to null lets the next SocketOpen create a fresh socket; calling this
        /// twice does nothing the second time.
        /// </summary>
        protected void SocketClose()
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
        }
        public void Dispose()
        {
            SocketClose();
        }

        #endregion

        #region SearchNodeコマンドを送信する

        /// <summary>
        /// Keeps devices whose MAC lies in a range checked byte by byte, not as one number. Bytes 0
        /// to 3 must equal FC F1 CD 00, byte 4 must be 0x30 to 0x6F, and byte 5 may be anything.
        /// For example FC:F1:CD:00:45:12 passes, while FC:F1:CD:00:70:00 fails at byte 4.
        /// </summary>
        protected static List<OppdClass> FilterDevices(List<OppdClass> deviceList)
        {
            byte[] maclow = new byte[] { 0xFC, 0xF1, 0xCD, 0x00, 0x30, 0x00 };
            byte[] machigh = new byte[] { 0xFC, 0xF1, 0xCD, 0x00, 0x6F, 0xFF };
            List<OppdClass> r = new List<OppdClass>();
            byte[] macAddress;
            bool detect;

            foreach (OppdClass dev in deviceList)
            {
                macAddress = dev.GetMacAddress().GetAddressBytes();
                detect = true;
                for (int i = 0; i < 6; i++)
                {
                    if (maclow[i] > macAddress[i] || macAddress[i] > machigh[i])
                    {
                        detect = false;
                        break;
                    }
                }
                if (detect)
                    r.Add(dev);
            }
            return r;
        }

        /// <summary>
        /// ネットワークに接続している、UdpClientクラスのExclusiveAddressUseオプションを無効にして使用するOPPFコントローラーを検索する
        /// </summary>
        /// <returns></returns>
        public List<OppdClass> GetNetworkDevices()
        {
            // Throws when no network interface is up, before any socket is opened.
            if (!NetworkInterface.GetIsNetworkAvailable())
                throw new ApplicationException();

            List<OppdClass> r = new List<OppdClass>();
            foreach (NetDevice n in NetDevice.GetAllNetDevice())
            {
                // Only the first address of each interface is used as the source, so an interface
                // with several addresses is searched once.
                IPAddress localIP = n.IPAddresses[0];
                // SocketOpen would reuse an open socket bound to a previous interface, so that
                // socket is closed before each search.
                if (Client != null)
                    SocketClose();

                var l = SendSearchNode(n.MacAddress, localIP);
                if (l != null && l.Count > 0)
                    r.AddRange(l);
            }
            return r;
        }

        /// <summary>
        /// Broadcasts one search request from localIP, listens for about two seconds, and returns a
        /// controller for each reply that echoes this host's MAC and IP. An exception after the
        /// socket opens ends the search with the devices parsed so far, and the finally block
        /// closes the socket.
        /// </summary>
        private List<OppdClass> SendSearchNode(PhysicalAddress phy, IPAddress localIP)
        {
            List<OppdClass> r = new List<OppdClass>();
            SocketOpen(localIP);

            try
            {

                byte[] localMac = phy.GetAddressBytes();
                byte[] localByte = localIP.GetAddressBytes();
                // This is the 30-byte request. Bytes 0x13 to 0x18 receive the local MAC and 0x1A
                // to 0x1D the local IPv4 address, both in reverse byte order.
                byte[] sndBuf = new byte[] {
                    0x54, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0xFF, 0xFF, 0x03, 0x00, 0x11, 0x00, 0x00, 0x00, 
                    0x30, 0x0E, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x04, 0x00, 0x00, 0x00, 0x00
                };
                //orgID
                int j = localMac.Length - 1;
                int k = 0x13;
                // For example, MAC 00:11:22:33:44:55 is written as 55 44 33 22 11 00 starting at
                // offset 0x13.
                while (j >= 0)
                {
                    sndBuf[k] = localMac[j];
                    j--;
                    k++;
                }
                //IPAddress
                j = localByte.Length - 1;
                k = 0x1A;
                while (j >= 0)
                {
                    sndBuf[k] = localByte[j];
                    j--;
                    k++;
                }

                // Sent to the limited broadcast address, so every host on the local segment
                // receives it.
                IPEndPoint remoteEP
                    = new IPEndPoint(IPAddress.Broadcast, 45237);

                // Each Receive in ReceiveSearchNode blocks for at most 2 s, which keeps the
                // listening loop moving when nobody answers.
                Client.Client.ReceiveTimeout = 2000;
                Client.Send(sndBuf, sndBuf.Length, remoteEP);

                // Receiving runs on a pool thread but is awaited at once with Wait, so the caller
                // still blocks for the whole listening window.
                var t = System.Threading.Tasks.Task.Run(() =>
                {
                    return ReceiveSearchNode();
                });
                t.Wait();

                // Replies start with these 11 bytes, followed by a 2-byte little-endian count of
                // the bytes that follow.
                var header = new byte[] {
                                                 0xD4, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                 0x00, 0xFF, 0xFF, 0x03, 0x00
                                             };
                foreach (var p in t.Result)
                {
                    byte[] rcvBuf = p.Buffer;
                    if (rcvBuf.Length < header.Length + 2)
                        continue;

                    var mismatch = false;
                    for (int i = 0; i < header.Length; i++)
                    {
                        if (rcvBuf[i] != header[i])
                        {
                            mismatch = true;
                            break;
                        }
                    }

                    if (mismatch)
                        continue;

                    // For example, count bytes 0x20 0x00 give 32, so the datagram must be exactly
                    // 32 + 11 + 2 = 45 bytes long.
                    var length = GetShortFromByte(rcvBuf, header.Length)
                        + header.Length + 2;
                    if (length != rcvBuf.Length)
                        continue;

                    // Offset 15 must hold this host's MAC, reversed as in the request; replies to
                    // another host's search are skipped.
                    int ofst = header.Length + 4;
                    int pos = ofst;
                    for (int i = localMac.Length - 1; i >= 0; i--)
                    {
                        if (rcvBuf[pos] != localMac[i])
                        {
                            mismatch = true;
                            break;
                        }
                        pos++;
                    }
                    if (mismatch)
                        continue;

                    ofst += 6;

                    // Offset 21 is an attribute byte that must be 4, and offsets 22 to 25 must
                    // then hold this host's IP in reverse order.
                    if (rcvBuf[ofst++] != 4) //attr[length0000000]
                        continue;
                    pos = ofst;
                    for (int i = localByte.Length - 1; i >= 0; i--)
                    {
                        if (rcvBuf[pos] != localByte[i])
                        {
                            mismatch = true;
                            break;
                        }
                        pos++;
                    }
                    if (mismatch)
                        continue;

                    ofst += 4;

                    // From offset 26 the device's own fields follow, each reversed back to normal
                    // order: MAC at 26 to 31, attribute byte 4 at 32, IP at 33 to 36, netmask at
                    // 37 to 40 and gateway at 41 to 44.
                    var devMac = new byte[6];
                    pos = ofst;
                    for (int i = devMac.Length - 1; i >= 0; i--)
                    {
                        devMac[i] = rcvBuf[pos];
                        pos++;
                    }
                    ofst += 6;
                    if (rcvBuf[ofst++] != 4) //attr[4]
                        continue;

                    var devLocalByte = new byte[4];
                    pos = ofst;
                    for (int i = devLocalByte.Length - 1; i >= 0; i--)
                    {
                        devLocalByte[i] = rcvBuf[pos];
                        pos++;
                    }

                    ofst += 4;

                    var netmask = new byte[4];
                    pos = ofst;
                    for (int i = netmask.Length - 1; i >= 0; i--)
                    {
                        netmask[i] = rcvBuf[pos];
                        pos++;
                    }
                    ofst += 4;

                    var gateway = new byte[4];
                    pos = ofst;
                    for (int i = gateway.Length - 1; i >= 0; i--)
                    {
                        gateway[i] = rcvBuf[pos];
                        pos++;
                    }

                    ofst += 4;

                    var devOppd = new OppdClass(
                        new IPAddress(devLocalByte),
                        new PhysicalAddress(devMac), true);
                    // Netmask and gateway are kept as dotted strings built from the reversed
                    // bytes.
                    devOppd.NetMask = new IPAddress(netmask).ToString();
                    devOppd.GateWay = new IPAddress(gateway).ToString();

                    r.Add(devOppd);
                }
            }
            catch (Exception)
            {

            }
            finally
            {

                SocketClose();
            }

            return r;
        }

        /// <summary>
        /// Reads two bytes little-endian with buffer[offset] as the low byte, so 0x34 0x12 gives
        /// 0x1234.
        /// </summary>
        private static int GetShortFromByte(byte[] buffer, int offset)
        {
            var length = buffer[offset] + (buffer[offset + 1] << 8);
            return length;
        }

        /// <summary>
        /// Collects every datagram that arrives while the stopwatch is under 2000 ms. The time
        /// check runs before each Receive, and a Receive can itself block for the 2 s timeout, so
        /// the total wait can approach 4 s. Timeouts and other receive errors are swallowed and the
        /// loop continues.
        /// </summary>
        private List<SocketEventArgs> ReceiveSearchNode()
        {
            var r = new List<SocketEventArgs>();

            var listenTime = new System.Diagnostics.Stopwatch();
            listenTime.Start();

            while (listenTime.ElapsedMilliseconds < 2000)
            {
                try
                {
                    IPEndPoint rcv1 = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bufRcv = Client.Receive(ref rcv1);

                    r.Add(new SocketEventArgs(rcv1, bufRcv));
                }
                catch (Exception)
                {

                }
            }

            return r;
        }

        #endregion

        /// <summary>
        /// [AAA.BBB.CCC.DDD]のIPアドレス、またはアスキーコード化したネットワークドメイン名の文字列を[A][B][C][D]のBYTE配列に変換する。
        /// </summary>
        /// <param name="input">変換対象のアドレス文字列</param>
        /// <returns>文字列から抜き出した値を４バイトに変換したBYTE配列</returns>
        public static byte[] AddressStringToBytes(string input)
        {
            // Exactly one match is required, so text holding two address-like runs is rejected.
            Regex reg = new Regex("([0-9]+).([0-9]+).([0-9]+).([0-9]+)");
            MatchCollection mc = reg.Matches(input);
            if (mc.Count != 1)
                throw new ArgumentException(Resources.BadAddressString);
            List<byte> result = new List<byte>();
            // Groups also holds group 0, the whole match, which never parses as a single byte, so
            // only the four captures can be added. A capture above 255 fails TryParse and leaves
            // fewer than four bytes, which throws.
            foreach (Match m in mc)
                foreach (Group g in m.Groups)
                {
                    byte temp;
                    if (Byte.TryParse(g.Value, out temp))
                        result.Add(temp);
                }
            if (result.Count != 4)
                throw new ArgumentException(Resources.BadAddressString);
            return result.ToArray();
        }

        /// <summary>
        /// 数値のアドレスを表す文字列をバイト列に変換する
        /// </summary>
        /// <param name="address">IPアドレスのin_addr構造体を表す文字列</param>
        /// <returns>IPアドレスのin_addr構造体を表現するバイト列</returns>
        public byte[] GetStringToAddress(String address)
        {
            byte[] r = new byte[4];

            // 正規表現パターンと一致するすべての文字列を検索します。
            Regex reg = new Regex("([0-9]+).([0-9]+).([0-9]+).([0-9]+)");
            // Only the first match is used and surrounding text is ignored; Convert.ToByte throws
            // OverflowException for an octet above 255, as in 10.0.0.300.
            Match m = reg.Match(address);

            // Match オブジェクトからキャプチャしたグループのコレクションを取得します。
            if (m != null && m.Groups.Count == 5)
                // 一致したそれぞれの部分式に対して 1 つのグループ。
                for (int i = 1; i < m.Groups.Count; i++)
                    r[i - 1] = Convert.ToByte(m.Groups[i].Value);
            else
                throw new ArgumentException(Resources.InvalidAddressString);
            return r;
        }


        #region printerSocket制御

        /// <summary>
        /// Sends one datagram and returns the first reply. Each attempt waits Timeout ms, and only
        /// timeouts are retried, up to Retry attempts in total. The socket is closed before any
        /// exception leaves, while a successful reply leaves it open for the next call.
        /// </summary>
        private byte[] SendAndReceive1vs1(IPEndPoint remoteEP, byte[] sendBuffer)
        {
            SocketOpen(LocalIP);
            // Retry counts attempts, not extra tries: with Retry = 4 and Timeout = 500, a silent
            // peer is given up on after about 2 s.
            int c = 0;
            for (; c < Retry; )
            {
                try
                {

                    Client.Client.ReceiveTimeout = Timeout;
                    Client.Send(sendBuffer, sendBuffer.Length, remoteEP);
                    IPEndPoint rcv = new IPEndPoint(0, 0);
                    byte[] rcvBuff = Client.Receive(ref rcv);
                    return rcvBuff;
                }
                catch (NullReferenceException e)
                {
                    SocketClose();
                    throw e;
                }
                catch (SocketException e)
                {
                    // Errors other than a timeout are rethrown at once without another attempt.
                    if (e.SocketErrorCode != SocketError.TimedOut)
                    {
                        SocketClose();
                        throw e;
                    }
                    c++;
                    // After the last timeout the caught SocketException is rethrown, so callers
                    // see TimedOut.
                    if (c >= Retry)
                    {
                        SocketClose();
                        throw e;
                    }
                }
            }
            // Reached only when Retry is 0 or negative, because every pass through the loop either
            // returns or throws once the count is used up.
            SocketClose();
            throw new SocketException((Int32)SocketError.TimedOut);
        }

        /// <summary>
        /// OPPDネットワークコントローラに対して、指定したデータグラムを１対１で送信する。
        /// </summary>
        /// <param name="remoteEPs">送信先OPPDコントローラのネットワーク情報を規定するIPEndPointクラスのオブジェクト</param>
        /// <param name="buffer">OPPDBinaryCommandクラスにより生成したデータグラム</param>
        /// <returns>OPPDコントーラーのレスポンスインスタンス</returns>
        public OppdResponse[] SendAndReceive(IPEndPoint[] remoteEPs, byte[] buffer)
        {
            // Holds one response per endpoint, in the same order as remoteEPs.
            OppdResponse[] r = new OppdResponse[remoteEPs.Length];
            byte[] sendBuf = null;

            // With UseOppfCommand the datagram is sent as given. Otherwise it gets a two-byte
            // prefix of 'A' (0x41) and 0, so a 3-byte command goes out as 5 bytes.
            if (UseOppfCommand)
            {
                sendBuf = new byte[buffer.Length];
                Buffer.BlockCopy(buffer, 0, sendBuf, 0, buffer.Length);
            }
            else
            {
                sendBuf = new byte[buffer.Length + 2];
                sendBuf[0] = (byte)'A';
                sendBuf[1] = 0;
                Buffer.BlockCopy(buffer, 0, sendBuf, 2, buffer.Length);
            }

            // Endpoints are queried one after another, so N silent peers take about N × Retry ×
            // Timeout ms.
            for (int i = 0; i < remoteEPs.Length; i++)
            {

                try
                {
                    var rcvBuffer = SendAndReceive1vs1(remoteEPs[i], sendBuf);
                    r[i] = new OppdResponse(remoteEPs[i], sendBuf, rcvBuffer, SocketError.Success);
                }
                catch (SocketException e)
                {
                    // A failed endpoint yields a response with no received data and the socket
                    // error, so one failing controller does not stop the others. Exceptions other
                    // than SocketException still propagate.
                    r[i] = new OppdResponse(remoteEPs[i], sendBuf, null, (SocketError)e.ErrorCode);
                }
            }
            return r;
        }
        /// <summary>
        /// Wraps the array form for a single endpoint, so the same prefix and retry rules apply.
        /// </summary>
        public OppdResponse SendAndReceive(IPEndPoint remoteEP, byte[] buffer)
        {
            var list = new IPEndPoint[1];
            list[0] = remoteEP;
            var r = SendAndReceive(list, buffer);
            return r[0];
        }
        /// <summary>
        /// Builds the endpoint from address and port and forwards it to the single-endpoint form.
        /// </summary>
        public OppdResponse SendAndReceive(IPAddress address, int port, byte[] buffer)
        {
            IPEndPoint r = new IPEndPoint(address, port);
            return SendAndReceive(r, buffer);
        }


        #endregion
    }
}
