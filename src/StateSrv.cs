/*
 * Groups state for a pair of TCP connections named server and client: each one's TcpClient and
 * NetworkStream, two threads named in and out, a connected flag, isSSL and position. A new
 * instance starts disconnected, with isSSL 0 and position -1.
 */
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace FM220_SDK_service
{
    public class StateSrv
    {
        public NetworkStream SrvStream {get; set;}
        public NetworkStream CltStream { get; set; }
        public TcpClient server { get; set; }
        public TcpClient client { get; set; }
        public bool isConnected { get; set; }
        public Thread inThrd { get; set; }
        public Thread outThrd { get; set; }
        public int isSSL { get; set; }
        public int position { get; set; }

        public StateSrv()
        {
            isConnected = false;
            isSSL = 0;
            position = -1;
        }

    }
}
