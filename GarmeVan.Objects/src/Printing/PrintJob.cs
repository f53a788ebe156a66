/*
 * Provides an IPrintJob implementation with no members of its own.
 */
using GarmeVan.Objects.Contracts.Printing;

namespace GarmeVan.Objects.Printing
{
    public class PrintJob : IPrintJob
    {
    }
}
