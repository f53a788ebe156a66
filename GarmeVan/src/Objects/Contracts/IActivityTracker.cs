/*
 * RPC interface system.activityTracker: reports whether the user is active, sets the idle timeout,
 * and registers or unregisters active and idle listeners by callback id.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.activityTracker")]
    public interface IActivityTracker
    {
        bool isUserActive();
        void registerUserActiveListener(int callbackId);
        void registerUserIdleListener(int callbackId);
        void unregisterUserActiveListener(int callbackId);
        void unregisterUserIdleListener(int callbackId);
        void setIdleTimeout(ulong idleTimeout);
    }
}
