/*
 * Collects one password and hands it back through MasterPassword, which the caller reads only
 * after an OK result. The OK button has no DialogResult of its own, so its click handler copies
 * the text first and then sets the result, which closes the dialog. Cancel leaves MasterPassword
 * unset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ylva
{
    /// <summary>
    /// Asks for the master password. Whether it is right is for the caller to judge.
    /// </summary>
    internal class PasswordDialog : Form
    {
        internal PasswordDialog(string caption)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            Text = caption;
        }

        /// <summary>
        /// What was typed, once OK was pressed.
        /// </summary>
        internal string MasterPassword { get; private set; }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // The text is copied before DialogResult is set, so the property is filled by the time
            // ShowDialog returns OK.
            MasterPassword = textBoxPassword.Text;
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
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(12, 12);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(56, 13);
            labelPassword.TabIndex = 0;
            labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new Point(15, 31);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.Size = new Size(283, 20);
            textBoxPassword.TabIndex = 1;
            textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(142, 66);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(223, 66);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // PasswordDialog
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonCancel;
            ClientSize = new Size(310, 101);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PasswordDialog";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Button buttonOK;
        private Button buttonCancel;
    }
}
