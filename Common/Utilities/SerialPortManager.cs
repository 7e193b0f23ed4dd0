/*
 * The machine's serial ports and their reservations. PortList is read from the machine unless the
 * program sets it; a reserved port name cannot be reserved again until it is released.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Utilities
{
    public static class SerialPortManager
    {
        private static readonly HashSet<string> Reserved = new HashSet<string>();
        private static string[] _portList;

        public static string[] PortList
        {
            get => _portList ?? SerialPort.GetPortNames();
            set => _portList = value;
        }

        public static bool ReservePort(string portName)
        {
            lock (Reserved)
                return Reserved.Add(portName);
        }

        public static void ReleasePort(string portName)
        {
            lock (Reserved)
                Reserved.Remove(portName);
        }
    }
}
