/*
 * The current screen work area as a Rect, with an event when it changes.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IWorkarea
    {
        event Action<Rect> WorkAreaChanged;

        Rect WorkArea { get; }
    }
}
