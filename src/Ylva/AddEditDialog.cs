/*
 * Fills five text boxes from the given entry, or leaves them empty when there is none, and on OK
 * builds a fresh StorageEntry from the boxes. It passes that entry to the storage manager, which
 * either adds it or replaces the old one. Cancel closes the dialog without calling the manager.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ylva
{
    /// <summary>
    /// Adds a new entry, or edits one by replacing it with a new entry made from the fields. The
    /// manager updates the list and the favourites through the view.
    /// </summary>
    internal class AddEditDialog : Form
    {
        private StorageManager _manager;
        /// <summary>
        /// Null means add mode. Otherwise it holds the entry whose fields were copied into the
        /// boxes, and it is passed to Replace as the old entry.
        /// </summary>
        private StorageEntry _entry;

        /// <summary>
        /// Passing null selects add mode, so the title reads "Add New Entry" and the boxes start
        /// empty.
        /// </summary>
        internal AddEditDialog(StorageManager manager) : this(manager, null)
        {
        }

        internal AddEditDialog(StorageManager manager, StorageEntry entry)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            _manager = manager;
            _entry = entry;

            if (entry == null)
            {
                Text = "Add New Entry";
            }
            else
            {
                Text = "Edit Entry";
                textBoxTitle.Text = entry.Title;
                textBoxUser.Text = entry.User;
                textBoxPassword.Text = entry.Password;
                textBoxUrl.Text = entry.Url;
                textBoxNotes.Text = entry.Notes;
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // Every box goes into the new entry as typed, empty ones included, and the old entry
            // object is never edited here.
            var newEntry = new StorageEntry(textBoxTitle.Text, textBoxUser.Text, textBoxPassword.Text, textBoxUrl.Text, textBoxNotes.Text);
            // The choice rests only on _entry: null calls Add, anything else calls Replace with
            // the old and the new entry.
            bool ok = _entry == null ? _manager.Add(newEntry) : _manager.Replace(_entry, newEntry);
            if (!ok)
            {
                // LastErrorMessage is read right after the failing call, so it describes that Add
                // or Replace.
                MessageBox.Show(this, _manager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The OK button has no DialogResult in the designer code, so setting it here is what
            // closes the modal dialog.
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
            labelTitle = new Label();
            textBoxTitle = new TextBox();
            labelUser = new Label();
            textBoxUser = new TextBox();
            labelPassword = new Label();
            textBoxPassword = new TextBox();
            labelUrl = new Label();
            textBoxUrl = new TextBox();
            labelNotes = new Label();
            textBoxNotes = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Location = new Point(12, 15);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(30, 13);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Title:";
            // 
            // textBoxTitle
            // 
            textBoxTitle.Location = new Point(100, 12);
            textBoxTitle.Name = "textBoxTitle";
            textBoxTitle.Size = new Size(278, 20);
            textBoxTitle.TabIndex = 1;
            // 
            // labelUser
            // 
            labelUser.AutoSize = true;
            labelUser.Location = new Point(12, 41);
            labelUser.Name = "labelUser";
            labelUser.Size = new Size(58, 13);
            labelUser.TabIndex = 2;
            labelUser.Text = "Username:";
            // 
            // textBoxUser
            // 
            textBoxUser.Location = new Point(100, 38);
            textBoxUser.Name = "textBoxUser";
            textBoxUser.Size = new Size(278, 20);
            textBoxUser.TabIndex = 3;
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(12, 67);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(56, 13);
            labelPassword.TabIndex = 4;
            labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new Point(100, 64);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.Size = new Size(278, 20);
            textBoxPassword.TabIndex = 5;
            textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelUrl
            // 
            labelUrl.AutoSize = true;
            labelUrl.Location = new Point(12, 93);
            labelUrl.Name = "labelUrl";
            labelUrl.Size = new Size(32, 13);
            labelUrl.TabIndex = 6;
            labelUrl.Text = "URL:";
            // 
            // textBoxUrl
            // 
            textBoxUrl.Location = new Point(100, 90);
            textBoxUrl.Name = "textBoxUrl";
            textBoxUrl.Size = new Size(278, 20);
            textBoxUrl.TabIndex = 7;
            // 
            // labelNotes
            // 
            labelNotes.AutoSize = true;
            labelNotes.Location = new Point(12, 119);
            labelNotes.Name = "labelNotes";
            labelNotes.Size = new Size(38, 13);
            labelNotes.TabIndex = 8;
            labelNotes.Text = "Notes:";
            // 
            // textBoxNotes
            // 
            textBoxNotes.AcceptsReturn = true;
            textBoxNotes.Location = new Point(100, 116);
            textBoxNotes.Multiline = true;
            textBoxNotes.Name = "textBoxNotes";
            textBoxNotes.ScrollBars = ScrollBars.Vertical;
            textBoxNotes.Size = new Size(278, 100);
            textBoxNotes.TabIndex = 9;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(222, 232);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 10;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(303, 232);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AddEditDialog
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonCancel;
            ClientSize = new Size(390, 267);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(textBoxNotes);
            Controls.Add(labelNotes);
            Controls.Add(textBoxUrl);
            Controls.Add(labelUrl);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            Controls.Add(textBoxUser);
            Controls.Add(labelUser);
            Controls.Add(textBoxTitle);
            Controls.Add(labelTitle);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditDialog";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private Label labelTitle;
        private TextBox textBoxTitle;
        private Label labelUser;
        private TextBox textBoxUser;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelUrl;
        private TextBox textBoxUrl;
        private Label labelNotes;
        private TextBox textBoxNotes;
        private Button buttonOK;
        private Button buttonCancel;
    }
}
