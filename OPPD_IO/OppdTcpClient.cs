/*
 * Sends requests to devices over TCP and wraps each reply in an OppdResponse. One TcpClient and
 * the endpoint it last connected to are kept between calls. TransceiveTo reconnects only when the
 * socket is missing or closed, or the target address or port differs. Connect applies Timeout to
 * the connect attempt itself. Each request gets a two-byte prefix, and the reply is read into a
 * reused 1024-byte buffer until the length given in its header has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BELTEDOR.OPPD_IO
{
    public class OppdTcpClient: IDisposable
    {
        protected TcpClient Client;
        protected IPEndPoint ConnectedEP;
        protected byte[] RecvBuffer;
        /// <summary>
        /// In milliseconds. Connect copies it into the send and receive timeouts, so a change takes
        /// effect at the next connect.
        /// </summary>
        public int Timeout = 500; //ms

        public OppdTcpClient()
        {
            Client = new TcpClient();
            ConnectedEP = null;
            RecvBuffer = new byte[1024];
        }

        public void Dispose()
        {
            Client.Close();
            ConnectedEP = null;
        }
        
        private void Connect(IPEndPoint remoteEP)
        {
            ConnectedEP = remoteEP;
            Client.SendTimeout = Timeout;
            Client.ReceiveTimeout = Timeout;
            Client.SendBufferSize = 1024;
            Client.ReceiveBufferSize = 1024;

            // connect asynchronously with timeout
            Task task = Client.ConnectAsync(remoteEP.Address, remoteEP.Port);
            Task<Task> completedTask = Task.WhenAny(task, Task.Delay(this.Timeout));
            // Blocks until the connect finishes or the delay elapses, whichever comes first.
            completedTask.Wait();

            if (task != completedTask.Result)
            {
                Client.Close();
                Client = new TcpClient();
                throw new TimeoutException();
            }

            // 接続に失敗した場合は作り直して、その例外をそのまま投げる
            if (task.IsFaulted)
            {
                Client.Close();
                Client = new TcpClient();
            }
            // Returns on success. Otherwise it rethrows the connect exception itself rather than
            // an AggregateException.
            task.GetAwaiter().GetResult();
        }

        public OppdResponse TransceiveTo(IPEndPoint remoteEP, byte[] buffer)
        {
            try
            {
                // The first two checks short-circuit before ConnectedEP is read, and ConnectedEP
                // is null until a first connect.
                if((Client.Client == null) || 
                    !Client.Connected ||
                    (remoteEP.Address.ToString() != ConnectedEP.Address.ToString()) || 
                    (remoteEP.Port != ConnectedEP.Port))
                {
                    // An open connection to another endpoint is closed, and the TcpClient is
                    // replaced because a closed client cannot connect again.
                    if (Client.Client != null && Client.Connected)
                    {
                        ConnectedEP = null;
                        Client.Close();
                        Client = new TcpClient();
                    }
                    Connect(remoteEP);
                }

                NetworkStream ns = Client.GetStream();
                // For example, a 4-byte payload becomes 6 bytes: the 0x41, 0x00 prefix, then the
                // payload.
                byte[] sendBuffer = new byte[buffer.Length + 2];

                // 0x041 means sending to slave
                // 0x00 means slave ID
                sendBuffer[0] = 0x41;
                sendBuffer[1] = 0x00;

                Buffer.BlockCopy(buffer, 0, sendBuffer, 2, buffer.Length);

                ns.Write(sendBuffer, 0, sendBuffer.Length);

                int bytes = ns.Read(RecvBuffer, 0, RecvBuffer.Length);

                // 応答が分割されて届く場合は、ヘッダーの長さ分が揃うまで読む
                while (bytes < 6 || bytes < ((RecvBuffer[4] << 8) | RecvBuffer[5]) + 6)
                {
                    int read = ns.Read(RecvBuffer, bytes, RecvBuffer.Length - bytes);
                    if (read == 0)
                        break;
                    bytes += read;
                }
                // Copies the reply out because RecvBuffer is overwritten by the next call.
                byte[] buf = new byte[bytes];
                Buffer.BlockCopy(RecvBuffer, 0, buf, 0, bytes);

                OppdResponse oppdRsp = new OppdResponse(remoteEP, sendBuffer, buf, SocketError.Success);
                return oppdRsp;
            }
            catch (Exception e)
            {
                // A connected socket is dropped and replaced, so the next call reconnects.
                if (Client.Connected)
                {
                    ConnectedEP = null;
                    Client.Close();
                    Client = new TcpClient();
                }
                throw e;
            }
        }

        /// <summary>
        /// Contacts the endpoints one after another, in list order. The first exception stops the
        /// loop, and the responses gathered so far are lost.
        /// </summary>
        public List<OppdResponse> TransceiveTo(List<IPEndPoint> remoteEPs, byte[] buffer)
        {
            List<OppdResponse> recvList = new List<OppdResponse>(remoteEPs.Count);

            foreach (IPEndPoint ep in remoteEPs)
            {
                OppdResponse rsp = TransceiveTo(ep, buffer);
                recvList.Add(rsp);
            }

            return recvList;
        }
    }
}
