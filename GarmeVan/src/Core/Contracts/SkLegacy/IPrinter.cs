/*
 * Printer listing: all printers, the default name, a managed count and lookup by name; each
 * IPrinterInfo says whether printing is charged and at what price.
 */
using System.Collections.Generic;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IPrinter
    {
        IEnumerable<IPrinterInfo> Printers { get; }

        string DefaultPrinterName { get; }

        int ManagedPrinterCount { get; }

        IPrinterInfo FindPrinter(string printerName);
    }

    public interface IPrinterInfo
    {
        decimal Price { get; }

        bool ChargeForPrinting { get; }
    }
}
