/*
 * Serial port: open it with System.IO.Ports settings, send bytes or strings, receive strings
 * through OnDataReceived, then ClosePort.
 */
using System;
using System.IO.Ports;

namespace GarmeVan.Core.Contracts
{
    public interface ISerialPort
    {
        event Action<string> OnDataReceived;

        void OpenPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits);

        void SendBytes(byte[] data);

        void SendString(string data);

        void ClosePort();
    }
}
