/*
 * Finds IPv4 hosts by pinging them and then looks up their MAC addresses through the Windows
 * SendARP function. PingAll works out every host address in the subnet of a given local IP, sends
 * one asynchronous ping to each, waits up to two seconds on a shared CountdownEvent, then resolves
 * a MAC for each responder under SyncObject. PingOne does the same for a single address and picks
 * as ARP source a local IPv4 address on the same network. PingCompletedCallback runs on completion
 * threads, appends successful replies to PinggedList, signals the countdown it was given and
 * disposes the Ping. Both scans clear PinggedList first, so it holds only the latest results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using BELTEDOR.OPPD_IO.Properties;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// ARP送信用のクラス
    /// </summary>
    internal class SendArp
    {
        /// <summary>
        /// ping応答リストの宣言
        /// </summary>
        public List<OppdClass> PinggedList;

        /// <summary>
        /// 内部使用の変数
        /// </summary>
        private object SyncObject;
        /// <summary>
        /// This field is replaced for each scan. Callbacks signal the instance passed to SendAsync,
        /// not whatever this field holds when they run.
        /// </summary>
        private CountdownEvent countdownEvent;
        /// <summary>
        /// This is the ARP source address used by PingAll when it resolves each responder's MAC.
        /// </summary>
        private IPAddress SourceIpAddress;

        /// <summary>
        /// コントラクター
        /// </summary>
        public SendArp()
        {
            // Callbacks lock SyncObject before they touch PinggedList, so both must exist before
            // any ping is sent.
            this.PinggedList = new List<OppdClass>();
            this.SyncObject = new object();
        }

        /// <summary>
        /// ARP送信で目標となるIPアドレスのMACアドレスを文字列で取得
        /// </summary>
        /// <param name="address">対象となるIPアドレス</param>
        /// <param name="srcAddress">ローカルIPアドレス</param>
        /// <returns>MACアドレスの文字列</returns>
        public static string GetDestinationMacAddress(IPAddress address, IPAddress srcAddress)
        {
            // ARPを送信してMACアドレスをバイト配列で取得
            var macAddressBytes = GetDestinationMacAddressBytes(address, srcAddress);
            // PhysicalAddress.ToString gives twelve uppercase hex digits with no separators, for
            // example "001122AABBCC".
            var physicalAddress = new PhysicalAddress(macAddressBytes);

            // 文字列で返す
            return physicalAddress.ToString();
        }

        /// <summary>
        /// ARP送信で目標となるIPアドレスのMACアドレスをバイト配列で取得
        /// </summary>
        /// <param name="address">対象となるIPアドレス</param>
        /// <param name="srcAddress">ローカルIPアドレス</param>
        /// <returns>MACアドレス</returns>
        public static byte[] GetDestinationMacAddressBytes(IPAddress address, IPAddress srcAddress)
        {
            // Only the target address is checked; an IPv6 srcAddress would still reach the
            // conversion below.
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Only supports IPv4 Addresses.");
            }

            // int32に変換
            var destIpAddress = BitConverter.ToInt32(address.GetAddressBytes(), 0);
            // Reading the network-order bytes as an int and passing that int back to native code
            // keeps the bytes in network order in memory, which is what SendARP expects.
            var srcIpAddress = BitConverter.ToInt32(srcAddress.GetAddressBytes(), 0);

            // ARP通信でのリターン値用変数
            var macAddress = new byte[6];
            // The length is in/out: SendARP reads the buffer size from it and writes back the
            // number of bytes filled.
            int macAddressLength = macAddress.Length;

            // DLLからの戻り値
            int returnCode = NativeMethods.SendArp(destIpAddress, srcIpAddress, macAddress, ref macAddressLength);
            if (returnCode != 0)
            {
                // A nonzero return is a Win32 error code, for example when the host does not
                // answer ARP, and it surfaces as Win32Exception.
                throw new Win32Exception(returnCode);
            }

            // All six buffer bytes are returned whatever length SendARP reports.
            return macAddress;
        }

        /// <summary>
        /// ローカルPCのIPアドレスを取得
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetLocalIpAddress()
        {
            // Resolves the machine's own host name through DNS and keeps only its IPv4 addresses.
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            var address = new List<IPAddress>();
            foreach (var item in host.AddressList)
            {
                if (item.AddressFamily == AddressFamily.InterNetwork)
                {
                    address.Add(item);
                }
            }

            return address;
        }

        /// <summary>
        /// 指定したIPアドレスのネットマスクを取得
        /// </summary>
        public static IPAddress GetSubnetMask(IPAddress ipa)
        {
            // Returns the mask of the first IPv4 unicast address on any interface that equals ipa,
            // or throws if none matches.
            foreach (NetworkInterface wni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation wuai in wni.GetIPProperties().UnicastAddresses)
                {
                    if (wuai.Address.AddressFamily == AddressFamily.InterNetwork && ipa.Equals(wuai.Address))
                    {
                        return wuai.IPv4Mask;
                    }
                }
            }

            throw new ArgumentException(string.Format(Resources.NotFoundSubnetMask, ipa.ToString()));
        }

        /// <summary>
        /// 各i/fのネットワークに属する全IPアドレスにAsyncPingを送信
        /// </summary>
        /// <param name="localIP">ローカルIP</param>
        public void PingAll(IPAddress localIP)
        {
            var iplist = new List<IPAddress>();
            iplist.Add(localIP);

            // Clearing here means a later call discards earlier scan results.
            PinggedList.Clear();

            // Offset marks where the current local address's replies begin in PinggedList, so each
            // pass resolves only its own new entries.
            int offset = 0;
            foreach (IPAddress ipaddr in iplist)
            {
                // ipaddrが属するネットワークのサブネットを取得
                IPAddress submask = GetSubnetMask(ipaddr);

                // IPアドレスとサブネットマスクを計算するためにlong型のIP形式に変換する
                var ip = this.GetIPv4ToUInt(ipaddr);
                // Both values are in host order, so the AND and NOT below operate on plain
                // numbers.
                var mask = this.GetIPv4ToUInt(submask);

                // 論理積でネットワークアドレス生成
                var start = (ip & mask) + 1;

                // ブロードキャストアドレスの生成
                var broadcast = (~mask & 0xFFFFFFFF) | (ip & mask);

                // pingの繰り返し回数計算
                var loopCount = broadcast - start;

                // 計算異常ならエラー
                if (loopCount < 0)
                {
                    // A /32 mask gives start = ip + 1 and broadcast = ip, so loopCount is -1 and
                    // this throws.
                    throw new ArgumentException(Resources.NetworkUnavailable);
                }

                this.countdownEvent = new CountdownEvent((int)loopCount);
                this.SourceIpAddress = ipaddr;

                // ping送信ループ
                for (var n = start; n < broadcast; n++)
                {
                    // Each call starts an asynchronous ping and returns at once, so all pings are
                    // in flight together.
                    this.PingIP(LongToIP(n));
                }

                // Waits at most 2000 ms. If some pings have not completed, the method continues
                // anyway with whatever replies have arrived.
                this.countdownEvent.Wait(2000);

                // 待ち時間後に届く応答と同時にリストを触らないようにロックする
                lock (this.SyncObject)
                {
                    // Only entries added since the last pass are examined.
                    for (int i = offset; i < this.PinggedList.Count; i++)
                    {
                        if (this.PinggedList[i].MacAddress == "000000000000")
                        {
                            // One SendARP call is made per responder, sourced from the scanned
                            // local IP. A failure throws Win32Exception out of PingAll while the
                            // lock is held.
                            this.PinggedList[i].MacAddress = GetDestinationMacAddress(this.PinggedList[i].GetIpAddress(), this.SourceIpAddress);
                            this.PinggedList[i].IsConnected = true;
                        }
                    }

                    // Later passes skip the entries already resolved here.
                    offset = this.PinggedList.Count;
                }
            }
        }

        /// <summary>
        /// 指定したIPアドレスにping送信
        /// </summary>
        public void PingOne(string addr)
        {
            this.PinggedList.Clear();
            // A count of one matches the single ping sent.
            this.countdownEvent = new CountdownEvent(1);
            this.PingIP(addr);
            this.countdownEvent.Wait(2000);

            lock (this.SyncObject)
            {
                for (int i = 0; i < this.PinggedList.Count; i++)
                {
                    // Local addresses and their masks are queried again for every reply.
                    // GetSubnetMask throws if a DNS-listed address is not on any interface.
                    foreach (var addrs in GetLocalIpAddress())
                    {
                        // 対象と同じネットワークに属するローカルIPアドレスからARPを送信
                        var mask = this.GetIPv4ToUInt(GetSubnetMask(addrs));
                        if ((this.GetIPv4ToUInt(addrs) & mask) != (this.GetIPv4ToUInt(this.PinggedList[i].GetIpAddress()) & mask))
                        {
                            continue;
                        }

                        // The first local address on the reply's network is used, and the break
                        // stops the search.
                        this.PinggedList[i].MacAddress = GetDestinationMacAddress(this.PinggedList[i].GetIpAddress(), addrs);
                        this.PinggedList[i].IsConnected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// IPアドレス(IPv4)をlong型に変換
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        private long GetIPv4ToUInt(IPAddress addr)
        {
            byte[] bytes = addr.GetAddressBytes();
            long ip = bytes[3];
            ip |= ((long)bytes[2]) << 8;
            ip |= ((long)bytes[1]) << 16;
            ip |= ((long)bytes[0]) << 24;

            return ip;
        }

        /// <summary>
        /// long型のIPアドレスを文字列(xxx.xxx.xxx.xxx)の形式に変換
        /// </summary>
        /// <param name="longIP"></param>
        /// <returns></returns>
        public static string LongToIP(long longIP)
        {
            long octet;
            var resIP = string.Empty;
            for (int i = 24; i >= 0; i -= 8)
            {
                octet = (longIP >> i) & 255;
                if (i == 24)
                {
                    resIP = octet.ToString();
                }
                else
                {
                    resIP += "." + octet.ToString();
                }
            }

            return resIP;
        }

        /// <summary>
        /// Async非同期Ping送受信
        /// </summary>
        /// <param name="IP"></param>
        private void PingIP(string IP)
        {
            // ローカルでARP要求を送信するとTTLは1かそれ以上になる。
            var pingSender = new System.Net.NetworkInformation.Ping();

            // ARP要求に<UDP1024:BUSY, UDP1025:BUSY>が影響を及ぼさないようにDFビットを設定
            var options = new PingOptions();
            options.DontFragment = true;
            options.Ttl = 2;
            // Each address gets its own Ping and handler, and the callback unsubscribes and
            // disposes it.
            pingSender.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);

            // ARP要求中に流れるデータはなんでもよい。
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            // Replies slower than 10 ms complete as failures and are not added to the list.
            int timeout = 10;
            // Passing the current countdown as user state ties each completion to the scan that
            // sent it.
            pingSender.SendAsync(IP, timeout, buffer, options, this.countdownEvent);
        }

        /// <summary>
        /// ping送信完了時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PingCompletedCallback(object sender, PingCompletedEventArgs e)
        {
            // Completions can run concurrently with each other and with the post-wait resolution,
            // so list appends are serialized here.
            lock (this.SyncObject)
            {
                // ping送信がキャンセルされたかどうか
                if (e.Cancelled)
                {
                    Console.WriteLine("Ping canceled.");
                }

                // pingの送信時に例外が発生したかどうか
                if (e.Error != null)
                {
                    Console.WriteLine("Ping failed:");
                    Console.WriteLine(e.Error.ToString());
                }
                else
                {
                    PingReply reply = e.Reply;
                    // Replies whose user state is an older countdown are not added, so a late
                    // reply from a previous scan cannot enter the current list.
                    if (reply.Status == IPStatus.Success && e.UserState == this.countdownEvent)
                    {
                        this.PinggedList.Add(new OppdClass(reply.Address, null, false));
                    }
                }

                // 送信した時点のカウンタに通知（後から届いた応答が次回のカウンタを減らさないように）
                ((CountdownEvent)e.UserState).Signal();
            }

            // 送信ごとに作ったPingを解放する
            var pingSender = (System.Net.NetworkInformation.Ping)sender;
            // Detaching the handler before Dispose releases the per-address Ping created in
            // PingIP.
            pingSender.PingCompleted -= PingCompletedCallback;
            pingSender.Dispose();
        }

        /// <summary>
        /// ARP要求をネイティブメソッドから直接送信できるようにする
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Windows SendARP returns 0 on success and a Win32 error code otherwise.
            /// </summary>
            [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
            internal static extern int SendArp(
                int destIpAddress,
                int srcIpAddress,
                [Out] byte[] macAddress,
                ref int macAddressLength);
        }
    }
}
