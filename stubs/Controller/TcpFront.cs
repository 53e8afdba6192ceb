// Stand-in for the controller as reached over TCP (what the IP modem connects to): serves the
// same binary frames on 127.0.0.1:<port>.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Controller
{
    public class TcpFront
    {
        private readonly int port;
        private readonly ControllerLogic logic;
        private TcpListener listener;

        public TcpFront(int port, ControllerLogic logic)
        {
            this.port = port;
            this.logic = logic;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("tcp listening on 127.0.0.1:" + port);
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread serve = new Thread(() => Serve(client));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            string source = "tcp " + client.Client.RemoteEndPoint;
            Console.WriteLine(source + " connected");
            FrameParser parser = new FrameParser();
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                    {
                        break;
                    }
                    foreach (byte[] frame in parser.Feed(buffer, n))
                    {
                        byte[] reply = logic.Handle(frame, source);
                        if (reply != null)
                        {
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(source + " failed: " + ex.Message);
            }
            client.Close();
            Console.WriteLine(source + " closed");
        }
    }
}
