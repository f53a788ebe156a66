/*
 * Exposes the host's billing values by asking the host on each access, and serves as its own
 * currency formatter. Numbers get 0 and strings get "" as Ask's alternative value.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>Paid use of the kiosk, the host's billing.</summary>
    public class SiteCash : ISiteCash, ICurrencyFormatter
    {
        private readonly IGarmeVanLegacy legacy;

        public SiteCash(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public bool Enabled
        {
            get { return legacy.Ask(o => (bool)o.SiteCash.Enabled, false); }
        }

        public bool MustPayForApplications
        {
            get { return legacy.Ask(o => (bool)o.SiteCash.MustPayForApplications, false); }
        }

        public decimal CurrentBalance
        {
            get { return legacy.Ask(o => (decimal)o.SiteCash.CurrentBalance, 0m); }
        }

        public decimal ApplicationPrice
        {
            get { return legacy.Ask(o => (decimal)o.SiteCash.ApplicationPrice, 0m); }
        }

        public ICurrencyFormatter CurrencyFormatter
        {
            // Gives this object only when legacy reports a host object, and null otherwise.
            get { return legacy.HasGarmeVanObject ? this : null; }
        }

        public string CurrencySymbol
        {
            get { return legacy.Ask(o => (string)o.SiteCash.CurrencySymbol, ""); }
        }

        public int SymPlacement
        {
            // Passes the host's placement code on as a raw int.
            get { return legacy.Ask(o => (int)o.SiteCash.SymPlacement, 0); }
        }

        public decimal GetPricePerHourForURL(string url)
        {
            return legacy.Ask(o => (decimal)o.SiteCash.GetPricePerHourForURL(url), 0m);
        }

        public string Format(decimal currency, bool includeSymbol)
        {
            // The alternative is the plain decimal text in the current culture. For example, 12.5m
            // gives "12.5" with no symbol, even when includeSymbol is true.
            return legacy.Ask(o => (string)o.SiteCash.Format(currency, includeSymbol), currency.ToString());
        }
    }
}
