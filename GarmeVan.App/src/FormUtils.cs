using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GarmeVan.App;

public static class FormUtils
{
    // Normally, Windows Forms uses its own icon, regardless of which resources
    // are compiled into the main executable. However, since the icon is not automatically
    // embedded, Windows Forms stores a default icon instead. Unfortunately, that icon is
    // badly hardcoded, making this workaround necessary.
    public static void SetDefaultIcon()
    {
        Icon icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly()!.Location);
        if (icon is null)
        {
            return;
        }
        (typeof(Form).GetField("defaultIcon", BindingFlags.NonPublic | BindingFlags.Static) ?? typeof(Form).GetField("default_icon", BindingFlags.NonPublic | BindingFlags.Static))!.SetValue(null, icon); // Mono: default_icon
    }
}
