// Stand-in for a heating/clock controller on a serial line (and, with --front, for the dial-up
// or IP modem in front of it), for SOLDERIA's tests on Linux.
//
//   mono Controller.exe --port <pty path> --config <file> [--state <file>]
//                       [--front direct|dialup|ipmodem] [--tcp-listen <port>]
//
// --port may be left out when --tcp-listen is given (TCP only).
using System;
using System.Globalization;
using System.Threading;

namespace Controller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string port = null;
            string config = null;
            string statePath = null;
            string front = "direct";
            int tcpPort = 0;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        port = value;
                        i++;
                        break;
                    case "--config":
                        config = value;
                        i++;
                        break;
                    case "--state":
                        statePath = value;
                        i++;
                        break;
                    case "--front":
                        front = value;
                        i++;
                        break;
                    case "--tcp-listen":
                        tcpPort = int.Parse(value ?? "0", CultureInfo.InvariantCulture);
                        i++;
                        break;
                    default:
                        return Usage("unknown argument " + args[i]);
                }
            }

            FrontKind kind;
            switch (front)
            {
                case "direct":
                    kind = FrontKind.Direct;
                    break;
                case "dialup":
                    kind = FrontKind.Dialup;
                    break;
                case "ipmodem":
                    kind = FrontKind.IpModem;
                    break;
                default:
                    return Usage("unknown front " + front);
            }
            if (config == null || (port == null && tcpPort == 0))
            {
                return Usage("--config and --port (or --tcp-listen) are required");
            }

            ControllerState state = new ControllerState();
            state.Load(config);
            state.StatePath = statePath;
            state.Save();
            ControllerLogic logic = new ControllerLogic(state);

            if (tcpPort != 0)
            {
                new TcpFront(tcpPort, logic).Start();
            }
            if (port != null)
            {
                new SerialFront(port, kind, logic).Run();
                return 1;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int Usage(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine("usage: Controller.exe --port <pty> --config <file> [--state <file>] "
                + "[--front direct|dialup|ipmodem] [--tcp-listen <port>]");
            return 2;
        }
    }
}
