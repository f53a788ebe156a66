/*
 * Wraps one System.IO.Ports.SerialPort. OpenPort builds and opens it, the Send methods write to it
 * and ClosePort closes it, so OpenPort must come first.
 */
using System;
using System.IO.Ports;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>One serial port; received data arrives as text.</summary>
    public class SerialPort : ISerialPort
    {
        private System.IO.Ports.SerialPort port;

        public event Action<string> OnDataReceived;

        public void OpenPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            port = new System.IO.Ports.SerialPort(portName, baudRate, parity, dataBits, stopBits);
            // DataReceived fires on a secondary thread, so OnDataReceived handlers run there.
            // ReadExisting hands over the buffered bytes, decoded with the port's Encoding.
            port.DataReceived += (sender, e) => OnDataReceived?.Invoke(port.ReadExisting());
            port.Open();
        }

        public void SendBytes(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        public void SendString(string data)
        {
            port.Write(data);
        }

        public void ClosePort()
        {
            port.Close();
        }
    }
}
