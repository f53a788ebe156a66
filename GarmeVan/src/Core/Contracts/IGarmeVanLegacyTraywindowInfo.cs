/*
 * Reports the legacy tray window's height and whether it is visible.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IGarmeVanLegacyTraywindowInfo
    {
        long Height { get; }

        bool Visible { get; }
    }
}
