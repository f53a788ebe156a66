/*
 * Line-based debug output; WebViewAppModule writes the CefApp exit code through it.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IDebugConsoleOutput
    {
        void WriteLine(string text);
    }
}
