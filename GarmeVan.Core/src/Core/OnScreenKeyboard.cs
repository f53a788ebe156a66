/*
 * Wraps the host's on-screen keyboard, which is reached through legacy as a dynamic object. The
 * constructor hooks the host's four keyboard events once and re-raises them as this class's
 * events. Each property reads or writes the host value on every access through Ask or Tell.
 * Nothing is cached here, so two reads in a row may differ.
 */
using System;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's on-screen keyboard.</summary>
    public class OnScreenKeyboard : IOnScreenKeyboard
    {
        private readonly IGarmeVanLegacy legacy;

        public event Action FullKeyboard;
        public event Action SmallKeyboard;
        public event Action<Rect> NewLayout;
        public event Action<bool> VisibilityChange;

        public OnScreenKeyboard(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
            // Each lambda is wrapped in an explicit delegate type because a lambda can't be added
            // to an event of a dynamic object. Each forwarder reads its event when the host fires,
            // so subscribers that join later are still notified.
            legacy.Tell(o =>
            {
                o.OnScreenKeyboard.FullKeyboard += new Action(() => FullKeyboard?.Invoke());
                o.OnScreenKeyboard.SmallKeyboard += new Action(() => SmallKeyboard?.Invoke());
                o.OnScreenKeyboard.VisibilityChange += new Action<bool>(visible => VisibilityChange?.Invoke(visible));
                // The host passes four ints and they become one Rect. For example, (0, 600, 1024,
                // 768) gives Left 0, Top 600, Right 1024 and Bottom 768.
                o.OnScreenKeyboard.NewLayout += new Action<int, int, int, int>((left, top, right, bottom) =>
                    NewLayout?.Invoke(new Rect { Left = left, Top = top, Right = right, Bottom = bottom }));
            });
        }

        public bool Visible
        {
            get { return legacy.Ask(o => (bool)o.OnScreenKeyboard.Visible, false); }
            set { legacy.Tell(o => o.OnScreenKeyboard.Visible = value); }
        }

        public bool IsKeyboardFull
        {
            get { return legacy.Ask(o => (bool)o.OnScreenKeyboard.Full, false); }
            set { legacy.Tell(o => o.OnScreenKeyboard.Full = value); }
        }

        public bool IsKeyboardDocked
        {
            get { return legacy.Ask(o => (bool)o.OnScreenKeyboard.Docked, false); }
        }

        public Rect KeyboardRect
        {
            get
            {
                // Each side is cast from dynamic to int, and new Rect() is handed to Ask as the
                // alternative value.
                return legacy.Ask(o => new Rect
                {
                    Left = (int)o.OnScreenKeyboard.Left,
                    Top = (int)o.OnScreenKeyboard.Top,
                    Right = (int)o.OnScreenKeyboard.Right,
                    Bottom = (int)o.OnScreenKeyboard.Bottom
                }, new Rect());
            }
        }

        public void SetUrlForWindow(IntPtr windowHandle, string url)
        {
            legacy.Tell(o => o.OnScreenKeyboard.SetUrlForWindow(windowHandle, url));
        }
    }
}
