/*
 * Asks for the user name and password a server (or proxy) wants for host:port. OK closes with
 * DialogResult.OK, Cancel and Escape with Cancel; the caller reads Username and Password.
 */
using GarmeVan.Core.Contracts;
using System.Drawing;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class AuthDialog : BaseDialog
    {
        private readonly TextBox usernameTextBox = new TextBox { Name = "usernameTextBox", Width = 250 };
        private readonly TextBox passwordTextBox = new TextBox { Name = "passwordTextBox", Width = 250, UseSystemPasswordChar = true };

        public AuthDialog(IStringTable stringTable, string host, int port)
        {
            // Label and button texts start as string ids that ControlTranslator replaces below. A
            // maximum width of 400 with height 0 makes the label wrap at 400 pixels and grow
            // downwards.
            var descriptionLabel = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Text = "AuthDialog.Description" };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(descriptionLabel);
            layout.Controls.Add(new Label { AutoSize = true, Text = "AuthDialog.Username" });
            layout.Controls.Add(usernameTextBox);
            layout.Controls.Add(new Label { AutoSize = true, Text = "AuthDialog.Password" });
            layout.Controls.Add(passwordTextBox);
            // With RightToLeft layout and Cancel added first, Cancel sits at the right edge and OK
            // to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Width = 380 };
            var cancelButton = new Button { Text = "AuthDialog.Cancel", DialogResult = DialogResult.Cancel };
            var okButton = new Button { Text = "AuthDialog.Ok", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            // Enter clicks OK and Escape clicks Cancel. Each button's DialogResult closes the
            // modal dialog with that result.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Text = "AuthDialog.Title";

            // Translation must run before string.Format. The translated description is the format
            // string, taking host as {0} and port as {1}, and host and port are never looked up as
            // ids.
            ControlTranslator.Translate(stringTable, this);
            descriptionLabel.Text = string.Format(descriptionLabel.Text, host, port);
        }

        /// <summary>
        /// Username and Password read and write the text boxes directly. A caller can fill them in
        /// before showing the dialog and read them after it closes.
        /// </summary>
        public string Username
        {
            get { return usernameTextBox.Text; }
            set { usernameTextBox.Text = value; }
        }

        public string Password
        {
            get { return passwordTextBox.Text; }
            set { passwordTextBox.Text = value; }
        }
    }
}
