/*
 * Tells that the certificate of a page is not valid and why, and asks whether to load it anyway.
 * Proceed closes with DialogResult.OK, Cancel and Escape with Cancel.
 */
using GarmeVan.Core.Contracts;
using System.Drawing;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class CertificateDialog : BaseDialog
    {
        public CertificateDialog(IStringTable stringTable, string url, CertificateErrorType errorType)
        {
            var descriptionLabel = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Text = "CertificateDialog.Description" };
            // The id is built from the enum name: Revoked gives CertificateDialog.Error.Revoked. A
            // value not in the enum gives its number instead, for example
            // CertificateDialog.Error.-209.
            var errorLabel = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Text = "CertificateDialog.Error." + errorType };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(descriptionLabel);
            layout.Controls.Add(errorLabel);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Width = 380 };
            var cancelButton = new Button { AutoSize = true, Text = "CertificateDialog.Cancel", DialogResult = DialogResult.Cancel };
            var proceedButton = new Button { AutoSize = true, Text = "CertificateDialog.Proceed", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(proceedButton);
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            // Here Enter presses Cancel, just as Escape does, so loading the page anyway takes an
            // explicit click on Proceed.
            AcceptButton = cancelButton;
            CancelButton = cancelButton;
            Text = "CertificateDialog.Title";

            ControlTranslator.Translate(stringTable, this);
            // The url is put in as {0} of the translated description, so it is not looked up as a
            // string id.
            descriptionLabel.Text = string.Format(descriptionLabel.Text, url);
        }
    }
}
