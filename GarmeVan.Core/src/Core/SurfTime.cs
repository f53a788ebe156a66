/*
 * Reads the host's surf time billing values on every access and passes the payment dialog request
 * to the host; nothing is kept here.
 */
using System;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>Paid surfing time, the host's billing.</summary>
    public class SurfTime : ISurfTime
    {
        private readonly IGarmeVanLegacy legacy;

        public SurfTime(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public bool Enabled
        {
            get { return legacy.Ask(o => (bool)o.SurfTime.Enabled, false); }
        }

        public TimeSpan RemainingSurfTime
        {
            // TimeSpan.Zero is Ask's alternative value here, and the percentage below uses 0f.
            get { return legacy.Ask(o => (TimeSpan)o.SurfTime.RemainingSurfTime, TimeSpan.Zero); }
        }

        public float RemainingSurfTimePercentage
        {
            get { return legacy.Ask(o => (float)o.SurfTime.RemainingSurfTimePercentage, 0f); }
        }

        public void ShowPaymentInfoDialog(string url, bool isFrame)
        {
            legacy.Tell(o => o.SurfTime.ShowPaymentInfoDialog(url, isFrame));
        }
    }
}
