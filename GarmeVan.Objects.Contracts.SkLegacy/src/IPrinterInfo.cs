/*
 * Describes a printer's price per print and whether printing is charged.
 */
namespace GarmeVan.Objects.Contracts.SkLegacy
{
    public interface IPrinterInfo
    {
        float price { get; set; }
        bool chargeForPrinting { get; set; }
    }
}
