/*
 * System-wide actions: log off, shut down and restart.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ISystem
    {
        void Logoff();

        void Shutdown();

        void Restart();
    }
}
