/*
 * Schedules a delegate through BeginInvoke; the call returns void, so no result comes back.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public interface IDispatcher
    {
        void BeginInvoke(Delegate method);
    }
}
