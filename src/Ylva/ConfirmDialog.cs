/*
 * Puts the entry's title and timestamp into a yes/no question. The caller reads the dialog result
 * and then HideOnly to choose between deleting and hiding. Enter answers Yes and Escape answers
 * No.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ylva
{
    /// <summary>
    /// Asks whether to delete an entry, or with HideOnly ticked only to hide it. Yes goes on.
    /// </summary>
    internal class ConfirmDialog : Form
    {
        internal ConfirmDialog(string caption, string title, string timestamp)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            Text = caption;
            // For title Mail and timestamp T the label reads Delete "Mail" (T)?, and AutoEllipsis
            // cuts a long title short.
            labelQuestion.Text = "Delete \"" + title + "\" (" + timestamp + ")?";
        }

        /// <summary>
        /// The check box keeps its state after the dialog closes, so the caller can read this once
        /// ShowDialog returns.
        /// </summary>
        internal bool HideOnly { get { return checkBoxHideOnly.Checked; } }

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
            labelQuestion = new Label();
            checkBoxHideOnly = new CheckBox();
            buttonYes = new Button();
            buttonNo = new Button();
            SuspendLayout();
            // 
            // labelQuestion
            // 
            labelQuestion.AutoEllipsis = true;
            labelQuestion.Location = new Point(12, 12);
            labelQuestion.Name = "labelQuestion";
            labelQuestion.Size = new Size(286, 34);
            labelQuestion.TabIndex = 0;
            // 
            // checkBoxHideOnly
            // 
            checkBoxHideOnly.AutoSize = true;
            checkBoxHideOnly.Location = new Point(15, 52);
            checkBoxHideOnly.Name = "checkBoxHideOnly";
            checkBoxHideOnly.Size = new Size(160, 17);
            checkBoxHideOnly.TabIndex = 1;
            checkBoxHideOnly.Text = "Only hide it, do not delete it";
            checkBoxHideOnly.UseVisualStyleBackColor = true;
            // 
            // buttonYes
            // 
            buttonYes.DialogResult = DialogResult.Yes;
            buttonYes.Location = new Point(142, 82);
            buttonYes.Name = "buttonYes";
            buttonYes.Size = new Size(75, 23);
            buttonYes.TabIndex = 2;
            buttonYes.Text = "Yes";
            buttonYes.UseVisualStyleBackColor = true;
            // 
            // buttonNo
            // 
            buttonNo.DialogResult = DialogResult.No;
            buttonNo.Location = new Point(223, 82);
            buttonNo.Name = "buttonNo";
            buttonNo.Size = new Size(75, 23);
            buttonNo.TabIndex = 3;
            buttonNo.Text = "No";
            buttonNo.UseVisualStyleBackColor = true;
            // 
            // ConfirmDialog
            // 
            AcceptButton = buttonYes;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonNo;
            ClientSize = new Size(310, 117);
            Controls.Add(buttonNo);
            Controls.Add(buttonYes);
            Controls.Add(checkBoxHideOnly);
            Controls.Add(labelQuestion);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfirmDialog";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private Label labelQuestion;
        private CheckBox checkBoxHideOnly;
        private Button buttonYes;
        private Button buttonNo;
    }
}
