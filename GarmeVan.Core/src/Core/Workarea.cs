/*
 * Reports the primary screen's working area, which is the part not covered by the taskbar, as a
 * Rect. It raises WorkAreaChanged whenever the system reports a display settings change.
 */
using System;
using System.Windows.Forms;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using Microsoft.Win32;

namespace GarmeVan.Core
{
    /// <summary>The primary screen's work area.</summary>
    public class Workarea : IWorkarea
    {
        public event Action<Rect> WorkAreaChanged;

        public Workarea()
        {
            // WorkArea is read when the event fires, so listeners receive the area as it is after
            // the change.
            SystemEvents.DisplaySettingsChanged += (sender, e) => WorkAreaChanged?.Invoke(WorkArea);
        }

        public Rect WorkArea
        {
            get
            {
                var area = Screen.PrimaryScreen.WorkingArea;
                // Right and Bottom come from the Rectangle's far edges. For example, Left 0 and
                // Width 1920 give Right 1920.
                return new Rect { Left = area.Left, Top = area.Top, Right = area.Right, Bottom = area.Bottom };
            }
        }
    }
}
