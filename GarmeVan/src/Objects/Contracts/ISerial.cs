using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.io.serial")]
    public interface ISerial
    {
        bool openPort(string portName, int baudRate, string parity, int dataBits, string stopBits);
        void sendBytes(string portName, byte[] data);
        void sendString(string portName, string data);
        void closePort(string portName);
        void onDataReceived(string portName, int callbackId);
    }
}
