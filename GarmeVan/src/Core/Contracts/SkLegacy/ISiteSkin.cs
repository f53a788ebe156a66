/*
 * Gets or sets whether the skin's taskbar is visible.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface ISiteSkin
    {
        bool TaskbarVisible { get; set; }
    }
}
