/*
 * Declares a JSON-RPC interface, named by its attribute, whose members all return strings: one
 * takes a caller-supplied name and the others take no arguments.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.urls")]
    public interface IURLs
    {
        string getUrlByName(string name);
        string Applications();
        string BusyAnim();
        string Email();
        string Logout();
        string MediaMail();
        string NavError();
        string Search();
        string SessionStartPage();
        string StartPage();
    }
}
