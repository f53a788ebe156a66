/*
 * Exposes the legacy surf-time service to script code: the remaining time in seconds and as a
 * percentage, whether surf time is enabled, and the payment info dialog.
 */
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
    public class SurfTime : ISurfTime
    {
        private GarmeVan.Core.Contracts.SkLegacy.ISurfTime surfTime;

        public SurfTime(GarmeVan.Core.Contracts.SkLegacy.ISurfTime surfTime)
        {
            this.surfTime = surfTime;
        }


        public float remainingSeconds()
        {
            // Total seconds narrow from double to float, so very large durations lose precision.
            return (float)this.surfTime.RemainingSurfTime.TotalSeconds;
        }

        public float remainingPercentage()
        {
            return this.surfTime.RemainingSurfTimePercentage;
        }

        public bool isEnabled()
        {
            return this.surfTime.Enabled;
        }

        public void showPaymentInfoDialog(string url, bool isFrame)
        {
            this.surfTime.ShowPaymentInfoDialog(url, isFrame);
        }
    }
}
