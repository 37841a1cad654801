/*
 * Records one exchange with a device: the endpoint, the bytes sent, the raw bytes received and a
 * socket error code. The constructor strips a fixed 6-byte header into Data, and GetStatus reads a
 * 16-bit little-endian value from Data.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BELTEDOR.OPPD_IO
{
    public class OppdResponse
    {        
        public IPEndPoint RemoteEP { get; set; }
        public SocketError Error = SocketError.NotInitialized;
        public byte[] Data { get; private set; }
        public byte[] RawData { get; set; }
        public byte[] SentData { get; set; }

        public OppdResponse(IPEndPoint ep, byte[] sentData, byte[] receivedData, SocketError err)
        {
            RemoteEP = ep;
            SentData = sentData;
            RawData = receivedData;
            Error = err;

            // Status(2) + LampStart(1) + 0x01(1) + 0x00(1) + ErrorFlag(1)= total 6 bytes
            if (receivedData != null && receivedData.Length > 6)
            {
                // For example, 10 received bytes give a 4-byte Data. Six or fewer leave Data null,
                // so GetStatus throws.
                Data = new byte[receivedData.Length - 6];
                Buffer.BlockCopy(receivedData, 6, Data, 0, Data.Length);
            }
        }
        
        public int GetStatus()
        {
            if (Data == null || Data.Length < 2)
            {
                throw new ApplicationException(string.Format(Properties.Resources.InvalidRecvLength, Data == null ? 0 : Data.Length, 2));
            }
            int status = Data[0] | (Data[1] << 8);

            return status;
        }
    }
}
