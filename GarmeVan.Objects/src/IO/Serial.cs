/*
 * Keeps named serial ports, resolved through the Unity container, and forwards data they receive
 * to a script callback registered per port name. openPort must come first for a name, because
 * sendBytes, sendString and closePort index ports directly and throw KeyNotFoundException for an
 * unknown name. Callback IDs live in a separate map, so onDataReceived may be called before or
 * after opening. Data that arrives with no registered callback is dropped.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.IO
{
    public class Serial : ISerial
    {
        private IObjectModel objectModel;
        private IUnityContainer container;
        private IDispatcher dispatcher;

        /// <summary>
        /// Maps a port name to its callback ID. Setting it again replaces the ID, and closePort
        /// leaves the entry in place.
        /// </summary>
        private Dictionary<string, int> callbacks = new Dictionary<string, int>();
        private Dictionary<string, ISerialPort> ports = new Dictionary<string, ISerialPort>();

        public Serial(IUnityContainer container, IObjectModel objectModel, IDispatcher dispatcher)
        {
            this.container = container;
            this.objectModel = objectModel;
            this.dispatcher = dispatcher;
        }

        public bool openPort(string portName, int baudRate, string parity, int dataBits, string stopBits)
        {
            var port = container.Resolve<GarmeVan.Core.Contracts.ISerialPort>();
            // Parity and stop bits arrive as enum member names such as "None" or "One". An unknown
            // name makes Enum.Parse throw before OpenPort is called.
            global::System.IO.Ports.Parity p = (global::System.IO.Ports.Parity)Enum.Parse(typeof(global::System.IO.Ports.Parity), parity);
            global::System.IO.Ports.StopBits s = (global::System.IO.Ports.StopBits)Enum.Parse(typeof(global::System.IO.Ports.StopBits), stopBits);
            port.OpenPort(portName, baudRate, p, dataBits, s);

            // The handler looks up callbacks on every delivery, so a callback registered after
            // opening still receives data.
            port.OnDataReceived += data =>
            {
                if (callbacks.ContainsKey(portName))
                {
                    int callbackId = callbacks[portName];
                    this.objectModel.InvokeCallback(callbackId, data);
                }
            };

            // A name already present in ports makes Add throw ArgumentException.
            ports.Add(portName, port);
            return true;
        }

        public void sendBytes(string portName, byte[] data)
        {
            ports[portName].SendBytes(data);
        }

        public void sendString(string portName, string data)
        {
            ports[portName].SendString(data);
        }

        public void closePort(string portName)
        {
            ports[portName].ClosePort();
            ports.Remove(portName);
        }

        public void onDataReceived(string portName, int callbackId)
        {
            callbacks[portName] = callbackId;
        }
    }
}
