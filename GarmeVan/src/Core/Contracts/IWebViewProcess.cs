/*
 * Starts a web view from a startup HTML page at a given size and position; Terminate stops it.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IWebViewProcess
    {
        void Start(string startupHtmlPage, bool showInTaskBar, int width, int height, int top, int left);

        void Terminate();
    }
}
