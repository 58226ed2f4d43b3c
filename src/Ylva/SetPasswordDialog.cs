/*
 * Checks two typed copies of a new master password and, on OK, keeps the password in
 * MasterPassword. In change mode the handler also assigns it to the given EncryptionSession before
 * the dialog returns. In set mode the session is never touched and the caller decides what to do
 * with the password. Cancel returns without setting anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ylva
{
    /// <summary>
    /// Sets a new master password, typed twice. When changing, OK makes it the session's master
    /// password; when setting the first one, the caller reads MasterPassword.
    /// </summary>
    internal class SetPasswordDialog : Form
    {
        private EncryptionSession _session;
        /// <summary>
        /// Picks the window title and whether OK writes the password into the session.
        /// </summary>
        private bool _change;

        internal SetPasswordDialog(EncryptionSession session, bool change)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            _session = session;
            _change = change;
            Text = change ? "Change Master Password" : "Set Master Password";
        }

        internal string MasterPassword { get; private set; }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // The dialog stays open until both boxes hold the same, non-empty password.
            if (textBoxPassword.Text == "" || textBoxPassword.Text != textBoxRepeatPassword.Text)
            {
                // Returning without setting DialogResult keeps the dialog open. Both "" with ""
                // and "abc" with "abd" end here.
                MessageBox.Show(this, "The passwords must be equal and not empty.", "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // This is filled in both modes, so a caller in change mode can read it as well.
            MasterPassword = textBoxPassword.Text;
            if (_change)
            {
                // Only in change mode does the session receive the new password, and only after
                // both boxes matched.
                _session.MasterPassword = MasterPassword;
            }
            // The OK button has no DialogResult in the designer code, so this line is what closes
            // the dialog once the checks pass.
            DialogResult = DialogResult.OK;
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
            labelPassword = new Label();
            textBoxPassword = new TextBox();
            labelRepeatPassword = new Label();
            textBoxRepeatPassword = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(12, 12);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(125, 13);
            labelPassword.TabIndex = 0;
            labelPassword.Text = "New master password:";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new Point(15, 31);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.Size = new Size(283, 20);
            textBoxPassword.TabIndex = 1;
            textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelRepeatPassword
            // 
            labelRepeatPassword.AutoSize = true;
            labelRepeatPassword.Location = new Point(12, 62);
            labelRepeatPassword.Name = "labelRepeatPassword";
            labelRepeatPassword.Size = new Size(95, 13);
            labelRepeatPassword.TabIndex = 2;
            labelRepeatPassword.Text = "Repeat password:";
            // 
            // textBoxRepeatPassword
            // 
            textBoxRepeatPassword.Location = new Point(15, 81);
            textBoxRepeatPassword.Name = "textBoxRepeatPassword";
            textBoxRepeatPassword.Size = new Size(283, 20);
            textBoxRepeatPassword.TabIndex = 3;
            textBoxRepeatPassword.UseSystemPasswordChar = true;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(142, 116);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 4;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(223, 116);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SetPasswordDialog
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonCancel;
            ClientSize = new Size(310, 151);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(textBoxRepeatPassword);
            Controls.Add(labelRepeatPassword);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SetPasswordDialog";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelRepeatPassword;
        private TextBox textBoxRepeatPassword;
        private Button buttonOK;
        private Button buttonCancel;
    }
}
