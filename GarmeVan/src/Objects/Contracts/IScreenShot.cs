using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.screenShot")]
    public interface IScreenShot
    {
        void captureScreen(string filePath, JObject settings, int callbackId);
    }
}
