/*
 * Surf time budget: enabled flag, remaining time and percentage, and a payment info dialog for a
 * URL or frame.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface ISurfTime
    {
        bool Enabled { get; }

        TimeSpan RemainingSurfTime { get; }

        float RemainingSurfTimePercentage { get; }

        void ShowPaymentInfoDialog(string url, bool isFrame);
    }
}
