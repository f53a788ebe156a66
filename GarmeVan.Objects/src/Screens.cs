/*
 * Reads the monitors that Windows Forms reports and copies each one's bounds and primary flag into
 * a private read-only IScreen implementation. Callers of IScreens get these plain value objects
 * rather than the Windows Forms screen objects.
 */
using GarmeVan.Objects.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GarmeVan.Objects
{
    public class Screens : IScreens
    {
        /// <summary>
        /// The values are fixed at construction and nothing changes them afterwards, so an instance
        /// shows the display layout at the time GetScreens ran.
        /// </summary>
        private class Screen : IScreen
        {
            private int _height;
            private int _width;
            private int _top;
            private int _left;
            private bool _isPrimary;

            public int top
            {
                get
                {
                    return _top;
                }
            }
            public int left
            {
                get
                {
                    return _left;
                }
            }
            public int height
            {
                get
                {
                    return _height;
                }
            }
            public bool isPrimary
            {
                get
                {
                    return _isPrimary;
                }
            }
            public int width
            {
                get
                {
                    return _width;
                }
            }
            /// <summary>
            /// The parameter order is top, left, width, height, which differs from the field order,
            /// so callers must pass the values positionally in this order.
            /// </summary>
            public Screen(int top, int left, int width, int height, bool isPrimary)
            {
                _height = height;
                _width = width;
                _top = top;
                _left = left;
                _isPrimary = isPrimary;
            }
        }

        public Screens()
        {
        }

        /// <summary>
        /// Each call queries the system again and returns a new array in the order AllScreens
        /// gives. Bounds are in virtual-screen pixels, so top or left can be negative for a monitor
        /// placed above or left of the primary.
        /// </summary>
        public IScreen[] GetScreens()
        {
            var screens = new List<Screen>();
            // The global:: prefix is needed because the nested Screen class would otherwise hide
            // the Windows Forms Screen type here.
            foreach (var screen in global::System.Windows.Forms.Screen.AllScreens)
            {
                var rectangle = screen.Bounds;
                screens.Add(new Screen(rectangle.Top, rectangle.Left, rectangle.Width, rectangle.Height,screen.Primary));
            }

            return screens.ToArray();
        }
    }
}
