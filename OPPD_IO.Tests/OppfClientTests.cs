/*
 * Tests OppfClient's text-command exchange over UDP to the controller's OPPF port and over a
 * serial port named by an environment variable. They check framing and checksums against loopback
 * responders, and argument checks that refuse a call before anything is sent. Each test builds a
 * client with a 300 ms timeout and disposes it.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Text;
using BELTEDOR.OPPD_IO;
using Xunit;

namespace BELTEDOR.OPPD_IO.Tests
{
    public class OppfClientTests
    {
        private static OppfClient NewClient()
        {
            var client = new OppfClient { LocalIP = TestNet.LocalIP };
            client.SetTimeout(300);
            return client;
        }

        [Fact]
        public void WrittenValuesReadBackOverUdpPerSequence()
        {
            using (var client = NewClient())
            {
                var ep = TestNet.Device(OppdUdpClient.OPPFPORT);
                client.SetBrightness(ep, 1, 120);
                // Sequence 1 is read back through the raw command EV2, and strobe sequence 3
                // through ST4; the command digit is one above the sequence number.
                client.SetBrightness(ep, 1, 345, 1);
                client.SetStrobeWidth(ep, 1, 67, 3);
                Assert.Equal(120, client.GetBrightness(ep, 1));
                Assert.Equal(345, client.GetBrightness(ep, 1, 1));
                Assert.Equal(345, client.Communicate(ep, "EV2", 1));
                Assert.Equal(67, client.Communicate(ep, "ST4", 1));

                // LengthConst is switched on before the feedback write, so that write also uses
                // fixed-width digits.
                client.LengthConst = true;
                client.SetFeedback(ep, 2, 2);
                Assert.Equal(FeedbackMode.外部点灯制御, (FeedbackMode)client.GetFeedback(ep, 2));
            }
        }

        [Fact]
        public void WrittenValuesReadBackOverTheSerialLine()
        {
            using (var client = NewClient())
            {
                client.SetSerialConfig(new OppfSerial.OppfSerialConfigration
                {
                    PortName = TestNet.Env("OPPD_SERIAL_PORT"), BaudRate = 9600, ReadTimeout = 1000, WriteTimeout = 1000
                });
                // With the serial interface selected, the endpoint argument is passed as null.
                client.Interface = OppfClient.OppfInterface.Serial;
                client.SetBrightness(null, 3, 456, 2);
                Assert.Equal(456, client.GetBrightness(null, 3, 2));
                Assert.Equal(456, client.Communicate("EV3", 3));
            }
        }

        [Fact]
        public void LengthConstSendsFourDigits()
        {
            using (var client = NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                client.LengthConst = true;
                string sent = null;
                var ep = TestNet.Responder(request =>
                {
                    sent = TestNet.Ascii(request);
                    return Encoding.ASCII.GetBytes("@0BAHW6D\r\n");
                });
                client.SetMonitorAlarmHigh(ep, 0, 45);
                // With LengthConst the value 45 goes out padded as 0045 after the command letters.
                Assert.StartsWith("@0BAH0045", sent);
            }
        }

        [Fact]
        public void WrongChecksumIsRaised()
        {
            using (var client = NewClient())
            {
                client.LocalIP = IPAddress.Loopback;
                // This reply is well formed except for its checksum, which must be rejected with
                // an ApplicationException.
                var ep = TestNet.Responder(request => Encoding.ASCII.GetBytes("@0MON12300\r\n"));
                var ex = Assert.Throws<ApplicationException>(() => client.GetMonitor(ep, 0));
                Assert.Contains("チェックサム", ex.Message);
            }
        }

        [Fact]
        public void BadValuesAndLampsAreRefusedBeforeSending()
        {
            using (var client = NewClient())
            {
                var ep = TestNet.Device(OppdUdpClient.OPPFPORT);
                // These calls use the real controller's endpoint but must throw before sending:
                // the value 12345 for DL, lamp 8 and brightness 1000 are all rejected first.
                Assert.Throws<ArgumentException>(() => client.Communicate(ep, "DL ", 0, false, 12345));
                Assert.Throws<ArgumentOutOfRangeException>(() => client.GetMonitor(ep, 8));
                Assert.Throws<ArgumentOutOfRangeException>(() => client.SetBrightness(ep, 0, 1000));
            }
        }
    }
}
