/*
 * Plain settable holder for a modem's APN, IP address and port.
 */
namespace SOLDERIA {
    public class NewModemConfig {
        public string APN { set; get; }

        public string IPAddr { set; get; }

        public int Port { set; get; }
    }
}
