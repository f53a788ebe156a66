/*
 * Common layout of the page's alert, confirm and prompt dialogs: title with the page origin, the
 * message, an optional input box, the suppress check box and OK (plus Cancel). Enter accepts,
 * Escape cancels.
 */
using GarmeVan.Core.Contracts;
using System.Drawing;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class JavaScriptDialog : BaseDialog
    {
        /// <summary>
        /// Set only when hasInput is true. Of the subclasses, only PromptDialog passes true, and
        /// only it reads the box.
        /// </summary>
        protected TextBox inputTextBox;

        protected JavaScriptDialog(IStringTable stringTable, string titleId, string origin, string message, bool hasCancel, bool hasInput, string defaultText = "")
        {
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            // The label is named so it can be found after translation. It has no text yet, so
            // Translate skips it.
            layout.Controls.Add(new Label { Name = "messageLabel", AutoSize = true, MaximumSize = new Size(400, 0) });
            if (hasInput)
            {
                inputTextBox = new TextBox { Name = "inputTextBox", Width = 380 };
                layout.Controls.Add(inputTextBox);
            }
            // Assigning the base class's suppressCheckBox makes CanDisplayDialogs follow whether
            // this box is checked.
            suppressCheckBox = new CheckBox { Name = "suppressCheckBox", AutoSize = true, Text = "JavaScriptDialog.Suppress" };
            layout.Controls.Add(suppressCheckBox);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Width = 380 };
            // Cancel is always created so CancelButton can refer to it. It is only made invisible
            // when hasCancel is false, as for alerts.
            var cancelButton = new Button { Name = "cancelButton", Text = "JavaScriptDialog.Cancel", DialogResult = DialogResult.Cancel, Visible = hasCancel };
            var okButton = new Button { Name = "okButton", Text = "JavaScriptDialog.Ok", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            AcceptButton = okButton;
            CancelButton = cancelButton;
            // The title id becomes, after translation, a format string that takes the origin as
            // {0}.
            Text = titleId;

            // The message and the origin are page text, not string ids: they are set after translation.
            ControlTranslator.Translate(stringTable, this);
            layout.Controls["messageLabel"].Text = message;
            Text = string.Format(Text, origin);
            if (hasInput)
            {
                // A null defaultText leaves the box empty instead of failing.
                inputTextBox.Text = defaultText ?? "";
            }
        }
    }

    public class AlertDialog : JavaScriptDialog
    {
        /// <summary>
        /// An alert has only OK and no input box.
        /// </summary>
        public AlertDialog(IStringTable stringTable, string origin, string message)
            : base(stringTable, "AlertDialog.Title", origin, message, false, false)
        {
        }
    }

    public class ConfirmDialog : JavaScriptDialog
    {
        /// <summary>
        /// A confirm has OK and Cancel but no input box; the caller tells them apart by
        /// DialogResult.
        /// </summary>
        public ConfirmDialog(IStringTable stringTable, string origin, string message)
            : base(stringTable, "ConfirmDialog.Title", origin, message, true, false)
        {
        }
    }

    public class PromptDialog : JavaScriptDialog
    {
        /// <summary>
        /// A prompt has OK, Cancel and an input box filled with defaultText.
        /// </summary>
        public PromptDialog(IStringTable stringTable, string origin, string message, string defaultText)
            : base(stringTable, "PromptDialog.Title", origin, message, true, true, defaultText)
        {
        }

        /// <summary>
        /// Reads the box when called, so it gives what the user typed when read after the dialog
        /// closes.
        /// </summary>
        public string UserInput => inputTextBox.Text;
    }
}
