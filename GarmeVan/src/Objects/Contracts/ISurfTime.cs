using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.surfTime")]
    public interface ISurfTime
    {
        float remainingSeconds();
        float remainingPercentage();
        bool isEnabled();
        void showPaymentInfoDialog(string url, bool isFrame);
    }
}
