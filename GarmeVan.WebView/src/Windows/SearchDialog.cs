/*
 * Find-in-page box of a browsable view: each Next/Previous (or Enter) asks the view to search for
 * the term, forwards or backwards, with or without matching case. Closing it ends the search
 * (ChromiumWebView handles ClosedOrCanceled).
 */
using GarmeVan.Core.Contracts;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class SearchDialog : BaseDialog
    {
        public SearchDialog(IStringTable stringTable, ChromiumWebView webView)
        {
            var termTextBox = new TextBox { Width = 200 };
            var matchCaseCheckBox = new CheckBox { AutoSize = true, Text = "SearchDialog.MatchCase" };
            var nextButton = new Button { AutoSize = true, Text = "SearchDialog.Next" };
            var previousButton = new Button { AutoSize = true, Text = "SearchDialog.Previous" };
            var closeButton = new Button { AutoSize = true, Text = "SearchDialog.Close", DialogResult = DialogResult.Cancel };
            nextButton.Click += (s, e) => webView.Search(termTextBox.Text, matchCaseCheckBox.Checked, true);
            previousButton.Click += (s, e) => webView.Search(termTextBox.Text, matchCaseCheckBox.Checked, false);
            var layout = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(5) };
            layout.Controls.AddRange(new Control[] { termTextBox, matchCaseCheckBox, previousButton, nextButton, closeButton });
            Controls.Add(layout);

            AcceptButton = nextButton;
            CancelButton = closeButton;
            Text = "SearchDialog.Title";

            ControlTranslator.Translate(stringTable, this);
        }
    }
}
