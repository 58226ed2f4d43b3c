/*
 * Shows a fixed-size about box with the program name and the version read from the running
 * assembly. Its OK button is both the accept and the cancel button, so Enter and Escape also close
 * it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Ylva
{
    internal class AboutDialog : Form
    {
        internal AboutDialog()
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelName = new Label();
            labelVersion = new Label();
            buttonOK = new Button();
            SuspendLayout();
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Location = new Point(12, 12);
            labelName.Name = "labelName";
            labelName.Size = new Size(145, 13);
            labelName.TabIndex = 0;
            labelName.Text = "Ylva, a password manager";
            // 
            // labelVersion
            // 
            labelVersion.AutoSize = true;
            labelVersion.Location = new Point(12, 34);
            labelVersion.Name = "labelVersion";
            labelVersion.Size = new Size(42, 13);
            labelVersion.TabIndex = 1;
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(143, 62);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // AboutDialog
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonOK;
            ClientSize = new Size(230, 97);
            Controls.Add(buttonOK);
            Controls.Add(labelVersion);
            Controls.Add(labelName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "About Ylva";
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private Label labelName;
        private Label labelVersion;
        private Button buttonOK;
    }
}
