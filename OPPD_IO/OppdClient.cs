using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// Sends one command frame to one or more controllers over UDP or TCP, chosen by TcpIp, and
    /// checks each reply. All transfers share thisLock, so calls from several threads run one at a
    /// time.
    /// </summary>
    public class OppdClient : IDisposable
    {
        protected OppdUdpClient UdpSocket;
        protected OppdTcpClient TcpSocket;
        public bool IsBusy { get; set; }
        public event EventHandler IsBusyChanged;
        public bool TcpIp { get; set; }
        /// <summary>
        /// Only the UDP socket uses this address; the TCP path connects without it.
        /// </summary>
        public IPAddress LocalIP
        {
            get { return this.UdpSocket.LocalIP; }
            set { this.UdpSocket.LocalIP = value; }
        }
        private object thisLock = new object();

        public OppdClient()
        {
            this.UdpSocket = new OppdUdpClient();
            this.TcpSocket = new OppdTcpClient();

            this.IsBusy = false;
            this.TcpIp = false;
        }
        
        public void Dispose()
        {
            this.UdpSocket.Dispose();
            this.TcpSocket.Dispose();
        }

        /// <summary>
        /// Retries apply to UDP only; the TCP path makes a single attempt per endpoint.
        /// </summary>
        public void SetRetry(int retry)
        {
            this.UdpSocket.Retry = retry;
        }

        public void SetTimeout(int timeout)
        {
            this.UdpSocket.Timeout = timeout;
            this.TcpSocket.Timeout = timeout;
        }

        /// <summary>
        /// Builds the frame, sends it to every endpoint and returns the replies, or throws. Over
        /// TCP the first failing endpoint throws and later ones are not contacted. Over UDP every
        /// failure is collected and reported in one exception that lists each address.
        /// </summary>
        public OppdResponse[] Transceive(IPEndPoint[] remoteEPs, ushort command, byte[] buffer)
        {
            lock (thisLock)
            {
                try
                {
                    // IsBusyChanged is raised on the calling thread while thisLock is held, once
                    // before and once after the transfer. The finally block clears IsBusy even
                    // when the transfer throws.
                    this.IsBusy = true;
                    if (this.IsBusyChanged != null)
                        this.IsBusyChanged(this, new EventArgs());


                    // making command-frame bytes
                    if (buffer == null) buffer = new byte[0];
                    // Frame layout is the command (2 bytes, high byte first), the payload length
                    // (2 bytes), then the payload. An empty payload gives a 4-byte frame.
                    var sendBuffer = new byte[4 + buffer.Length];
                    sendBuffer[0] = Convert.ToByte((command >> 8) & 0xff);
                    sendBuffer[1] = Convert.ToByte(command & 0xff);
                    // The payload length must fit in 16 bits. On a little-endian host the swap
                    // puts the high byte in sendBuffer[2], so a 13-byte payload gives 0x00, 0x0D.
                    var length = (ushort)IPAddress.HostToNetworkOrder((Int16)buffer.Length);
                    sendBuffer[2] = Convert.ToByte(length & 0xff);
                    sendBuffer[3] = Convert.ToByte(length >> 8);
                    if (buffer.Length > 0)
                        Buffer.BlockCopy(buffer, 0, sendBuffer, 4, buffer.Length);


                    // do sending and recieving
                    if (this.TcpIp)
                    {
                        var remoteEPs2 = new List<IPEndPoint>(remoteEPs);
                        var results = this.TcpSocket.TransceiveTo(remoteEPs2, sendBuffer);
                        // results[i] pairs with remoteEPs[i] because the TCP client returns
                        // replies in request order.
                        for (int i = 0; i < remoteEPs.Length; i++)
                        {
                            string msg;
                            if (this.CheckProtocol(remoteEPs[i], results[i].SentData, results[i].RawData, out msg) == false)
                                throw new Exception(msg);
                        }
                        return results.ToArray();
                    }
                    else
                    {
                        var results = this.UdpSocket.SendAndReceive(remoteEPs, sendBuffer);
                        var errRecv = new List<string>();
                        for (int i = 0; i < results.Length; i++)
                        {
                            // UDP results carry their own endpoint, so errors are reported by the
                            // address in each result, not by position.
                            var ipAddr = results[i].RemoteEP.Address.ToString();
                            if (results[i].Error != SocketError.Success)
                            {
                                errRecv.Add(ipAddr + " " + this.GetSocketExceptionMessage(results[i].Error));
                                continue;
                            }
                            string msg;
                            if (this.CheckProtocol(results[i], out msg) == false)
                            {
                                errRecv.Add(ipAddr + " " + msg);
                                continue;
                            }
                        }
                        if (errRecv.Count > 0)
                        {
                            var msg = string.Empty;
                            foreach (var item in errRecv)
                                msg += item + "\n";
                            throw new Exception(msg);
                        }
                        return results;
                    }
                }
                finally
                {
                    this.IsBusy = false;
                    if (this.IsBusyChanged != null)
                        this.IsBusyChanged(this, new EventArgs());
                }
            }
        }

        private string GetSocketExceptionMessage(SocketError error)
        {
            switch (error)
            {
                // A cancelled receive is reported with the same timeout text as a real timeout.
                case SocketError.OperationAborted:
                    return BELTEDOR.OPPD_IO.Properties.Resources.SocketTimedOut;
                case SocketError.TimedOut:
                    return BELTEDOR.OPPD_IO.Properties.Resources.SocketTimedOut;
                default:
                    var se = new SocketException((int)error);
                    return se.Message;
            }
        }

        public OppdResponse Transceive(IPEndPoint remoteEP, ushort command, byte[] buffer)
        {
            var results = Transceive(new IPEndPoint[1] { remoteEP }, command, buffer);
            return results[0];
        }

        /// <summary>
        /// Validates one reply. Its bytes must start 0x00, 0x41, echo the command that was sent,
        /// and total 6 plus the big-endian length in bytes 4–5. The sent buffer must carry the
        /// 2-byte subheader so that its command sits at bytes 2–3. The reply must hold at least 6
        /// bytes for the reads here.
        /// </summary>
        protected bool CheckProtocol(IPEndPoint ipe, byte[] sendBuffer, byte[] recvBuffer, out string message)
        {
            // check local frame type
            var shc = (ushort)((sendBuffer[2]) | (sendBuffer[3] << 8));
            // Both words are read with the same byte order, so the comparison is exact. The hex in
            // the message appears byte-swapped: STAT 0x5300 prints as 0x0053.
            var rhc = (ushort)((recvBuffer[2]) | (recvBuffer[3] << 8));

            // check subheader
            if (recvBuffer[0] != 0x00 || recvBuffer[1] != 0x41)
            {
                message = string.Format(BELTEDOR.OPPD_IO.Properties.Resources.SubHeaderException, recvBuffer[0].ToString("X2"), recvBuffer[1].ToString("X2"));
                return false;
            }

            // check command frame
            if (shc != rhc)
            {
                message = string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvCommand, ipe.Address.ToString() + ":" + ipe.Port.ToString() + " 0x" + rhc.ToString("X4"), "0x" + shc.ToString("X4"));
                return false;
            }

            // check rhc length
            var length = (recvBuffer[5]) | (recvBuffer[4] << 8);
            // Length bytes 0x00, 0x02 require a reply of 8 bytes in total.
            length += 6;
            if (recvBuffer.Length != length)
            {
                message = string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvLength, ipe.Address.ToString() + ":" + ipe.Port.ToString() + " " + recvBuffer.Length, length);
                return false;
            }


            message = string.Empty;
            return true;
        }

        protected bool CheckProtocol(OppdResponse arg, out string message)
        {
            return this.CheckProtocol(arg.RemoteEP, arg.SentData, arg.RawData, out message);
        }

        protected void CheckRecvLength(byte[] buffer, int num)
        {
            if (buffer.Length != num)
                throw new ApplicationException(string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvLength, buffer.Length, num));
        }

        /// <summary>
        /// Reads the big-endian status word in bytes 0–1. A payload shorter than 2 bytes counts as
        /// status 0. Status 1 throws here; every other value is returned for the caller to judge.
        /// </summary>
        protected int CheckStatus(byte[] buffer)
        {
            if (buffer.Length < 2)
                return 0;
            var value = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, 0));
            switch (value)
            {
                case 1:
                    throw new ApplicationException(string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvStatus, value));
                case 0:
                default:
                    return (int)value;
            }
        }

        /// <summary>
        /// Collects every nonzero status into one AggregateException. Status 1 is the exception:
        /// CheckStatus throws it at once, which ends the loop on that reply.
        /// </summary>
        private void CheckStatuses(OppdResponse[] recv)
        {
            var exList = new List<Exception>();
            for (int i = 0; i < recv.Length; i++)
            {
                var status = this.CheckStatus(recv[i].Data);
                if (status != 0)
                    exList.Add(new Exception(string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvStatus, status)));
            }
            if (exList.Count > 0)
                throw new AggregateException(exList);
        }

        /// <summary>
        /// This command is always sent over UDP. TcpIp is switched off for the call and restored in
        /// finally, even on failure. The nested Transceive takes thisLock again, which a C# lock
        /// allows on the same thread.
        /// </summary>
        public void SetNetwork(IPEndPoint remoteEP, IPAddress ip, IPAddress sn, IPAddress gw, bool dhcp)
        {
            // 通信方式の切り替え中に他の通信が割り込まないようにロックする
            lock (thisLock)
            {
                var restore = this.TcpIp;
                try
                {
                    this.TcpIp = false;
                    // The payload is 13 bytes: the DHCP flag (1 or 0), then IP, subnet mask and
                    // gateway at 4 bytes each. All three must therefore be IPv4 addresses.
                    var sendBuffer = new byte[13];
                    sendBuffer[0] = Convert.ToByte(dhcp);
                    System.Buffer.BlockCopy(ip.GetAddressBytes(), 0, sendBuffer, 1, 4);
                    System.Buffer.BlockCopy(sn.GetAddressBytes(), 0, sendBuffer, 5, 4);
                    System.Buffer.BlockCopy(gw.GetAddressBytes(), 0, sendBuffer, 9, 4);
                    var recv = this.Transceive(remoteEP, (ushort)CommandFrame.NETC, sendBuffer);
                    // The reply must be the 2-byte status alone; status 2 is reported as
                    // FailedNetwork.
                    this.CheckRecvLength(recv.Data, 2);
                    var status = this.CheckStatus(recv.Data);
                    if (status == 2)
                        throw new ApplicationException(BELTEDOR.OPPD_IO.Properties.Resources.FailedNetwork);
                }
                finally { this.TcpIp = restore; }
            }
        }

        /// <summary>
        /// save = true uses BACG to read saved values; false uses BACC to read current values. Each
        /// index is sent as 2 bytes, high byte first on a little-endian host, so index 0x16 becomes
        /// 0x00, 0x16.
        /// </summary>
        public OppdResponse[] Backup(IPEndPoint[] remoteEPs, ushort[] indexes, bool save = true)
        {
            var sendBuffer = new byte[indexes.Length * 2];
            for (int i = 0; i < indexes.Length; i++)
            {
                var index = (short)indexes[i];
                index = IPAddress.HostToNetworkOrder(index);
                sendBuffer[i * 2] = (byte)(index & 0xff);
                sendBuffer[i * 2 + 1] = (byte)((index >> 8) & 0xff);
            }

            var recv = this.Transceive(remoteEPs, save ? (ushort)CommandFrame.BACG : (ushort)CommandFrame.BACC, sendBuffer);
            this.CheckStatuses(recv);
            return recv;
        }

        public OppdResponse[] Backup(IPEndPoint[] remoteEPs, ParamIndex[] indexes, bool save = true)
        {
            // A null or empty list means every parameter from OppdClass.GetAllIndex.
            if (indexes == null || indexes.Length == 0)
                indexes = OppdClass.GetAllIndex();

            var buffer = new ushort[indexes.Length];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = (ushort)indexes[i];
            return this.Backup(remoteEPs, buffer, save);
        }

        public OppdResponse Backup(IPEndPoint remoteEP, ParamIndex[] indexes, bool save = true)
        {
            var recv = this.Backup(new IPEndPoint[1] { remoteEP }, indexes, save);
            return recv[0];
        }


        /// <summary>
        /// Always reads saved values, since save keeps its default.
        /// </summary>
        public OppdResponse Backup(IPEndPoint remoteEP, ushort[] indexes)
        {
            var recv = this.Backup(new IPEndPoint[1] { remoteEP }, indexes);
            return recv[0];
        }
        public OppdResponse Backup(IPEndPoint remoteEP, ushort index)
        {
            var recv = this.Backup(new IPEndPoint[1] { remoteEP }, new ushort[1] { index });
            return recv[0];
        }

        public OppdResponse Backup(IPEndPoint remoteEP, ParamIndex index)
        {
            var recv = this.Backup(new IPEndPoint[1] { remoteEP }, new ParamIndex[1] { index });
            return recv[0];
        }

        public void Backup(IPEndPoint remoteEP, ParamIndex index, OppdClass obj)
        {
            var recv = this.Backup(remoteEP, index);
            // Skips the 2-byte status word that precedes the values.
            obj.UnpackFromBytes(recv.Data, 2);
        }

        public void Backup(IPEndPoint remoteEP, ParamIndex[] indexes, OppdClass obj, bool save = true)
        {
            var recv = this.Backup(remoteEP, indexes, save);
            obj.UnpackFromBytes(recv.Data, 2);
        }

        /// <summary>
        /// Each entry is 4 bytes: index, then value, both high byte first on a little-endian host.
        /// Index 0x16 with value 300 gives 0x00, 0x16, 0x01, 0x2C. buffer is paired with indexes by
        /// position and needs at least as many entries; extra values are ignored.
        /// </summary>
        private byte[] PackToBytes(ushort[] indexes, ushort[] buffer)
        {
            var sendBuffer = new byte[indexes.Length * 4];
            for (int i = 0; i < indexes.Length; i++)
            {
                var index = (ushort)IPAddress.HostToNetworkOrder((Int16)indexes[i]);
                var data = (ushort)IPAddress.HostToNetworkOrder((Int16)buffer[i]);
                sendBuffer[i * 4] = Convert.ToByte(index & 0xff);
                sendBuffer[i * 4 + 1] = Convert.ToByte(index >> 8);
                sendBuffer[i * 4 + 2] = Convert.ToByte(data & 0xff);
                sendBuffer[i * 4 + 3] = Convert.ToByte(data >> 8);
            }
            return sendBuffer;
        }

        private byte[] PackToBytes(ParamIndex[] indexes, ushort[] buffer)
        {
            var buffer2 = new ushort[indexes.Length];
            for (int i = 0; i < indexes.Length; i++)
                buffer2[i] = (ushort)indexes[i];
            return this.PackToBytes(buffer2, buffer);
        }

        /// <summary>
        /// save = true uses SAVG to write both current and saved values; false uses SAVC to write
        /// current values only. Nonzero statuses other than 1 are collected before throwing; status
        /// 1 throws from CheckStatus straight away.
        /// </summary>
        public void Restore(IPEndPoint[] remoteEPs, ushort[] indexes, ushort[] buffer, bool save = true)
        {
            var sendBuffer = this.PackToBytes(indexes, buffer);
            var commandFrame = save ? (ushort)CommandFrame.SAVG : (ushort)CommandFrame.SAVC;
            var recvs = this.Transceive(remoteEPs, commandFrame, sendBuffer);
            var exlist = new List<Exception>();

            foreach (var item in recvs)
            {
                var status = this.CheckStatus(item.Data);
                if (status != 0)
                    exlist.Add(new ApplicationException(string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvStatus, status)));
            }

            if (exlist.Count > 0)
                throw new AggregateException(exlist);
        }

        public void Restore(IPEndPoint remoteEP, ushort[] indexes, ushort[] buffer, bool save = true)
        {
            this.Restore(new IPEndPoint[1] { remoteEP }, indexes, buffer, save);
        }

        public void Restore(IPEndPoint[] remoteEPs, ParamIndex[] indexes, ushort[] buffer, bool save = true)
        {
            // With no indexes given, buffer must hold one value per parameter from GetAllIndex, in
            // that order.
            if (indexes == null || indexes.Length == 0)
                indexes = OppdClass.GetAllIndex();

            var buffer2 = new ushort[indexes.Length];
            for (int i = 0; i < buffer2.Length; i++)
                buffer2[i] = (ushort)indexes[i];
            this.Restore(remoteEPs, buffer2, buffer, save);
        }

        public void Restore(IPEndPoint remoteEP, ParamIndex[] indexes, ushort[] buffer, bool save = true)
        {
            this.Restore(new IPEndPoint[1] { remoteEP }, indexes, buffer, save);
        }

        public void Restore(IPEndPoint remoteEP, ParamIndex index, ushort value, bool save = true)
        {
            this.Restore(new IPEndPoint[1] { remoteEP }, new ParamIndex[1] { index }, new ushort[1] { value }, save);
        }

        public void Restore(IPEndPoint remoteEP, ParamIndex[] indexes, OppdClass obj, bool save = true)
        {
            // Values from PackToUShort are matched to indexes by position.
            this.Restore(new IPEndPoint[1] { remoteEP }, indexes, obj.PackToUShort(), save);
        }

        #region other functions
        /// <summary>
        /// STAT carries no payload. Each reply must be 24 or 28 bytes. One bad length makes the
        /// whole call throw and discards the statuses that did parse. The status word is stored,
        /// not checked.
        /// </summary>
        public OppdStatus[] GetStatus(IPEndPoint[] remoteEPs)
        {
            var recv = this.Transceive(remoteEPs, (ushort)CommandFrame.STAT, null);
            var status = new List<OppdStatus>();
            var errList = new List<Exception>();

            foreach (var item in recv)
            {
                if (item.Data.Length != 24 && item.Data.Length != 28)
                {
                    errList.Add(new ApplicationException(BELTEDOR.OPPD_IO.Properties.Resources.InvalidStatusLength));
                    continue;
                }

                var stat = new OppdStatus();
                stat.Status = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 0));
                stat.SoftVersion = item.Data[2];
                stat.FpgaVersion = item.Data[3];
                stat.LampVersion1 = item.Data[4];
                stat.LampVersion2 = item.Data[5];
                stat.Temperature = (short)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 6));

                // The 24-byte form has no corrected light values, so CorrLight copies the raw
                // light. The 28-byte form adds them at offsets 14 and 22, which shifts lamp 2 by 2
                // bytes and Info by 4.
                if (item.Data.Length == 24)
                {
                    stat.Light1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 8));
                    stat.Monitor1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 10));
                    stat.LedTempr1 = (short)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 12));
                    stat.CorrLight1 = stat.Light1;
                    stat.Light2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 14));
                    stat.Monitor2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 16));
                    stat.LedTempr2 = (short)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 18));
                    stat.CorrLight2 = stat.Light2;
                    stat.Info = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(item.Data, 20));
                }
                else
                {
                    stat.Light1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 8));
                    stat.Monitor1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 10));
                    stat.LedTempr1 = (short)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 12));
                    stat.CorrLight1 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 14));
                    stat.Light2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 16));
                    stat.Monitor2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 18));
                    stat.LedTempr2 = (short)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 20));
                    stat.CorrLight2 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(item.Data, 22));
                    stat.Info = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(item.Data, 24));
                }

                status.Add(stat);
            }

            if (errList.Count > 0)
                throw new AggregateException(errList);
            return status.ToArray();
        }
        public OppdStatus GetStatus(IPEndPoint remoteEP)
        {
            var statuses = this.GetStatus(new IPEndPoint[1] { remoteEP });
            return statuses[0];
        }

        /// <summary>
        /// Uses raw command 0x4800, with 0x4801 for setting; neither is in CommandFrame. Each reply
        /// is a 2-byte status, then the ASCII name. Replies without a name are left out of the
        /// dictionary. Two replies from the same endpoint make Add throw.
        /// </summary>
        public Dictionary<IPEndPoint, string> GetHostName(IPEndPoint[] remoteEPs)
        {
            var recvs = this.Transceive(remoteEPs, 0x4800, null);
            this.CheckStatuses(recvs);

            var dict = new Dictionary<IPEndPoint, string>();
            foreach (var item in recvs)
            {
                if (item.Data.Length <= 2)
                    continue;
                var text = Encoding.ASCII.GetString(item.Data, 2, item.Data.Length - 2);
                dict.Add(item.RemoteEP, text);
            }
            return dict;
        }

        public string GetHostName(IPEndPoint remoteEP)
        {
            var ret = this.GetHostName(new IPEndPoint[1] { remoteEP });
            if (ret.Count > 0 && ret.ContainsKey(remoteEP))
                return ret[remoteEP];
            // An endpoint that returned no name yields an empty string.
            return string.Empty;
        }

        /// <summary>
        /// An empty name passes the character check and is sent as an empty payload; a null name
        /// throws in IsAllowText.
        /// </summary>
        public void SetHostName(IPEndPoint remoteEP, string name)
        {
            if (IsAllowText(name) == false)
                throw new Exception(BELTEDOR.OPPD_IO.Properties.Resources.BadHostName);

            var buffer = Encoding.ASCII.GetBytes(name);
            var recv = this.Transceive(remoteEP, 0x4801, buffer);

            var status = this.CheckStatus(recv.Data);
            if (status != 0)
                throw new Exception(string.Format(BELTEDOR.OPPD_IO.Properties.Resources.InvalidRecvStatus, status));
        }

        /// <summary>
        /// Every character must appear in the AsciiString resource; an empty string is accepted.
        /// </summary>
        public static bool IsAllowText(string text)
        {
            string ascii = BELTEDOR.OPPD_IO.Properties.Resources.AsciiString;
            for (int i = 0; i < text.Length; i++)
            {
                if (ascii.Contains(text[i]) == false)
                    return false;
            }
            return true;
        }

        public List<OppdClass> GetNetworkDevices()
        {
            return this.UdpSocket.GetNetworkDevices();
        }
        #endregion
    }
}
