/*
 * Declares the RPC interface for the on-screen keyboard. It covers callbacks for full, small,
 * new-layout and visibility changes, plus state queries and setters. It also returns the keyboard
 * rectangle as a LegacyRect and takes a URL notice for one view's keyboard zones.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.onScreenKeyboard")]
    public interface IOnScreenKeyboard
    {
        void onFullKeyboard(int callbackID);
        void onNewLayout(int callbackID);
        void onSmallKeyboard(int callbackID);
        void onVisibilityChange(int callbackID);
        bool isKeyboardVisible();
        bool isKeyboardFull();
        bool isKeyboardDocked();
        void setKeyboardVisible(bool state);
        void setKeyboardFull(bool state);
        LegacyRect keyboardRect();
        void notifyUrlForKeyboardZones(int viewID, string url);
    }
}
