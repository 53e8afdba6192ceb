using SOLDERIA.Enums;

namespace SOLDERIA.Communication
{
    /// <summary>
    /// Wraps the framework serial port for the Communication class: reports arriving data while
    /// no read is running, and turns read timeouts into Communication.ReadError.
    /// </summary>
    public class SerialPort
    {
        /// <summary>
        /// Milliseconds a single byte read waits before it gives up.
        /// </summary>
        public const int ReadTimeout = 500;

        public delegate void DataReadyDelegate();

        /// <summary>
        /// Raised when bytes arrive and no frame is being read.
        /// </summary>
        public event DataReadyDelegate DataReady;

        /// <summary>
        /// Set by Communication while it reads a frame.
        /// </summary>
        public bool _readingInProgress;

        public System.IO.Ports.SerialPort Port { get; set; }

        public TransmissionTypesEnum CurrentTransmissionType { get; set; }

        /// <summary>
        /// Hooks the port's data event and sets the read timeout; the port is opened later by
        /// Communication.OpenPort.
        /// </summary>
        public void Start()
        {
            Port.ReadTimeout = ReadTimeout;
            Port.DataReceived += Port_DataReceived;
        }

        private void Port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (!_readingInProgress)
            {
                DataReady?.Invoke();
            }
        }

        /// <summary>
        /// The next byte, or Communication.ReadError when none comes within the read timeout or
        /// the port fails.
        /// </summary>
        public int ReadByte()
        {
            try
            {
                return Port.ReadByte();
            }
            catch
            {
                return Communication.ReadError;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return Port.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Port.Write(buffer, offset, count);
        }
    }
}
