/*
 * Supplies an IView implementation that adds no members of its own.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    public class View : IView
    {
    }
}
