/*
 * Owns the legacy host object and a dedicated background STA thread, which creates the object and
 * then runs queued calls one at a time. Callers on other threads queue work with EvalOnCOMThread,
 * which blocks until the call has run and rethrows its exception. EvalOnCOMThreadAsync queues work
 * too, but returns at once and only traces failures. Reading GarmeVanObject waits until creation
 * has been attempted, so it reads null after a failed creation. The Ask and Tell extensions handle
 * the cases with and without a host.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using GarmeVan.Core.Contracts;
using Microsoft.VisualBasic;

namespace GarmeVan.Core
{
    /// <summary>
    /// The legacy kiosk host object, made and called on one STA thread. On Mono CreateObject makes the
    /// class carrying the ProgId from the assemblies next to this one (stubs/LegacyHost).
    /// </summary>
    public class GarmeVanLegacy : IGarmeVanLegacy
    {
        private const string ProgId = "GarmeVan.Application";

        private readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();
        /// <summary>
        /// Set once the creation attempt ends, whether it succeeded or failed, so readers of
        /// GarmeVanObject do not wait after a failed creation.
        /// </summary>
        private readonly ManualResetEventSlim created = new ManualResetEventSlim();
        private readonly Thread comThread;
        private object garmeVanObject;

        public GarmeVanLegacy()
        {
            comThread = new Thread(() =>
            {
                try
                {
                    garmeVanObject = Interaction.CreateObject(ProgId);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SKNG: No legacy host: " + e.Message);
                }
                created.Set();

                // Blocks until calls are queued and runs them in queue order. IsBackground keeps
                // this loop from holding the process open.
                foreach (var call in calls.GetConsumingEnumerable())
                {
                    call();
                }
            });
            comThread.IsBackground = true;
            // The apartment state must be set before Start. The COM object created on this thread
            // is then called from this thread through the queue.
            comThread.SetApartmentState(ApartmentState.STA);
            comThread.Start();
        }

        public bool HasGarmeVanObject
        {
            get { return GarmeVanObject != null; }
        }

        public dynamic GarmeVanObject
        {
            get
            {
                created.Wait();
                return garmeVanObject;
            }
        }

        public T EvalOnCOMThread<T>(Func<T> function, object arg = null)
        {
            // A call made on the COM thread itself runs inline, because queuing it would make the
            // thread wait on its own queue.
            if (Thread.CurrentThread == comThread)
            {
                return function();
            }

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                calls.Add(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }

            if (error != null)
            {
                // Rethrows the exception from the COM thread on the caller's thread and keeps its
                // original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public void EvalOnCOMThreadAsync(Action action)
        {
            calls.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SKNG: Legacy host call failed: " + e);
                }
            });
        }

        public string ExecuteScript(string script)
        {
            return this.Ask(o => (string)o.ExecuteScript(script), null);
        }

        /// <summary>Local pages, and the urls the configuration lists under objectModel.allowedUrls.</summary>
        public bool HasObjectModelAccess(Uri url)
        {
            if (url.IsFile)
            {
                return true;
            }
            var config = new GarmeVanLegacyConfig(this).Config;
            // Without an objectModel.allowedUrls list only file urls get access. The configuration
            // file is read again on each check.
            return GarmeVanLegacyConfig.MatchesAny(config["objectModel"]?["allowedUrls"], url.AbsoluteUri);
        }
    }

    internal static class GarmeVanLegacyExtensions
    {
        /// <summary>Reads from the host object on the COM thread; <paramref name="absent"/> without a host.</summary>
        public static T Ask<T>(this IGarmeVanLegacy legacy, Func<dynamic, T> get, T absent)
        {
            if (!legacy.HasGarmeVanObject)
            {
                return absent;
            }
            // GarmeVanObject is read again inside the queued call, so the host object is used on
            // the COM thread.
            return legacy.EvalOnCOMThread(() => get(legacy.GarmeVanObject));
        }

        /// <summary>Calls the host object on the COM thread; nothing without a host.</summary>
        public static void Tell(this IGarmeVanLegacy legacy, Action<dynamic> call)
        {
            if (legacy.HasGarmeVanObject)
            {
                // Tell goes through the blocking EvalOnCOMThread, so it waits for the call to
                // finish, and exceptions from the host reach the caller.
                legacy.EvalOnCOMThread<object>(() =>
                {
                    call(legacy.GarmeVanObject);
                    return null;
                });
            }
        }
    }
}
