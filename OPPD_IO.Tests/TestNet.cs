using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BELTEDOR.OPPD_IO;
using Xunit;

// The network tests run one at a time: side by side with the OPPF tests (whose responders and serial
// reads block pool threads), the first TCP connect under Mono missed its 300 ms timeout on two cores.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELTEDOR.OPPD_IO.Tests
{
    /// <summary>
    /// The addresses that netns.sh hands on, and a tiny responder for replies the stand-in never sends.
    /// </summary>
    internal static class TestNet
    {
        public static string Env(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException("Network tests run only inside the namespaces of netns.sh: " +
                    "build, then `./netns.sh dotnet test --no-build` (README). " + name + " is not set.");
            return value;
        }

        public static IPAddress LocalIP { get { return IPAddress.Parse(Env("OPPD_LOCAL_IP")); } }

        public static IPEndPoint Device(int port)
        {
            return new IPEndPoint(IPAddress.Parse(Env("OPPD_DEVICE_IP")), port);
        }

        public static OppdClient NewClient()
        {
            var client = new OppdClient { LocalIP = LocalIP };
            client.SetTimeout(300);
            client.SetRetry(2);
            return client;
        }

        /// <summary>
        /// Listens on loopback in the PC namespace and answers one datagram with reply(request), or stays silent when reply is null.
        /// </summary>
        public static IPEndPoint Responder(Func<byte[], byte[]> reply)
        {
            Env("OPPD_LOCAL_IP");
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var ep = (IPEndPoint)udp.Client.LocalEndPoint;
            Task.Run(() =>
            {
                using (udp)
                {
                    udp.Client.ReceiveTimeout = 3000;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = udp.Receive(ref from);
                    if (reply == null)
                        return;
                    var answer = reply(request);
                    udp.Send(answer, answer.Length, from);
                }
            });
            return ep;
        }

        /// <summary>
        /// A binary reply 00 41 CH CL LH LL data to the request's command.
        /// </summary>
        public static byte[] Reply(byte[] request, params byte[] data)
        {
            var reply = new byte[6 + data.Length];
            reply[1] = 0x41;
            reply[2] = request[2];
            reply[3] = request[3];
            reply[4] = (byte)(data.Length >> 8);
            reply[5] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, reply, 6, data.Length);
            return reply;
        }

        public static string Ascii(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }
    }
}
