using System;
using System.Text;
using System.Net.Sockets;

namespace DTU_Center {
    /// <summary>
    /// Connects to one fixed endpoint; Start must run before Send, since Sock is only assigned
    /// there.
    /// </summary>
    class ChatClient {
        private Socket Sock;
        private byte[] Data = new byte[1024];

        public void Start() {
            Sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Sock.Connect("192.168.0.100", 8250);
            Sock.BeginReceive(Data, 0, Global.iDataSize, 0, new AsyncCallback(EndRead), null);
        }

        public void EndRead(IAsyncResult I) {
            // Received bytes are discarded; each completed read re-arms the next receive into the
            // same Data buffer, until the server closes the connection or it fails.
            int size = 0;
            try {
                size = Sock.EndReceive(I);
            }
            catch (SocketException) {
            }
            if (size > 0)
                Sock.BeginReceive(Data, 0, Global.iDataSize, 0, new AsyncCallback(EndRead), null);
            else
                Sock.Close();
        }

        public void Send(string msg) {
            byte[] t = Encoding.UTF8.GetBytes(msg);
            // UTF-8 bytes carry no length prefix or delimiter.
            Sock.BeginSend(t, 0, t.Length, 0, new AsyncCallback(EndSend), Sock);
        }
        
        private void EndSend(IAsyncResult Result) {
            Sock.EndSend(Result);
        }
    }
}
