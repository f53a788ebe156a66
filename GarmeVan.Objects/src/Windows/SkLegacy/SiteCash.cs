/*
 * Exposes the core cash service to the object model. Each getter reads the service at call time,
 * and the class stores no amounts itself. Amounts are cast to float for callers, and format casts
 * the float back to decimal before the service formats it. CurrencyFormatter only carries a copy
 * of the service formatter's symbol and placement.
 */
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class CurrencyFormatter : ICurrencyFormatter
    {
        public string currencySymbol { get; set; }

        public int symPlacement { get; set; }
    }

    public class SiteCash : Contracts.SkLegacy.ISiteCash
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.ISiteCash siteCash;
        private Core.Contracts.IEventHub eventHub;

        public SiteCash(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.ISiteCash siteCash, Core.Contracts.IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.siteCash = siteCash;
        }

        public bool isEnabled()
        {
            return siteCash.Enabled;
        }

        public float getCurrentBalance()
        {

            return (float)siteCash.CurrentBalance;
        }

        public float getPricePerHourForURL(string url)
        {

            return (float)siteCash.GetPricePerHourForURL(url);
        }

        public float getApplicationPrice()
        {

            return (float)siteCash.ApplicationPrice;
        }

        public bool mustPayForApplications()
        {
            return siteCash.MustPayForApplications;
        }

        public ICurrencyFormatter getCurrencyFormatter()
        {
            var currencyFormatter = siteCash.CurrencyFormatter;

            // A missing formatter reaches the caller as null, not as an empty CurrencyFormatter.
            if (currencyFormatter == null)
                return null;

            // A new copy is made on each call, so setting its properties does not change the
            // service's formatter.
            return new CurrencyFormatter() { currencySymbol = currencyFormatter.CurrencySymbol, symPlacement = currencyFormatter.SymPlacement };
        }

        public string format(float currency, bool includeSymbol)
        {
            // includeSymbol is passed unchanged; only the amount's type is converted.
            return siteCash.Format((decimal)currency, includeSymbol);
        }
    }
}
