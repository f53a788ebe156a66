/*
 * Asks the user whether a site may use more storage. The constructor translates the designer texts
 * through the string table, then puts the origin and the requested size into the translated
 * description. The two buttons close the form with OK or Cancel, so the caller reads the user's
 * choice from the dialog result. Enter maps to allow and Escape maps to disallow.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class QuotaDialog : BaseDialog
    {
        public QuotaDialog(IStringTable stringTable, string origin, long newSize)
        {
            InitializeComponent();

            // Translation must run before the Format call because the translated description is
            // the format string; {0} receives the origin and {1} receives the formatted size.
            ControlTranslator.Translate(stringTable, this);
            // The long size converts implicitly to float for FormatBytes, and the formatted text
            // replaces only the {1} placeholder.
            descriptionLabel.Text = string.Format(descriptionLabel.Text, origin, FormatBytes(newSize));

        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 and counts the steps to pick the
        /// prefix. For example, 1536 becomes 1.5 after one step and gives "1.5 KB", while 500 takes
        /// no step and gives "500 B". At most two decimals are kept.
        /// </summary>
        public static string FormatBytes(float value)
        {
            int i = 0;
            // Zero or a negative size takes no step and keeps the plain byte suffix. For a long
            // input, the largest value (about 9.2e18) stops after six steps, so the index stays
            // within the seven suffixes.
            while (value >= 1024)
            {
                value /= 1024;
                i++;
            }
            var suffix = new string[] { "", "K", "M", "G", "T", "P", "E" };
            // The "0.##" format drops trailing zeros, so 2048 gives "2 KB" and 1100 gives "1.07
            // KB".
            return $"{value:0.##} {suffix[i]}B";
        }

        private void allowButton_Click(object sender, EventArgs e)
        {
            // The designer also gives each button this same DialogResult, so the value set here
            // matches what the button would set on its own.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void disallowButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button allowButton;
        private System.Windows.Forms.Button disallowButton;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// The Text values here are string-table keys that the constructor replaces. The buttons
        /// dock right in reverse order of addition, so disallow sits rightmost, with panel1 as a
        /// 10-pixel gap before allow.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel3 = new System.Windows.Forms.Panel();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.allowButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.disallowButton = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel3.Controls.Add(this.descriptionLabel);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(0);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(5);
            this.panel3.Size = new System.Drawing.Size(390, 47);
            this.panel3.TabIndex = 3;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new System.Drawing.Point(5, 5);
            this.descriptionLabel.MaximumSize = new System.Drawing.Size(276, 0);
            this.descriptionLabel.MinimumSize = new System.Drawing.Size(276, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(276, 13);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "QuotaDialog.Description";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.allowButton);
            this.panel4.Controls.Add(this.panel1);
            this.panel4.Controls.Add(this.disallowButton);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel4.Location = new System.Drawing.Point(0, 47);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(5);
            this.panel4.Size = new System.Drawing.Size(390, 33);
            this.panel4.TabIndex = 5;
            // 
            // allowButton
            // 
            this.allowButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.allowButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.allowButton.Location = new System.Drawing.Point(125, 5);
            this.allowButton.Margin = new System.Windows.Forms.Padding(0);
            this.allowButton.Name = "allowButton";
            this.allowButton.Size = new System.Drawing.Size(125, 23);
            this.allowButton.TabIndex = 3;
            this.allowButton.Text = "QuotaDialog.Allow";
            this.allowButton.UseVisualStyleBackColor = true;
            this.allowButton.Click += new System.EventHandler(this.allowButton_Click);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(250, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(10, 23);
            this.panel1.TabIndex = 5;
            // 
            // disallowButton
            // 
            this.disallowButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.disallowButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.disallowButton.Location = new System.Drawing.Point(260, 5);
            this.disallowButton.Margin = new System.Windows.Forms.Padding(0);
            this.disallowButton.Name = "disallowButton";
            this.disallowButton.Size = new System.Drawing.Size(125, 23);
            this.disallowButton.TabIndex = 4;
            this.disallowButton.Text = "QuotaDialog.Disallow";
            this.disallowButton.UseVisualStyleBackColor = true;
            this.disallowButton.Click += new System.EventHandler(this.disallowButton_Click);
            // 
            // QuotaDialog
            // 
            this.AcceptButton = this.allowButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.disallowButton;
            this.ClientSize = new System.Drawing.Size(390, 80);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 39);
            this.Name = "QuotaDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QuotaDialog.Title";
            this.TopMost = true;
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
