using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.webViewProcess")]
    public interface IWebViewProcess
    {
        int start(string startupHtmlPage, bool showInTaskBar, int width, int height, int top, int left);
        void terminate(int id);
    }
}
