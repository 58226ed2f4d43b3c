/*
 * Tests cover the encryption round trip, refusal of a wrong passphrase or altered cipher, saving
 * and loading preferences, password dialog validation, and how the storage manager reports
 * failures. Each test first calls Harness.NewHome and builds its files under the folder it
 * returns. The dialog and window tests drive controls by name through Harness and read private
 * fields such as _settings.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    /// <summary>
    /// The rules the program rests on: the encrypted file, the preferences file, the password dialogs
    /// and the manager's error paths.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Writes the content to store.pwd in a sibling folder named after the new home with
        /// "-files" appended. The folder is created first because File.WriteAllText does not create
        /// missing directories.
        /// </summary>
        private static string PlainFile(string content)
        {
            string path = Path.Combine(Harness.NewHome() + "-files", "store.pwd");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void EncryptThenDecryptGivesTheBytesBackAndSwapsTheFiles()
        {
            // The encrypted path is the plain path plus ".ylv". The test checks that EncryptFile
            // deletes the plain file and DecryptFile deletes the encrypted one, so only one copy
            // exists after each step.
            string plain = PlainFile("{\"Entries\":[]}"), encrypted = plain + ".ylv";
            var aes = new EncryptionAES();
            Assert.True(aes.EncryptFile("master", plain, encrypted));
            Assert.False(File.Exists(plain));
            Assert.NotEqual("{\"Entries\":[]}", File.ReadAllText(encrypted));

            Assert.True(aes.DecryptFile("master", encrypted, plain));
            Assert.False(aes.IsDataTampered);
            Assert.False(File.Exists(encrypted));
            Assert.Equal("{\"Entries\":[]}", File.ReadAllText(plain));
        }

        [Fact]
        public void WrongPassphraseOrAlteredCipherIsRefusedAndTheFileKept()
        {
            string plain = PlainFile("secret data"), encrypted = plain + ".ylv";
            var aes = new EncryptionAES();
            Assert.True(aes.EncryptFile("master", plain, encrypted));

            // A wrong passphrase sets IsDataTampered just as altered bytes do. The encrypted file
            // stays and no plain file is written.
            Assert.False(aes.DecryptFile("wrong", encrypted, plain));
            Assert.True(aes.IsDataTampered);
            Assert.True(File.Exists(encrypted));
            Assert.False(File.Exists(plain));

            byte[] bytes = File.ReadAllBytes(encrypted);
            // Flipping the lowest bit of the last byte changes the cipher by one bit, and
            // decryption with the right passphrase must still fail.
            bytes[bytes.Length - 1] ^= 1;
            File.WriteAllBytes(encrypted, bytes);
            Assert.False(aes.DecryptFile("master", encrypted, plain));
            Assert.True(aes.IsDataTampered);
            Assert.True(File.Exists(encrypted));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAndAnUnreadableFileKeepsTheDefaults()
        {
            string folder = Harness.NewHome();
            // With no settings file in the fresh home, Load returns false.
            Assert.False(new Settings().Load());
            var saved = new Settings
            {
                FirstRun = false,
                StoragePath = "/elsewhere/store.pwd",
                EncryptionTimerInMinutes = 42,
                AutoEncrypt = false,
                EncryptOnMinimize = true,
                DecryptedDataOnDisk = true
            };
            Assert.True(saved.Save());

            var loaded = new Settings();
            Assert.True(loaded.Load());
            // Comparing two object arrays checks all six saved properties in one assertion.
            Assert.Equal(new object[] { false, "/elsewhere/store.pwd", 42, false, true, true },
                new object[] { loaded.FirstRun, loaded.StoragePath, loaded.EncryptionTimerInMinutes, loaded.AutoEncrypt, loaded.EncryptOnMinimize, loaded.DecryptedDataOnDisk });

            // Overwriting settings.json with invalid JSON makes Load return false and keep the
            // defaults: a five-minute timer and Ylva.pwd in the home folder.
            File.WriteAllText(Path.Combine(folder, "settings.json"), "{ broken");
            var defaults = new Settings();
            Assert.False(defaults.Load());
            Assert.Equal(5, defaults.EncryptionTimerInMinutes);
            Assert.Equal(Path.Combine(folder, "Ylva.pwd"), defaults.StoragePath);
        }

        [Theory]
        [InlineData("one", "two")]
        [InlineData("", "")]
        public void SetPasswordDialogRefusesPasswordsThatDifferOrAreEmpty(string password, string repeated)
        {
            Harness.NewHome();
            var session = new EncryptionSession { MasterPassword = "master" };
            using (var dialog = new SetPasswordDialog(session, true))
            {
                dialog.Show();
                Harness.Type(dialog, "textBoxPassword", password);
                Harness.Type(dialog, "textBoxRepeatPassword", repeated);
                Harness.CloseMessageBox();
                Harness.Press(dialog, "buttonOK");
                // A DialogResult of None means pressing OK did not close the dialog. The unchanged
                // MasterPassword shows the session was left as it was.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Equal("master", session.MasterPassword);
            }
        }

        [Fact]
        public void ManagerReportsAFailedWriteAndAnUnknownEntry()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                // Pointing StoragePath into a folder that does not exist makes Preserve return
                // false and fill LastErrorMessage.
                Harness.Get<Settings>(window, "_settings").StoragePath = Path.Combine(folder, "missing", "store.pwd");
                StorageManager manager = Harness.Get<StorageManager>(window, "_storageManager");
                Assert.False(manager.Preserve(true));
                Assert.NotEmpty(manager.LastErrorMessage);
                // Replace returns false when the entry to replace, "Other", is not in the store,
                // which holds only "Mail".
                Assert.False(manager.Replace(new StorageEntry("Other", "", "", "", ""), new StorageEntry("New", "", "", "", "")));
            }
        }
    }
}
