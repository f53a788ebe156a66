/*
 * Base of the web view's dialogs. ShowAsChild shows the dialog modally over the given window handle
 * and blocks the calling thread until it is closed. ClosedOrCanceled fires once when it closes, by a
 * button, by Escape or by Close() from a cancel request; handlers read DialogResult. The optional
 * suppress check box ("no more dialogs from this page") sets CanDisplayDialogs.
 */
using System;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class BaseDialog : Form
    {
        protected CheckBox suppressCheckBox;

        public event FormClosedEventHandler ClosedOrCanceled;

        public bool CanDisplayDialogs => suppressCheckBox == null || !suppressCheckBox.Checked;

        public BaseDialog()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowIcon = false;
            TopMost = true;
        }

        public void ShowAsChild(IntPtr parent, bool parentCenter = false)
        {
            if (parentCenter)
            {
                StartPosition = FormStartPosition.CenterParent;
            }
            ShowDialog(new WindowWrapper(parent));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            ClosedOrCanceled?.Invoke(this, e);
        }
    }
}
