/*
 * Shows a DialogType dialog, optionally with a parent, a suppressible flag and JSON properties.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core.Contracts
{
    public interface ISystemDialogs
    {
        void DisplayDialog(DialogType type, object parent = null, bool suppressable = false, JObject properties = null);
    }
}
