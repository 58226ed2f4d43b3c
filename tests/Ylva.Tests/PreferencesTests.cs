/*
 * Sets preferences through the SettingsDialog and checks that they reach Settings and the
 * encryption timer, survive an exit, and move the store to a new path. It also checks that only a
 * writable folder is accepted. Like the other tests, the helper queues the dialog answer and then
 * clicks the menu item.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class PreferencesTests
    {
        /// <summary>
        /// Always turns auto-encrypt off and encrypt-on-minimise on, with a 10-minute interval.
        /// Keeping decrypted data on disk and the storage path come from the caller.
        /// </summary>
        private static void Preferences(MainWindow window, bool keepOnDisk, string storagePath = null)
        {
            Harness.OnDialog<SettingsDialog>(dialog =>
            {
                Harness.Get<CheckBox>(dialog, "checkBoxAutoEncrypt").Checked = false;
                Harness.Get<NumericUpDown>(dialog, "numericUpDownEncryptionInterval").Value = 10;
                Harness.Get<CheckBox>(dialog, "checkBoxEncryptOnMinimize").Checked = true;
                Harness.Get<CheckBox>(dialog, "checkBoxKeepDecryptedDataOnDisk").Checked = keepOnDisk;
                if (storagePath != null)
                {
                    Harness.Type(dialog, "textBoxStoragePath", storagePath);
                }
                Harness.Press(dialog, "buttonOK");
            });
            Harness.Click(window, "menuItemPreferences");
        }

        [Fact]
        public void PreferencesAreAppliedAndKeptAcrossRuns()
        {
            string folder = Harness.NewHome();
            string store = Path.Combine(folder, "Ylva.pwd");
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Preferences(window, true);
                Settings settings = Harness.Get<Settings>(window, "_settings");
                Assert.False(settings.AutoEncrypt);
                Assert.True(settings.EncryptOnMinimize);
                Assert.True(settings.DecryptedDataOnDisk);
                Assert.Equal(10, settings.EncryptionTimerInMinutes);
                // 10 minutes × 60 000 ms = 600 000 ms.
                Assert.Equal(600000, Harness.Get<Timer>(window, "_timer").Interval);
                // With decrypted data kept on disk the store is a plain file; turning the option
                // off removes it.
                Assert.True(File.Exists(store));

                Preferences(window, false);
                Assert.False(File.Exists(store));
                Harness.Click(window, "menuItemExit");
            }

            // A new Settings loads from the same XDG_CONFIG_HOME, so the values outlived the
            // window.
            var loaded = new Settings();
            Assert.True(loaded.Load());
            Assert.False(loaded.AutoEncrypt);
            Assert.Equal(10, loaded.EncryptionTimerInMinutes);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewStoragePathMovesTheStore(bool keepOnDisk)
        {
            string folder = Harness.NewHome();
            string moved = Path.Combine(folder, "moved.pwd");
            MainWindow window = Harness.StartWithEntry("master", "Mail");
            // An error box from a failed move is closed, so that the test fails instead of waiting.
            Harness.CloseMessageBox();
            Preferences(window, keepOnDisk, moved);
            Assert.Equal(moved, Harness.Get<Settings>(window, "_settings").StoragePath);

            Harness.AddEntry(window, "Bank");
            Harness.Click(window, "menuItemExit");
            // After Exit the store exists only encrypted under the new path, and nothing named
            // after the old store is left in the folder.
            Assert.True(File.Exists(moved + ".ylv"));
            Assert.Empty(Directory.GetFiles(folder, "Ylva.pwd*"));

            // The next start finds the encrypted store and asks for the master password, so the
            // answer is queued first. Both entries then come back from the new path.
            Harness.AnswerPassword("master");
            using (window = Harness.Start())
            {
                Assert.Equal(2, Harness.List(window).Items.Count);
            }
        }

        [Fact]
        public void OnlyAWritableFolderCanHoldTheStore()
        {
            string folder = Harness.NewHome();
            string readOnly = Directory.CreateDirectory(Path.Combine(folder, "read-only")).FullName;
            // Mode 555 leaves the folder readable but not writable.
            Process.Start("chmod", "555 " + readOnly).WaitForExit();
            // The check is called by reflection on a dialog built from default settings, without
            // showing it.
            using (var dialog = new SettingsDialog(new Settings(), null))
            {
                Assert.False((bool)Harness.Call(dialog, "HasWritePermissionOnDir", readOnly));
                Assert.True((bool)Harness.Call(dialog, "HasWritePermissionOnDir", folder));
            }
        }
    }
}
