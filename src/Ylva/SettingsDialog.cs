/*
 * Runs the preferences dialog. The constructor copies Settings into the controls, and only the OK
 * handler copies them back, so Cancel leaves Settings untouched because its button carries
 * DialogResult.Cancel. On OK the view is told to restart its encryption timer and to keep or
 * remove decrypted data on disk, and a changed storage path moves the store file. The read-only
 * path box is filled only through a save dialog that first checks the chosen folder's write rules.
 * The interval controls stay enabled only while automatic encryption is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace Ylva
{
    internal class SettingsDialog : Form
    {  
        /// <summary>
        /// Receives the timer restart and the keep-or-remove disk call on every OK.
        /// </summary>
        private IView _view;
        /// <summary>
        /// Written to only in ButtonOK_Click.
        /// </summary>
        private Settings _settings;

        internal SettingsDialog(Settings settings, IView view)
        {
            InitializeComponent();
            this.Font = SystemFonts.MessageBoxFont;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            _view = view;
            _settings = settings;
            checkBoxAutoEncrypt.Checked = settings.AutoEncrypt;
            // NumericUpDown throws when Value is outside its range, so the stored interval must
            // lie between 1 and 240, the limits set in InitializeComponent.
            numericUpDownEncryptionInterval.Value = settings.EncryptionTimerInMinutes;
            textBoxStoragePath.Text = settings.StoragePath;
            checkBoxEncryptOnMinimize.Checked = settings.EncryptOnMinimize;
            checkBoxKeepDecryptedDataOnDisk.Checked = settings.DecryptedDataOnDisk;

            // Under the desktop bridge the path controls are hidden, so the path cannot be changed
            // and the move branch on OK never runs.
            if (NativeHelpers.DesktopBridge.IsRunningAsUwp())
            {
                labelStoragePath.Visible = false;
                textBoxStoragePath.Visible = false;
                buttonChangeStoragePath.Visible = false;
            }

            // CheckedChanged fires only when Checked actually changes. When AutoEncrypt is false
            // the box stays unchecked, no event fires, and without this call the interval controls
            // would stay enabled.
            SetIntervalSetterState();
        }

        private void SetIntervalSetterState()
        {
            if (!checkBoxAutoEncrypt.Checked)
            {
                labelEncryptionInterval.Enabled = false;
                numericUpDownEncryptionInterval.Enabled = false;
                labelEncryptionIntervalInfo.Enabled = false;
                return;
            }

            labelEncryptionInterval.Enabled = true;
            numericUpDownEncryptionInterval.Enabled = true;
            labelEncryptionIntervalInfo.Enabled = true;
        }

        private void CheckBoxAutoEncrypt_CheckedChanged(object sender, EventArgs e)
        {
            SetIntervalSetterState();
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            _settings.AutoEncrypt = checkBoxAutoEncrypt.Checked;
            _settings.EncryptionTimerInMinutes = (int)numericUpDownEncryptionInterval.Value;
            // The timer is restarted with the new interval even when automatic encryption was just
            // turned off.
            _view.RestartEncryptionTimer(_settings.EncryptionTimerInMinutes);
            _settings.EncryptOnMinimize = checkBoxEncryptOnMinimize.Checked;
            _settings.DecryptedDataOnDisk = checkBoxKeepDecryptedDataOnDisk.Checked;
             
            // Runs on every OK, even when this box was left as it was.
            if (checkBoxKeepDecryptedDataOnDisk.Checked)
            {
                _view.PreserveDataToDisk();
            } else
            {
                _view.RemoveDataFromDisk();
            }
         
            // The plain store is moved when it is on disk; with decrypted data kept off disk its
            // data is only in memory, and the next Encrypt or Exit writes it at the new path.
            // When a move fails, the error is shown and the old path is kept, but the dialog
            // still closes with OK.
            if (_settings.StoragePath != textBoxStoragePath.Text)
            {
                try
                {
                    if (File.Exists(_settings.StoragePath))
                    {
                        // File.Move throws when a file already exists at the new path, so that
                        // case ends in the catch below.
                        File.Move(_settings.StoragePath, textBoxStoragePath.Text);
                    }
                    _settings.StoragePath = textBoxStoragePath.Text;
                } 
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The chosen path is only shown here; the settings and the store file change when OK is
        /// pressed.
        /// </summary>
        private void ButtonChangeStoragePath_Click(object sender, EventArgs e)
        {

            using SaveFileDialog dlgSaveFileDialog = new SaveFileDialog();
            dlgSaveFileDialog.Title = "Select new path";
            dlgSaveFileDialog.Filter = "Ylva storage files (*.pwd)|*.pwd";
            if (dlgSaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the folder is checked, not whether a file already exists under the chosen
                // name.
                if (HasWritePermissionOnDir(Path.GetDirectoryName(dlgSaveFileDialog.FileName)))
                {
                    textBoxStoragePath.Text = dlgSaveFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show(this, "Selected path must be writable by the user.", "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one Allow rule and no Deny rule on the directory cover every
        /// Write bit. Rules are not matched against the current user's identity or groups. On Unix,
        /// which has no such rules, the directory counts as writable unless it is read-only.
        /// </summary>
        private bool HasWritePermissionOnDir(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return (new DirectoryInfo(path).Attributes & FileAttributes.ReadOnly) == 0;
            }

            var writeAllow = false;
            var writeDeny = false;
            DirectorySecurity accessControlList = Directory.GetAccessControl(path);
            if (accessControlList == null)
            {
                return false;
            }

            // Both explicit and inherited rules are read, with identities given as security
            // identifiers.
            AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (accessRules == null)
            {
                return false;
            }

            foreach (FileSystemAccessRule rule in accessRules)
            {
                // A rule counts only if it holds every bit of FileSystemRights.Write (write data,
                // append data, write attributes, write extended attributes). For example, a rule
                // granting only WriteData is skipped.
                if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write)
                {
                    continue;
                }

                if (rule.AccessControlType == AccessControlType.Allow)
                {
                    writeAllow = true;
                }
                else if (rule.AccessControlType == AccessControlType.Deny)
                {
                    writeDeny = true;
                }
            }

            // Any matching Deny wins: one Allow and one Deny covering Write give false, and no
            // matching rule at all also gives false.
            return writeAllow && !writeDeny;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires CheckedChanged and the OK click. AcceptButton makes Enter
        /// run ButtonOK_Click, and CancelButton makes Escape close the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            checkBoxAutoEncrypt = new CheckBox();
            labelEncryptionInterval = new Label();
            numericUpDownEncryptionInterval = new NumericUpDown();
            labelEncryptionIntervalInfo = new Label();
            buttonCancel = new Button();
            buttonOK = new Button();
            labelStoragePath = new Label();
            textBoxStoragePath = new TextBox();
            buttonChangeStoragePath = new Button();
            checkBoxEncryptOnMinimize = new CheckBox();
            checkBoxKeepDecryptedDataOnDisk = new CheckBox();
            label1 = new Label();
            ((ISupportInitialize)numericUpDownEncryptionInterval).BeginInit();
            SuspendLayout();
            // 
            // checkBoxAutoEncrypt
            // 
            checkBoxAutoEncrypt.AutoSize = true;
            checkBoxAutoEncrypt.Location = new Point(12, 12);
            checkBoxAutoEncrypt.Name = "checkBoxAutoEncrypt";
            checkBoxAutoEncrypt.Size = new Size(179, 17);
            checkBoxAutoEncrypt.TabIndex = 0;
            checkBoxAutoEncrypt.Text = "Encrypt passwords automatically";
            checkBoxAutoEncrypt.UseVisualStyleBackColor = true;
            checkBoxAutoEncrypt.CheckedChanged += CheckBoxAutoEncrypt_CheckedChanged;
            // 
            // labelEncryptionInterval
            // 
            labelEncryptionInterval.AutoSize = true;
            labelEncryptionInterval.Location = new Point(34, 37);
            labelEncryptionInterval.Name = "labelEncryptionInterval";
            labelEncryptionInterval.Size = new Size(29, 13);
            labelEncryptionInterval.TabIndex = 1;
            labelEncryptionInterval.Text = "After";
            // 
            // numericUpDownEncryptionInterval
            // 
            numericUpDownEncryptionInterval.Location = new Point(71, 35);
            numericUpDownEncryptionInterval.Maximum = new decimal(new int[] { 240, 0, 0, 0 });
            numericUpDownEncryptionInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownEncryptionInterval.Name = "numericUpDownEncryptionInterval";
            numericUpDownEncryptionInterval.Size = new Size(51, 20);
            numericUpDownEncryptionInterval.TabIndex = 2;
            numericUpDownEncryptionInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // labelEncryptionIntervalInfo
            // 
            labelEncryptionIntervalInfo.AutoSize = true;
            labelEncryptionIntervalInfo.Location = new Point(128, 37);
            labelEncryptionIntervalInfo.Name = "labelEncryptionIntervalInfo";
            labelEncryptionIntervalInfo.Size = new Size(99, 13);
            labelEncryptionIntervalInfo.TabIndex = 3;
            labelEncryptionIntervalInfo.Text = "minutes of inactivity";
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(223, 232);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 7;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(142, 232);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 8;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;
            // 
            // labelStoragePath
            // 
            labelStoragePath.AutoSize = true;
            labelStoragePath.Location = new Point(12, 176);
            labelStoragePath.Name = "labelStoragePath";
            labelStoragePath.Size = new Size(124, 13);
            labelStoragePath.TabIndex = 4;
            labelStoragePath.Text = "Password database path";
            // 
            // textBoxStoragePath
            // 
            textBoxStoragePath.Location = new Point(15, 195);
            textBoxStoragePath.Name = "textBoxStoragePath";
            textBoxStoragePath.ReadOnly = true;
            textBoxStoragePath.Size = new Size(233, 20);
            textBoxStoragePath.TabIndex = 5;
            // 
            // buttonChangeStoragePath
            // 
            buttonChangeStoragePath.Location = new Point(254, 195);
            buttonChangeStoragePath.Name = "buttonChangeStoragePath";
            buttonChangeStoragePath.Size = new Size(37, 22);
            buttonChangeStoragePath.TabIndex = 6;
            buttonChangeStoragePath.Text = "...";
            buttonChangeStoragePath.UseVisualStyleBackColor = true;
            buttonChangeStoragePath.Click += ButtonChangeStoragePath_Click;
            // 
            // checkBoxEncryptOnMinimize
            // 
            checkBoxEncryptOnMinimize.AutoSize = true;
            checkBoxEncryptOnMinimize.Location = new Point(15, 72);
            checkBoxEncryptOnMinimize.Name = "checkBoxEncryptOnMinimize";
            checkBoxEncryptOnMinimize.Size = new Size(119, 17);
            checkBoxEncryptOnMinimize.TabIndex = 9;
            checkBoxEncryptOnMinimize.Text = "Encrypt on minimize";
            checkBoxEncryptOnMinimize.UseVisualStyleBackColor = true;
            // 
            // checkBoxKeepDecryptedDataOnDisk
            // 
            checkBoxKeepDecryptedDataOnDisk.AutoSize = true;
            checkBoxKeepDecryptedDataOnDisk.Location = new Point(15, 149);
            checkBoxKeepDecryptedDataOnDisk.Name = "checkBoxKeepDecryptedDataOnDisk";
            checkBoxKeepDecryptedDataOnDisk.Size = new Size(162, 17);
            checkBoxKeepDecryptedDataOnDisk.TabIndex = 10;
            checkBoxKeepDecryptedDataOnDisk.Text = "Keep decrypted data on disk";
            checkBoxKeepDecryptedDataOnDisk.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 102);
            label1.Name = "label1";
            label1.Size = new Size(211, 39);
            label1.TabIndex = 11;
            label1.Text = "It's unsafe to keep decrypted data on disk. \r\nUnless you know what you're doing you \r\nshould not enable this.";
            // 
            // SettingsDialog
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true;
            AutoValidate = AutoValidate.Disable;
            CancelButton = buttonCancel;
            ClientSize = new Size(310, 267);
            Controls.Add(label1);
            Controls.Add(checkBoxKeepDecryptedDataOnDisk);
            Controls.Add(checkBoxEncryptOnMinimize);
            Controls.Add(buttonChangeStoragePath);
            Controls.Add(textBoxStoragePath);
            Controls.Add(labelStoragePath);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(labelEncryptionIntervalInfo);
            Controls.Add(numericUpDownEncryptionInterval);
            Controls.Add(labelEncryptionInterval);
            Controls.Add(checkBoxAutoEncrypt);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Preferences";
            ((ISupportInitialize)numericUpDownEncryptionInterval).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        private IContainer components;
        private CheckBox checkBoxAutoEncrypt;
        private Label labelEncryptionInterval;
        private NumericUpDown numericUpDownEncryptionInterval;
        private Label labelEncryptionIntervalInfo;
        private Button buttonCancel;
        private Button buttonOK;
        private Label labelStoragePath;
        private TextBox textBoxStoragePath;
        private Button buttonChangeStoragePath;
        private CheckBox checkBoxEncryptOnMinimize;
        private CheckBox checkBoxKeepDecryptedDataOnDisk;
        private Label label1;
    }
}
