/*
 * On-screen keyboard state: visibility, full or small size, docking and its Rect, with events for
 * each change; SetUrlForWindow ties a URL to a window handle.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IOnScreenKeyboard
    {
        event Action FullKeyboard;

        event Action SmallKeyboard;

        event Action<Rect> NewLayout;

        event Action<bool> VisibilityChange;

        bool Visible { get; set; }

        bool IsKeyboardFull { get; set; }

        bool IsKeyboardDocked { get; }

        Rect KeyboardRect { get; }

        void SetUrlForWindow(IntPtr windowHandle, string url);
    }
}
