/*
 * IDispatcher on a thread of its own that runs queued work one item at a time, in order.
 * BeginInvoke queues and returns at once. A plain queue rather than a WPF Dispatcher: under Mono
 * Dispatcher.BeginInvoke(Delegate) is not implemented and Dispatcher.Run may pump on only one
 * thread per process (the web view environment already uses it).
 */
using GarmeVan.Core.Contracts;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace GarmeVan.Core
{
    public class WorkDispatcher : IDispatcher
    {
        private readonly BlockingCollection<Delegate> queue = new BlockingCollection<Delegate>();

        public WorkDispatcher()
        {
            var thread = new Thread(() =>
            {
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        work.DynamicInvoke();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("SKNG: Dispatched work failed: " + e);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void BeginInvoke(Delegate method)
        {
            queue.Add(method);
        }
    }
}
