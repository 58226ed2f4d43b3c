/*
 * Encodes the given password as a QR code once, in the constructor, and shows it centred in a
 * picture box under the given title. The generator, data and code objects are released as soon as
 * the bitmap is drawn. Only the bitmap stays alive, and the dialog disposes it along with itself.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QRCoder;

namespace Ylva
{
    /// <summary>
    /// Shows an entry's password as a QR code, for a phone to read.
    /// </summary>
    internal class QRCodeDialog : Form
    {
        internal QRCodeDialog(string title, string password)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            Text = title;

            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(password, QRCodeGenerator.ECCLevel.Q))
            using (QRCode code = new QRCode(data))
            {
                // GetGraphic(6) draws each QR module as a 6-by-6 pixel square.
                pictureBoxCode.Image = code.GetGraphic(6);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The bitmap was created in the constructor, so it is released here together with
                // the dialog.
                pictureBoxCode.Image?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pictureBoxCode = new PictureBox();
            buttonClose = new Button();
            ((ISupportInitialize)pictureBoxCode).BeginInit();
            SuspendLayout();
            // 
            // pictureBoxCode
            // 
            pictureBoxCode.Location = new Point(12, 12);
            pictureBoxCode.Name = "pictureBoxCode";
            pictureBoxCode.Size = new Size(286, 286);
            pictureBoxCode.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxCode.TabIndex = 0;
            pictureBoxCode.TabStop = false;
            // 
            // buttonClose
            // 
            buttonClose.DialogResult = DialogResult.OK;
            buttonClose.Location = new Point(223, 310);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.TabIndex = 1;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            // 
            // QRCodeDialog
            // 
            AcceptButton = buttonClose;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonClose;
            ClientSize = new Size(310, 345);
            Controls.Add(buttonClose);
            Controls.Add(pictureBoxCode);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "QRCodeDialog";
            StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)pictureBoxCode).EndInit();
            ResumeLayout(false);
        }

        private IContainer components;
        private PictureBox pictureBoxCode;
        private Button buttonClose;
    }
}
