/*
 * Checks user-entered text as an IPv4 address or a port number, and returns false for bad input
 * instead of throwing. The string port check parses the text and then uses the integer range
 * check.
 */
using System;
using System.Linq;

namespace SOLDERIA.Helpers
{
    public static class IPHelper
    {
        public static bool ValidateIPv4(string ipString) {
            byte num;
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out num));
        }

        public static bool ValidatePortNumber(string portString) {
            if (String.IsNullOrEmpty(portString))
            {
                return false;
            }
            int port;
            // Text beyond the int range fails TryParse and returns false instead of overflowing.
            if (!int.TryParse(portString, out port))
            {
                return false;
            }

            return ValidatePortNumber(port);
        }

        /// <summary>
        /// Valid ports are 1 to 65535. Port 0 is rejected.
        /// </summary>
        public static bool ValidatePortNumber(int portNum) {
            if (portNum < 1 || portNum > 65535)
            {
                return false;
            }
            return true;
        }
    }
}
