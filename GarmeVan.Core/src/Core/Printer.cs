/*
 * Lists the machine's installed printers through System.Drawing.Printing and gives each one the
 * same PrinterInfo, with a price of zero and no charge. Callers therefore see printers but no
 * billing.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The machine's printers; none is managed (charged) here.</summary>
    public class Printer : IPrinter
    {
        private class PrinterInfo : IPrinterInfo
        {
            public decimal Price
            {
                get { return 0; }
            }

            public bool ChargeForPrinting
            {
                get { return false; }
            }
        }

        public IEnumerable<IPrinterInfo> Printers
        {
            // Builds one PrinterInfo per installed printer name, but the name itself isn't kept.
            // ToList takes a snapshot at the time of the call.
            get { return PrinterSettings.InstalledPrinters.Cast<string>().Select(name => (IPrinterInfo)new PrinterInfo()).ToList(); }
        }

        public string DefaultPrinterName
        {
            get { return new PrinterSettings().PrinterName; }
        }

        public int ManagedPrinterCount
        {
            get { return 0; }
        }

        public IPrinterInfo FindPrinter(string printerName)
        {
            // The name must match exactly and case-sensitively, and an unknown name gives null.
            return PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName) ? new PrinterInfo() : null;
        }
    }
}
