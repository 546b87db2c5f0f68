/*
 * Holds one SerialPort and opens or closes it only when its current state differs, so repeated
 * calls do nothing extra.
 */
using System.IO.Ports;

namespace Allebex
{
    public class Connection
    {
        public SerialPort Port { get; set; }

        public void OpenPort()
        {
            if (!Port.IsOpen) Port.Open();
        }

        public void ClosePort()
        {
            if (Port.IsOpen) Port.Close();
        }
    }
}
