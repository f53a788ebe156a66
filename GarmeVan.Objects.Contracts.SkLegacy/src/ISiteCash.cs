/*
 * Declares the RPC interface for reading balance and prices, such as the hourly price for a URL or
 * the application price. It also formats an amount with or without the currency symbol.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.siteCash")]
    public interface ISiteCash
    {
        bool isEnabled();
        float getCurrentBalance();
        float getPricePerHourForURL(string url);
        float getApplicationPrice();
        bool mustPayForApplications();
        ICurrencyFormatter getCurrencyFormatter();
        string format(float currency, bool includeSymbol);
    }
}
