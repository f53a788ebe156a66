/*
 * Relays the core work area to script callers as LegacyRect values. A change event from the core
 * object is converted and passed to every registered callback ID through the object model, while
 * workArea reads the current rect on demand. Dispose detaches the handler and clears the IDs.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class Workarea : IWorkarea, IDisposable
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IWorkarea workAreaObject;
        private IEventHub eventHub;

        private List<Int32> workAreaChanged = new List<int>();

        public Workarea(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IWorkarea workAreaObject, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.workAreaObject = workAreaObject;
            this.workAreaObject.WorkAreaChanged += workAreaObject_WorkAreaChanged;
        }

        void workAreaObject_WorkAreaChanged(Core.Contracts.Rect workArea)
        {
            // Unlike the keyboard layout event, this handler converts the rect carried by the
            // event itself rather than reading WorkArea again.
            var rect = new LegacyRect(workArea);
            objectModel.InvokeCallback(workAreaChanged, true, rect);
        }

        public LegacyRect workArea()
        {
            return new LegacyRect(workAreaObject.WorkArea);
        }

        public void onWorkAreaChanged(Int32 callbackID)
        {
            workAreaChanged.Add(callbackID);
        }

        public void Dispose()
        {
            workAreaObject.WorkAreaChanged -= workAreaObject_WorkAreaChanged;
            workAreaChanged.Clear();
        }
    }
}
