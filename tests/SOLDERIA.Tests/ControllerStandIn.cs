using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// Starts the controller stand-in (stubs/Controller) on one end of a socat pseudo-terminal
    /// pair whose other end is a port that the program's own port search finds.
    /// </summary>
    public sealed class ControllerStandIn : IDisposable
    {
        internal const string Config = @"address 1
dp 0 1 94
dp 0 2 5.7
dp 0 5 1
dp 0 350 3
dp 0 351 1
dp 0 389 1
dp 0 100 21.5
dp 0 101 55
readonly 0 101
dp 0 102 3
hidden 0 102
dp 0 103 1
dp 0 110 50
dp 0 201 0
dp 1 512 45.5
refuse 0 999
str 0 300 Boiler room
clock 2026-01-02 03:04:05
clockprog 2 23 1C A8 44 D0 FF FF
holiday 2 12 1A 0C 18 1B 01 06
holiday 4 11 FF 00 00 FF 00 00
refuse 0 16
";

        private readonly Process socat;
        private readonly Process controller;
        private readonly string statePath;
        private readonly string controllerEnd;

        public string PortName { get; }

        public ControllerStandIn() : this(PortPrefix + "40", "direct", Config, null)
        {
        }

        /// <summary>
        /// The program's ends of the stand-ins' lines are PortPrefix followed by a number, under
        /// /dev/ttyUSB unless SOLDERIA_TEST_PORT_PREFIX names another prefix that the port search
        /// lists.
        /// </summary>
        internal static string PortPrefix
        {
            get { return Environment.GetEnvironmentVariable("SOLDERIA_TEST_PORT_PREFIX") ?? "/dev/ttyUSB"; }
        }

        internal ControllerStandIn(string portName, string front, string config, string tcpListen)
        {
            PortName = portName;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller-" + Path.GetFileName(portName));
            Directory.CreateDirectory(dir);
            controllerEnd = Path.Combine(dir, "ctl");
            string configPath = Path.Combine(dir, "config.txt");
            statePath = Path.Combine(dir, "state.txt");
            File.WriteAllText(configPath, config);
            File.Delete(statePath);
            // A link left by a stand-in that was killed would otherwise stay in the port list.
            File.Delete(portName);

            socat = Start("socat", "pty,raw,echo=0,link=" + portName + " pty,raw,echo=0,link=" + controllerEnd);
            // A loaded machine may take a while to start socat and mono.
            WaitFor(() => File.Exists(portName) && File.Exists(controllerEnd));

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
            string args = "--port " + controllerEnd + " --config " + configPath + " --state " + statePath + " --front " + front
                + (tcpListen != null ? " --tcp-listen " + tcpListen : "");
            // Ready once it has opened its end of the line: a modem front answers only from then on.
            bool open = false;
            Action<string> onLine = line => open |= line != null && line.StartsWith("serial " + controllerEnd + " open");
            controller = Type.GetType("Mono.Runtime") != null ? Start("mono", exe + " " + args, onLine) : Start(exe, args, onLine);
            WaitFor(() => open && File.Exists(statePath));
        }

        private static Process Start(string file, string args, Action<string> onLine = null)
        {
            var info = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The stand-ins run without the test host's serial-line library.
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => onLine?.Invoke(e.Data);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Waits up to 30 s for a condition: a loaded machine may be slow to start the stand-in or
        /// to answer.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 30000)
                {
                    throw new TimeoutException("the awaited state did not come in time");
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The stand-in's state file, one entry per line.
        /// </summary>
        public List<string> State()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return File.ReadAllLines(statePath).ToList();
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Writes bytes onto the line as if the controller had sent them.
        /// </summary>
        public void Send(params byte[] data)
        {
            using (var line = new FileStream(controllerEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                line.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// The number the stand-in holds for a data point.
        /// </summary>
        public double Value(int app, int id)
        {
            return double.Parse(Entry("dp", app, id), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text the stand-in holds for a string point.
        /// </summary>
        public string Text(int app, int id)
        {
            return Entry("str", app, id);
        }

        private string Entry(string kind, int app, int id)
        {
            string prefix = kind + " " + app + " " + id + " ";
            return State().Single(l => l.StartsWith(prefix)).Substring(prefix.Length);
        }

        public void Dispose()
        {
            foreach (var process in new[] { controller, socat })
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            File.Delete(PortName);
        }
    }

    [CollectionDefinition("Controller")]
    public class ControllerCollection : ICollectionFixture<ControllerStandIn>
    {
    }
}
