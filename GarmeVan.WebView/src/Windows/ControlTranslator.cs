/*
 * Replaces the Text of a control and of all its child controls, which the designer code sets to
 * string ids, by the string table's text for that id.
 */
using GarmeVan.Core.Contracts;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public static class ControlTranslator
    {
        public static void Translate(IStringTable stringTable, Control control)
        {
            if (!string.IsNullOrEmpty(control.Text))
            {
                control.Text = stringTable.GetString(control.Text) ?? control.Text;
            }
            foreach (Control child in control.Controls)
            {
                Translate(stringTable, child);
            }
        }
    }
}
