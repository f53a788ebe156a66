/*
 * Copies a Rect's four edges into public lowercase fields. This is the shape that keyboardRect
 * returns over RPC.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    public class LegacyRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public LegacyRect(Rect rect)
        {
            left = rect.Left;
            top = rect.Top;
            right = rect.Right;
            bottom = rect.Bottom;
        }
    }
}
