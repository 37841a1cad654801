// Stand-in for an OPPD / OPPF LED light controller (a device, not a rebuild of its firmware).
// It answers what shared/PROTOCOL.md describes, keeping what is written to it:
//   device search (UDP 45237 broadcast), the binary protocol on UDP and TCP 61440
//   (STAT, BACG/BACC, SAVG/SAVC, NETC, 0x4800/0x4801) and the OPPF ASCII protocol on UDP 40061
//   and, with --serial PATH, on a serial line (one end of a pty pair made by socat).
// usage: mono OppdController.exe --ip A.B.C.D --mask M --gw G --mac FC:F1:CD:00:3x:xx
//        [--host NAME] [--version 4.3] [--series1 N] [--series2 N] [--temp 30] [--serial PATH]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BELTEDOR.OPPD_IO;

namespace BELTEDOR.OppdController
{
    class Program
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<ushort, ushort> Stored = new Dictionary<ushort, ushort>();
        private static readonly Dictionary<ushort, ushort> Current = new Dictionary<ushort, ushort>();
        private static readonly Dictionary<string, int> OppfValues = new Dictionary<string, int>();
        private static readonly ushort[] ReadOnly =
        {
            (ushort)ParamIndex.Software_Version, (ushort)ParamIndex.Software_SubVersion,
            (ushort)ParamIndex.ランプ1シリーズ, (ushort)ParamIndex.ランプ2シリーズ
        };
        private static IPAddress Ip, Mask, Gateway;
        private static PhysicalAddress Mac;
        private static string HostName;
        private static byte[] PendingNetwork;   // NETCで受けた設定(実機は再起動で反映)
        private static short Temperature;

        static void Main(string[] args)
        {
            var opt = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                opt[args[i].TrimStart('-')] = args[i + 1];
            Ip = IPAddress.Parse(opt["ip"]);
            Mask = IPAddress.Parse(opt["mask"]);
            Gateway = IPAddress.Parse(opt["gw"]);
            Mac = PhysicalAddress.Parse(opt["mac"].Replace(':', '-').ToUpperInvariant());
            HostName = Get(opt, "host", "OPPD");
            Temperature = short.Parse(Get(opt, "temp", "30"));
            var version = Get(opt, "version", "4.3").Split('.');
            SetReadOnly(ParamIndex.Software_Version, ushort.Parse(version[0]));
            SetReadOnly(ParamIndex.Software_SubVersion, ushort.Parse(version[1]));
            SetReadOnly(ParamIndex.ランプ1シリーズ, Convert.ToUInt16(Get(opt, "series1", "0"), 16));
            SetReadOnly(ParamIndex.ランプ2シリーズ, Convert.ToUInt16(Get(opt, "series2", "0"), 16));

            Start(ServeSearch);
            Start(ServeBinaryUdp);
            Start(ServeTcp);
            Start(ServeOppfUdp);
            if (opt.ContainsKey("serial"))
                Start(() => ServeSerial(opt["serial"]));
            Console.WriteLine("OPPD controller stand-in: {0} {1} host {2}", Ip, Mac, HostName);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Get(Dictionary<string, string> opt, string key, string value)
        {
            return opt.ContainsKey(key) ? opt[key] : value;
        }

        private static void SetReadOnly(ParamIndex index, ushort value)
        {
            Stored[(ushort)index] = value;
            Current[(ushort)index] = value;
        }

        private static void Start(ThreadStart body)
        {
            new Thread(() =>
            {
                try { body(); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }) { IsBackground = true }.Start();
        }

        #region 検索
        private static void ServeSearch()
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 45237));
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var req = udp.Receive(ref from);
                if (req.Length != 30 || req[0] != 0x54 || req[25] != 4)
                    continue;
                var reply = new List<byte> { 0xD4, 0, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0x03, 0x00, 32, 0, 0, 0 };
                reply.AddRange(req.Skip(19).Take(6));    // PCのMAC(逆順のまま)
                reply.Add(4);
                reply.AddRange(req.Skip(26).Take(4));    // PCのIP(逆順のまま)
                reply.AddRange(Mac.GetAddressBytes().Reverse());
                reply.Add(4);
                reply.AddRange(Ip.GetAddressBytes().Reverse());
                reply.AddRange(Mask.GetAddressBytes().Reverse());
                reply.AddRange(Gateway.GetAddressBytes().Reverse());
                udp.Send(reply.ToArray(), reply.Count, from);
            }
        }
        #endregion

        #region バイナリプロトコル
        private static void ServeBinaryUdp()
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Any, OppdUdpClient.OPPDPORT));
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var reply = Answer(udp.Receive(ref from));
                if (reply != null)
                    udp.Send(reply, reply.Length, from);
            }
        }

        private static void ServeTcp()
        {
            var listener = new TcpListener(IPAddress.Any, OppdUdpClient.OPPDPORT);
            listener.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Start(() =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var buffer = new byte[1024];
                        int n;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            var reply = Answer(buffer.Take(n).ToArray());
                            if (reply != null)
                                stream.Write(reply, 0, reply.Length);
                        }
                    }
                });
            }
        }

        private static ushort ReadUShort(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        private static void Put(List<byte> data, int value)
        {
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        /// <summary>
        /// 要求 41 00 CH CL LH LL payload に応答 00 41 CH CL LH LL data を作る。
        /// </summary>
        private static byte[] Answer(byte[] req)
        {
            if (req.Length < 6 || req[0] != 0x41 || req[1] != 0x00 || ReadUShort(req, 4) != req.Length - 6)
                return null;
            var command = ReadUShort(req, 2);
            var payload = req.Skip(6).ToArray();
            var data = new List<byte>();
            lock (Sync)
            {
                switch (command)
                {
                    case (ushort)CommandFrame.STAT:
                        Status(data);
                        break;
                    case (ushort)CommandFrame.BACG:
                    case (ushort)CommandFrame.BACC:
                        var values = command == (ushort)CommandFrame.BACG ? Stored : Current;
                        Put(data, 0);
                        for (int i = 0; i + 1 < payload.Length; i += 2)
                        {
                            var index = ReadUShort(payload, i);
                            ushort value;
                            values.TryGetValue(index, out value);
                            Put(data, index);
                            Put(data, value);
                        }
                        break;
                    case (ushort)CommandFrame.SAVG:
                    case (ushort)CommandFrame.SAVC:
                        for (int i = 0; i + 3 < payload.Length; i += 4)
                        {
                            var index = ReadUShort(payload, i);
                            if (ReadOnly.Contains(index))
                                continue;
                            Current[index] = ReadUShort(payload, i + 2);
                            if (command == (ushort)CommandFrame.SAVG)
                                Stored[index] = Current[index];
                        }
                        Put(data, 0);
                        break;
                    case (ushort)CommandFrame.NETC:
                        var ok = payload.Length == 13 && (payload[0] != 0 || (payload[1] != 0 && payload[5] != 0));
                        if (ok)
                            PendingNetwork = payload;
                        Put(data, ok ? 0 : 2);
                        break;
                    case 0x4800:
                        Put(data, 0);
                        data.AddRange(Encoding.ASCII.GetBytes(HostName));
                        break;
                    case 0x4801:
                        HostName = Encoding.ASCII.GetString(payload);
                        Put(data, 0);
                        break;
                    default:
                        Put(data, 1);
                        break;
                }
            }
            var reply = new List<byte> { 0x00, 0x41, req[2], req[3] };
            Put(reply, data.Count);
            reply.AddRange(data);
            return reply.ToArray();
        }

        /// <summary>
        /// STAT 28バイト形式: 現在の明るさと、そこから求めたモニタ値・補正値・温度
        /// </summary>
        private static void Status(List<byte> data)
        {
            Put(data, 0);
            data.Add((byte)Current[(ushort)ParamIndex.Software_Version]);
            data.Add(1);    // FPGA
            data.Add(1);    // ランプ1
            data.Add(1);    // ランプ2
            Put(data, Temperature);
            foreach (var index in new[] { ParamIndex.ランプ1明るさ1, ParamIndex.ランプ2明るさ1 })
            {
                ushort light;
                Current.TryGetValue((ushort)index, out light);
                Put(data, light);
                Put(data, light * 9 / 10);
                Put(data, Temperature + light / 100);
                Put(data, light);
            }
            Put(data, 0);
            Put(data, 0x0008);  // 電圧正常
        }
        #endregion

        #region OPPFプロトコル
        private static void ServeOppfUdp()
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Any, OppdUdpClient.OPPFPORT));
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var reply = AnswerOppf(Encoding.ASCII.GetString(udp.Receive(ref from)).TrimEnd('\r', '\n'));
                if (reply != null)
                    udp.Send(Encoding.ASCII.GetBytes(reply), reply.Length, from);
            }
        }

        private static void ServeSerial(string path)
        {
            // 読みと書きは別のストリームで(MonoのFileStreamは読んだバッファを書き込み時に送り返すため)
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                var line = new StringBuilder();
                int c;
                while ((c = stream.ReadByte()) >= 0)
                {
                    if (c != '\n')
                    {
                        line.Append((char)c);
                        continue;
                    }
                    var reply = AnswerOppf(line.ToString().TrimEnd('\r'));
                    line.Clear();
                    if (reply == null)
                        continue;
                    var bytes = Encoding.ASCII.GetBytes(reply);
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush();
                }
            }
        }

        private static string Checksum(string message)
        {
            var sum = Encoding.ASCII.GetBytes(message).Sum(b => b);
            return (~sum & 0xFF).ToString("X2");
        }

        /// <summary>
        /// @ + ランプ + コマンド3文字 + 値またはR + チェックサム に、先頭5文字 + 値またはW + チェックサム で答える。
        /// </summary>
        private static string AnswerOppf(string line)
        {
            if (line.Length < 8 || line[0] != '@')
                return null;
            var body = line.Substring(0, line.Length - 2);
            var checksum = line.Substring(line.Length - 2);
            if (checksum != "**" && checksum != Checksum(body))
                return null;
            var key = body.Substring(1, 4);
            var value = body.Substring(5);
            string answer;
            lock (Sync)
            {
                if (value == "R")
                {
                    int stored;
                    OppfValues.TryGetValue(key, out stored);
                    answer = body.Substring(0, 5) + stored;
                }
                else
                {
                    OppfValues[key] = int.Parse(value);
                    answer = body.Substring(0, 5) + "W";
                }
            }
            return answer + Checksum(answer) + "\r\n";
        }
        #endregion
    }
}
