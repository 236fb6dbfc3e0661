using System;
using System.Net.Sockets;

namespace DTU_Center
{
    /// <summary>
    /// Per-connection state; RTindex stays -1 until the device identifies itself.
    /// </summary>
    public class AsyncClient
    {
        public byte[] socketBuffer = new byte[1460];
        public Socket Sock;
        public int codec_type;
        public int RTindex;
        public int iRecvLen;    //bytes of an unfinished packet at the start of socketBuffer
        private DateTime tmStart;
        private const uint Max_Init_Time = 5;


        public AsyncClient(Socket s)
        {
            Sock = s;
            RTindex = -1;
            tmStart = DateTime.Now;
        }

        public bool isTimeout()
        {
            // Only connections still without an RTindex (-1 from the constructor) can time out,
            // once more than five seconds have passed since construction.
            if(RTindex <0 && Sock.Connected )
            {
                if (DateTime.Now.Subtract(tmStart).TotalSeconds > Max_Init_Time)
                    return true;
            }
            return false;
        }
    }
}
