/*
 * Payment state: whether it is enabled, the current balance, application and per-hour URL prices,
 * and currency formatting with or without the symbol.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface ISiteCash
    {
        bool Enabled { get; }

        bool MustPayForApplications { get; }

        decimal CurrentBalance { get; }

        decimal ApplicationPrice { get; }

        ICurrencyFormatter CurrencyFormatter { get; }

        decimal GetPricePerHourForURL(string url);

        string Format(decimal currency, bool includeSymbol);
    }

    public interface ICurrencyFormatter
    {
        string CurrencySymbol { get; }

        int SymPlacement { get; }
    }
}
