using System;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's on-screen keyboard; here only its state and change events.</summary>
    public class OnScreenKeyboard : IOnScreenKeyboard
    {
        private bool visible;
        private bool isKeyboardFull;

        public event Action FullKeyboard;
        public event Action SmallKeyboard;
        public event Action<Rect> NewLayout;
        public event Action<bool> VisibilityChange;

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    VisibilityChange?.Invoke(value);
                }
            }
        }

        public bool IsKeyboardFull
        {
            get { return isKeyboardFull; }
            set
            {
                if (isKeyboardFull != value)
                {
                    isKeyboardFull = value;
                    (value ? FullKeyboard : SmallKeyboard)?.Invoke();
                }
            }
        }

        public bool IsKeyboardDocked
        {
            get { return false; }
        }

        public Rect KeyboardRect
        {
            get { return new Rect(); }
        }

        public void SetUrlForWindow(IntPtr windowHandle, string url)
        {
        }
    }
}
