/*
 * Console walk-through of the OPPD_IO client. It binds an OppdClient to the first address of the
 * first adapter and searches the network. For each controller found it prints network data and
 * host name, a status report, and the lamp and general settings read with Backup. Each controller
 * is reached at its IP on OppdUdpClient.OPPDPORT, and the client is disposed after the loop.
 */
using System;
using System.Net;
using BELTEDOR.OPPD_IO;

namespace BELTEDOR.OppdExample
{
    /// <summary>
    /// OPPD_IOの使い方: ユーティリティと同じく、アダプタのネットワークを検索し、見つけた各コントローラの
    /// ホスト名、状態、設定を表示する。
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (var client = new OppdClient())
            {
                var adapters = NetDevice.GetAllNetDevice();
                // With no adapter there is no local address to use, so the program stops before
                // any search.
                if (adapters.Count == 0)
                {
                    Console.WriteLine("No network adapter.");
                    return;
                }
                // Set before searching. Only the first adapter and its first address are used.
                client.LocalIP = adapters[0].IPAddresses[0];

                var devices = client.GetNetworkDevices();
                Console.WriteLine("{0} device(s) found.", devices.Count);
                foreach (var device in devices)
                {
                    var ep = new IPEndPoint(device.GetIpAddress(), OppdUdpClient.OPPDPORT);
                    Console.WriteLine("IP {0}  MAC {1}  mask {2}  gateway {3}  host name {4}",
                        device.IpAddress, device.MacAddress, device.NetMask, device.GateWay, client.GetHostName(ep));
                    Console.WriteLine(client.GetStatus(ep).Report(device.IpAddress));

                    // The cast lets the compiler pick the overload taking ParamIndex[] for a null
                    // list. The device object passed in is the one whose Lamp array and settings
                    // are printed next.
                    client.Backup(ep, (ParamIndex[])null, device);
                    for (int i = 0; i < device.Lamp.Length; i++)
                    {
                        var lamp = device.Lamp[i];
                        Console.WriteLine("Lamp{0}: length {1} polarity {2} volume {3} width {4}{5} delay {6}{7} feedback {8}",
                            i + 1, lamp.Length, lamp.Polarity, lamp.Light, lamp.Width, lamp.WidthUnit,
                            lamp.Delay, lamp.DelayUnit, lamp.Feedback);
                    }
                    Console.WriteLine("Lock {0}  BootMode {1}  Freq {2}  InputFilter {3}  UDP port {4}",
                        device.Lock, device.BootMode, device.Freq, device.InputFilter, device.UdpPort);
                }
            }
        }
    }
}
