/*
 * Tests OppdClient against a controller whose addresses come from environment variables, and
 * against local responders that send hand-built replies. Settings gives each seed its own full set
 * of values, so a restore followed by a backup can be compared through PackToUShort and the lamps'
 * Equals. The tests cover device search, status, stored versus current writes, version and series
 * reads, host names, network setup (including two overlapping setups), reply framing faults,
 * non-zero status codes and the older status layout. Each test builds its own client from
 * TestNet.NewClient and disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BELTEDOR.OPPD_IO;
using Xunit;

namespace BELTEDOR.OPPD_IO.Tests
{
    /// <summary>
    /// The tests share one controller and run one at a time because of the assembly-level
    /// CollectionBehavior, so each test writes the values it later checks instead of relying on
    /// what an earlier test left behind.
    /// </summary>
    public class OppdClientTests
    {
        /// <summary>
        /// This is rebuilt on every read, so a missing OPPD_DEVICE_IP fails inside the test that
        /// uses it.
        /// </summary>
        private static IPEndPoint Device { get { return TestNet.Device(OppdUdpClient.OPPDPORT); } }

        /// <summary>
        /// Every setting of both lamps and of the device gets a value of its own.
        /// </summary>
        private static OppdClass Settings(int seed)
        {
            // The device settings are set away from their defaults so that a value that was never
            // written cannot pass for a read-back one. For seed 100 the UDP port is 40100.
            var obj = new OppdClass
            {
                UdpPort = 40000 + seed, Lock = true, BootMode = true, ForceTurnOff = ForceTurn.LO一致で消灯,
                Freq = (FreqUnit)2, InputFilter = (FilterUnit)3, SeqL2Reset = true
            };
            for (int i = 0; i < 2; i++)
            {
                // The lamps' numbers are 20 apart while each lamp's own numbers reach only b + 11,
                // so no value repeats. For seed 100, lamp 0 holds 101–111 and lamp 1 holds
                // 121–131.
                var b = seed + i * 20;
                // Both lamps get the same Length because OppdClass.SetParam writes the lamp 1
                // element count into both lamps. Different lengths could not survive a backup.
                // Polarity, Select2 and Select4 differ per lamp so that the flags also tell the
                // lamps apart.
                obj.Lamp[i] = new OppdLampClass
                {
                    Length = 3, Polarity = i == 0, WidthUnit = TimeUnit.ms, DelayUnit = TimeUnit.ms,
                    Feedback = FeedbackMode.外部点灯制御, MonitorLow = b + 1, MonitorHigh = b + 2,
                    Light = b + 3, Select = true, Width = b + 4, Delay = b + 5,
                    Light2 = b + 6, Select2 = i == 1, Width2 = b + 7,
                    Light3 = b + 8, Select3 = true, Width3 = b + 9,
                    Light4 = b + 10, Select4 = i == 1, Width4 = b + 11
                };
            }
            return obj;
        }

        [Fact]
        public void SearchFindsTheControllerWithItsNetwork()
        {
            using (var client = TestNet.NewClient())
            {
                // Single fails on zero devices as well as on several, so exactly one controller
                // must answer the search.
                var device = client.GetNetworkDevices().Single();
                Assert.Equal(TestNet.Env("OPPD_DEVICE_IP"), device.IpAddress);
                // The expected MAC drops dashes because the reported MacAddress has no separators.
                Assert.Equal(TestNet.Env("OPPD_DEVICE_MAC").Replace("-", ""), device.MacAddress);
                Assert.Equal(TestNet.Env("OPPD_DEVICE_MASK"), device.NetMask);
                Assert.Equal(TestNet.Env("OPPD_DEVICE_GW"), device.GateWay);
                Assert.True(device.IsConnected);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StatusReportsTheCurrentLightOverUdpAndTcp(bool tcp)
        {
            using (var client = TestNet.NewClient())
            {
                client.TcpIp = tcp;
                // Each transport writes a different brightness (700 over TCP, 500 over UDP), so a
                // value left by the other case cannot satisfy the check.
                client.Restore(Device, ParamIndex.ランプ1明るさ1, (ushort)(tcp ? 700 : 500), false);
                var status = client.GetStatus(Device);
                Assert.Equal(tcp ? 700 : 500, status.Light1);
                Assert.Equal(status.Light1, status.CorrLight1);
                Assert.Equal(4, status.SoftVersion);
                Assert.False(status.LowVoltage);
                // The report must show the brightness twice in the volume=L(L) form; with the
                // value 500 the text contains "L1(volume=500(500)".
                Assert.Contains(string.Format("L1(volume={0}({0})", status.Light1), status.Report("dev"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FullRestoreThenBackupRoundTripsEverySetting(bool tcp)
        {
            using (var client = TestNet.NewClient())
            {
                client.TcpIp = tcp;
                // The seeds differ per transport, so the second case overwrites everything the
                // first stored.
                var written = Settings(tcp ? 100 : 200);
                // A null index list with true writes every setting and stores it. The backup below
                // reads all of them back.
                client.Restore(Device, (ParamIndex[])null, written, true);

                var read = new OppdClass();
                client.Backup(Device, (ParamIndex[])null, read);
                // PackToUShort compares every GetAllIndex parameter in a fixed order. The lamp
                // Equals calls then cover the lamps as whole objects.
                Assert.Equal(written.PackToUShort(), read.PackToUShort());
                Assert.True(written.Lamp[0].Equals(read.Lamp[0]) && written.Lamp[1].Equals(read.Lamp[1]));
            }
        }

        [Fact]
        public void CurrentValuesAreWrittenAndReadApartFromStoredOnes()
        {
            using (var client = TestNet.NewClient())
            {
                var stored = Settings(300);
                client.Restore(Device, (ParamIndex[])null, stored, true);
                var indexes = new[] { ParamIndex.ランプ1ポラリティ, ParamIndex.ランプ2ポラリティ };
                // The clone owns new lamp objects, so flipping polarity below leaves stored
                // untouched as the expected stored values.
                var changed = (OppdClass)stored.Clone();
                changed.Lamp[0].Polarity = !stored.Lamp[0].Polarity;
                changed.Lamp[1].Polarity = !stored.Lamp[1].Polarity;
                // This writes only the two polarity indexes, without storing them. The controller
                // then holds flipped current values over the stored ones.
                client.Restore(Device, indexes, changed, false);

                var current = new OppdClass();
                // Passing false reads the current values; the call below without that argument
                // reads the stored ones.
                client.Backup(Device, indexes, current, false);
                var saved = new OppdClass();
                client.Backup(Device, indexes, saved);
                Assert.Equal(changed.Lamp[0].Polarity, current.Lamp[0].Polarity);
                Assert.Equal(changed.Lamp[1].Polarity, current.Lamp[1].Polarity);
                Assert.Equal(stored.Lamp[0].Polarity, saved.Lamp[0].Polarity);
                Assert.Equal(stored.Lamp[1].Polarity, saved.Lamp[1].Polarity);
            }
        }

        [Fact]
        public void VersionAndSeriesAreReadFromTheirIndexes()
        {
            using (var client = TestNet.NewClient())
            {
                var obj = new OppdClass();
                // UnpackFromBytes starts at offset 2 in the reply data and reads (index, value)
                // pairs of four bytes each.
                obj.UnpackFromBytes(client.Backup(Device, new ushort[] { 0x4f, 0x50 }).Data, 2);
                Assert.Equal(TestNet.Env("OPPD_DEVICE_VERSION"), obj.GetVersion());
                // These checks pin the version to exactly 4.3: 4.3 and 3.9 count as reached, while
                // 4.4 and 5.0 do not.
                Assert.True(obj.IsLaterVersion(4, 2));
                Assert.True(obj.IsLaterVersion(4, 3));
                Assert.True(obj.IsLaterVersion(3, 9));
                Assert.False(obj.IsLaterVersion(4, 4));
                Assert.False(obj.IsLaterVersion(5, 0));

                // BytesToUShort keeps only the values, in reply order. They are compared with the
                // hexadecimal, comma-separated OPPD_DEVICE_SERIES list.
                var ids = OppdClass.BytesToUShort(client.Backup(Device, new ushort[] { 0x40, 0x4b }).Data, 2);
                var series = TestNet.Env("OPPD_DEVICE_SERIES").Split(',').Select(s => Convert.ToUInt16(s, 16));
                Assert.Equal(series, ids);
            }
        }

        [Fact]
        public void HostNameIsWrittenAndReadBackAndNonAsciiIsRefused()
        {
            using (var client = TestNet.NewClient())
            {
                client.SetHostName(Device, "Line-3 cam #2");
                Assert.Equal("Line-3 cam #2", client.GetHostName(Device));

                Assert.False(OppdClient.IsAllowText("照明1"));
                // The refused name must not reach the controller: the name written before it is
                // still read back afterwards.
                var ex = Assert.Throws<Exception>(() => client.SetHostName(Device, "照明1"));
                Assert.Contains("ホスト", ex.Message);
                Assert.Equal("Line-3 cam #2", client.GetHostName(Device));
            }
        }

        [Fact]
        public async Task NetworkSettingsReachTheControllerAndARefusalIsRaised()
        {
            using (var client = TestNet.NewClient())
            {
                client.TcpIp = true;
                // A setup with a usable mask must leave TcpIp on.
                client.SetNetwork(Device, Device.Address, IPAddress.Parse("255.255.255.0"), IPAddress.Any, false);
                Assert.True(client.TcpIp);
                // An all-zero mask is refused with an ApplicationException.
                var ex = Assert.Throws<ApplicationException>(() =>
                    client.SetNetwork(Device, Device.Address, IPAddress.Any, IPAddress.Any, false));
                Assert.Contains("ネットワーク", ex.Message);

                // a second setup while the first waits for its reply: TCP is on again after both
                client.LocalIP = IPAddress.Loopback;
                client.SetTimeout(1000);
                // The responders answer over UDP on loopback only. The slow one replies after 400
                // ms, inside the 1000 ms timeout, so the first setup is still waiting when the
                // second starts 100 ms later.
                var slow = TestNet.Responder(request => { Thread.Sleep(400); return TestNet.Reply(request, 0, 0); });
                var first = Task.Run(() => client.SetNetwork(slow, Device.Address, IPAddress.Parse("255.255.255.0"), IPAddress.Any, false));
                Thread.Sleep(100);
                client.SetNetwork(TestNet.Responder(request => TestNet.Reply(request, 0, 0)), Device.Address, IPAddress.Parse("255.255.255.0"), IPAddress.Any, false);
                await first;
                // TCP has to be on again only after both overlapping setups have finished.
                Assert.True(client.TcpIp);
            }
        }

        [Fact]
        public void AddressStringGivesFourBytesOrIsRefused()
        {
            Assert.Equal(new byte[] { 10, 0, 0, 5 }, OppdUdpClient.AddressStringToBytes("10.0.0.5"));
            // 256 does not fit in a byte, so the whole string is refused.
            Assert.Throws<ArgumentException>(() => OppdUdpClient.AddressStringToBytes("10.0.0.256"));
        }

        [Fact]
        public void DeviceListSurvivesXmlAndCloneComparesByValue()
        {
            var obj = Settings(5);
            obj.MacAddress = "FCF1CD003001";
            obj.IpAddress = "10.0.0.5";
            obj.Comment = "line 1";
            var serializer = new XmlSerializer(typeof(List<OppdClass>));
            var text = new StringWriter();
            serializer.Serialize(text, new List<OppdClass> { obj });
            // Lamp1 and Lamp2 are XmlIgnore, so only the Lamp array travels through XML.
            // Deserializing must still give two lamps, and Lamp2 must be the same object as
            // Lamp[1].
            var back = ((List<OppdClass>)serializer.Deserialize(new StringReader(text.ToString()))).Single();
            Assert.Equal(obj, back);
            Assert.Equal(2, back.Lamp.Length);
            Assert.Same(back.Lamp[1], back.Lamp2);

            var mirror = (OppdClass)back.Clone();
            // IsConnected is not part of OppdClass.Equals, so toggling it keeps the two objects
            // equal, while a change to a lamp field makes them differ.
            back.IsConnected = !back.IsConnected;
            Assert.Equal(back, mirror);
            back.Lamp2.Width4++;
            Assert.NotEqual(back, mirror);
        }

        [Fact]
        public void BadCommentIsReported()
        {
            // A null MAC keeps the zero default from the parameterless constructor.
            var obj = new OppdClass(IPAddress.Loopback, null, false);
            Assert.Equal("000000000000", obj.MacAddress);
            var changed = new List<string>();
            obj.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            obj.Comment = "ライン";
            // IsBadComment is computed and raises no notification when Comment is set, so the test
            // raises it explicitly.
            obj.IsBadCommentPropertyChanged();
            Assert.True(obj.IsBadComment);
            Assert.Contains("IsBadComment", changed);
        }

        [Fact]
        public void NoControllerGivesTheTimeoutMessage()
        {
            using (var client = TestNet.NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                // Responder(null) receives the request and never answers. The 300 ms timeout and 2
                // retries from NewClient both run out before the error is thrown.
                var ex = Assert.Throws<Exception>(() => client.GetStatus(TestNet.Responder(null)));
                Assert.Contains("応答時間内に応答がありませんでした", ex.Message);
            }
        }

        [Fact]
        public void RefusedTcpConnectionRaisesItsSocketErrorAndTheNextConnects()
        {
            using (var client = TestNet.NewClient())
            {
                client.TcpIp = true;
                // the controller listens for TCP on the OPPD port only; the next connection still works
                var ex = Assert.Throws<SocketException>(() => client.GetStatus(TestNet.Device(OppdUdpClient.OPPFPORT)));
                Assert.Equal(SocketError.ConnectionRefused, ex.SocketErrorCode);
                Assert.Equal(4, client.GetStatus(Device).SoftVersion);
            }
        }

        [Fact]
        public void TcpReplyInTwoPiecesIsReadWhole()
        {
            using (var client = TestNet.NewClient())
            {
                client.TcpIp = true;
                // Port 0 lets the system pick a free port, which is read back through
                // LocalEndpoint.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Task.Run(() =>
                {
                    using (var peer = listener.AcceptTcpClient())
                    {
                        var stream = peer.GetStream();
                        var request = new byte[64];
                        stream.Read(request, 0, request.Length);
                        var reply = TestNet.Reply(request, 0, 0, (byte)'H', (byte)'1');
                        // The first 4 bytes carry only the subheader and the command. The length
                        // and the data follow 100 ms later, so the client must keep reading until
                        // it has the number of bytes the header announces.
                        stream.Write(reply, 0, 4);
                        Thread.Sleep(100);
                        stream.Write(reply, 4, reply.Length - 4);
                    }
                    listener.Stop();
                });
                Assert.Equal("H1", client.GetHostName((IPEndPoint)listener.LocalEndpoint));
            }
        }

        [Theory]
        [InlineData(0, "サブヘッダー")]
        [InlineData(1, "コマンド")]
        [InlineData(2, "長さ")]
        public void MalformedRepliesAreRejected(int fault, string message)
        {
            using (var client = TestNet.NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                var ep = TestNet.Responder(request =>
                {
                    var reply = TestNet.Reply(request, 0, 0);
                    // Fault 0 turns the subheader into 41 41. Fault 1 flips the lowest bit of the
                    // echoed command. Fault 2 announces 3 data bytes where only 2 follow.
                    if (fault == 0)
                        reply[0] = 0x41;
                    else if (fault == 1)
                        reply[3] ^= 1;
                    else
                        reply[5] = 3;
                    return reply;
                });
                var ex = Assert.Throws<Exception>(() => client.GetHostName(ep));
                Assert.Contains(message, ex.Message);
            }
        }

        [Fact]
        public void NonZeroStatusIsRaised()
        {
            using (var client = TestNet.NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                // The two data bytes 00 01 make a non-zero status, which GetHostName raises
                // directly.
                Assert.Throws<ApplicationException>(() =>
                    client.GetHostName(TestNet.Responder(request => TestNet.Reply(request, 0, 1))));
                var ex = Assert.Throws<AggregateException>(() =>
                    client.Restore(TestNet.Responder(request => TestNet.Reply(request, 0, 3)), ParamIndex.操作ロック, (ushort)1));
                // For Restore the status error arrives wrapped: one inner exception whose message
                // contains the status value 3.
                Assert.Contains("3", ex.InnerExceptions.Single().Message);
            }
        }

        [Fact]
        public void OlderStatusFormHasNoCorrectedLight()
        {
            using (var client = TestNet.NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                // This 24-byte layout carries version 3 in byte 2 and has no corrected brightness
                // fields. The client must copy Light1 and Light2 into CorrLight1 and CorrLight2.
                var data = new byte[24];
                data[2] = 3;
                data[9] = 120;      // Light1
                data[15] = 80;      // Light2
                data[23] = 0x09;    // Info
                var status = client.GetStatus(TestNet.Responder(request => TestNet.Reply(request, data)));
                Assert.Equal(120, status.CorrLight1);
                Assert.Equal(80, status.CorrLight2);
                // The Info byte 0x09 must give CircuitError set and LowVoltage clear.
                Assert.True(status.CircuitError);
                Assert.False(status.LowVoltage);
                Assert.Equal(3, status.SoftVersion);
            }
        }
    }
}
