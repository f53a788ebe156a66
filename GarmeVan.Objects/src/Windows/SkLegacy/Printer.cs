/*
 * Converts the core printer list and single-printer lookups into PrinterInfo records that carry
 * only a price, cast to float, and a charge flag. A null list gives an empty array, null entries
 * are dropped, and a failed lookup returns null.
 */
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;
using System.Linq;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class PrinterInfo : IPrinterInfo
    {
        public float price { get; set; }

        public bool chargeForPrinting { get; set; }
    }

    public class Printer : IPrinter
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IPrinter printer;
        private Core.Contracts.IEventHub eventHub;

        public Printer(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IPrinter printer, Core.Contracts.IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.printer = printer;
        }

        public IPrinterInfo[] getPrinters()
        {
            var printers = printer.Printers;
            if (printers == null)
                return new IPrinterInfo[0];

            // Printer names are not carried over: two core printers priced 0.5 and 1 become two
            // records holding only 0.5f and 1f plus their charge flags, in the core list's order.
            return printers.Where(p => p != null).Select(p => (IPrinterInfo)new PrinterInfo() { price = (float)p.Price, chargeForPrinting = p.ChargeForPrinting }).ToArray();
        }

        public IPrinterInfo findPrinter(string printerName)
        {
            var p = printer.FindPrinter(printerName);
            if (p == null)
                return null;
            return new PrinterInfo() { price = (float)p.Price, chargeForPrinting = p.ChargeForPrinting };
        }

        public string getDefaultPrinterName()
        {
            return printer.DefaultPrinterName;
        }

        public int getManagedPrinterCount()
        {
            return printer.ManagedPrinterCount;
        }
    }
}
