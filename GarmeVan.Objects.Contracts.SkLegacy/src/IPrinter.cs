/*
 * Declares the RPC interface for listing printers, finding one by name, and reading the default
 * printer name and the managed printer count.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.printer")]
    public interface IPrinter
    {
        IPrinterInfo[] getPrinters();
        IPrinterInfo findPrinter(string printerName);
        string getDefaultPrinterName();
        int getManagedPrinterCount();
    }
}
