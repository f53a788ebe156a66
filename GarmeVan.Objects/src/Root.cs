/*
 * Performs a blocking request and response with the root app over the console. A message is
 * written to standard output, and the next line read by the process input handler is returned as
 * the reply.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using System;
using System.Threading;

namespace GarmeVan.Objects
{
    public class Root : IRoot
    {
        private IProcessInputHandler processInputHandler;
        private String currentLineRead;
        private ManualResetEvent inputReceived = new ManualResetEvent(false);

        public Root(IProcessInputHandler processInputHandler)
        {
            this.processInputHandler = processInputHandler;
            processInputHandler.InputLineRead += line =>
            {
                this.currentLineRead = line;
                this.inputReceived.Set();
                return false;
            };
        }

        public string sendMessage(string message)
        {
            // Reset before writing, so a line that arrived earlier cannot satisfy this wait.
            this.inputReceived.Reset();

            Console.WriteLine(message);


            if (!this.inputReceived.WaitOne())
            {
                throw new Exception("Timeout while waiting for Response from root app.");
            }

            return currentLineRead;
        }
    }
}
