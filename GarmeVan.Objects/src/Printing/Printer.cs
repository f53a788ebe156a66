/*
 * Provides an IPrinter implementation with no members of its own.
 */
using GarmeVan.Objects.Contracts.Printing;

namespace GarmeVan.Objects.Printing
{
    public class Printer : IPrinter
    {
    }
}
