/*
 * Describes a currency symbol and an integer value for where the symbol is placed.
 */
namespace GarmeVan.Objects.Contracts.SkLegacy
{
    public interface ICurrencyFormatter
    {
        string currencySymbol { get; set; }
        int symPlacement { get; set; }
    }
}
