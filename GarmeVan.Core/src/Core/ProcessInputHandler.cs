/*
 * Reads this process's standard input (Console.In as set when the handler is made) line by line
 * on a background thread and hands every line to every subscribed handler, in subscription order.
 * Exit stops the handing on; the thread ends with the input.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GarmeVan.Core
{
    public class ProcessInputHandler : IProcessInputHandler
    {
        private readonly TextReader input;
        private volatile bool exited;

        public event Func<string, bool> InputLineRead;

        public ProcessInputHandler()
        {
            input = Console.In;
            var reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Start();
        }

        private void ReadInput()
        {
            string line;
            while (!exited && (line = input.ReadLine()) != null)
            {
                var handlers = InputLineRead;
                if (exited || handlers == null)
                {
                    continue;
                }
                foreach (Func<string, bool> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(line);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("SKNG: Handling input line failed: " + e);
                    }
                }
            }
        }

        public void Exit()
        {
            exited = true;
        }
    }
}
