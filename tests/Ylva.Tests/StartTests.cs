/*
 * xUnit tests that drive the main window through the Harness helper to check what happens at
 * startup. The cases are a first run, a plain store left without its encrypted copy, a later run
 * with no store on disk, a damaged plain store, encryption on Exit, and the master password prompt
 * at the next start. Each test first calls Harness.NewHome to get a fresh home folder. Where a
 * test expects a dialog during startup, it registers the answer before Harness.Start, because the
 * window opens its prompts while starting.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsAnEmptyListAndReady()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.Start())
            {
                Assert.Empty(Harness.List(window).Items);
                Assert.Equal("Ready", Harness.Status(window));
            }
        }

        [Fact]
        public void PlainStoreWithoutEncryptedFileIsRecoveredWithMasterPasswordYlva()
        {
            string folder = Harness.NewHome();
            // StartWithEntry creates a session with master password "master" and one entry named
            // "Mail".
            using (MainWindow crashed = Harness.StartWithEntry("master", "Mail"))
            {
                // What a session leaves on disk when it dies before Exit.
                Harness.Get<StorageManager>(crashed, "_storageManager").Preserve(true);
                Harness.Get<Settings>(crashed, "_settings").Save();
            }
            // The crash leaves only the plain Ylva.pwd and no encrypted .ylv copy, which is the
            // case the recovery path handles.
            Assert.False(File.Exists(Path.Combine(folder, "Ylva.pwd.ylv")));

            // Registered before Start so that a message box shown during startup is dismissed and
            // Start can return.
            Harness.CloseMessageBox();
            using (MainWindow window = Harness.Start())
            {
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
                // The recovered session uses the master password "ylva", not the "master" that
                // created the entry.
                Assert.Equal("ylva", Harness.Get<EncryptionSession>(window, "_aesSession").MasterPassword);
            }
        }

        [Fact]
        public void ALaterRunWithNoStoreOnDiskStartsEmptyAndTakesEntries()
        {
            Harness.NewHome();
            using (MainWindow earlier = Harness.Start())
            {
                // What a session killed with decrypted data kept off disk leaves: settings only.
                Harness.Get<Settings>(earlier, "_settings").FirstRun = false;
                Harness.Get<Settings>(earlier, "_settings").Save();
            }

            using (MainWindow window = Harness.Start())
            {
                Harness.AddFirstEntry(window, "master", "Mail", "bob", "pw1", "");
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
            }
        }

        /// <summary>
        /// The test runs twice: once with an empty store (0 bytes kept) and once with only the
        /// first 40 bytes.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(40)]
        public void AnUnreadablePlainStoreIsReportedAndNotOverwritten(int bytesKept)
        {
            string folder = Harness.NewHome();
            string store = Path.Combine(folder, "Ylva.pwd");
            using (MainWindow crashed = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.Get<StorageManager>(crashed, "_storageManager").Preserve(true);
                Harness.Get<Settings>(crashed, "_settings").Save();
            }
            // A save cut short leaves an empty or a truncated store.
            byte[] cut = File.ReadAllBytes(store).Take(bytesKept).ToArray();
            File.WriteAllBytes(store, cut);

            string firstCaption = null;
            // The caption of the first form opened during startup is recorded, and that form and a
            // following message box are closed so startup can go on.
            Harness.OnDialog<Form>(box =>
            {
                firstCaption = box.Text;
                box.Close();
                Harness.CloseMessageBox();
            });
            using (MainWindow window = Harness.Start())
            {
                Assert.Equal("Ylva Error", firstCaption);
                Harness.CloseMessageBox();
                Harness.AddEntry(window, "Bank");
                // Adding an entry must leave the damaged store byte for byte as it was, so a save
                // does not replace what was left on disk.
                Assert.Equal(cut, File.ReadAllBytes(store));
            }
        }

        [Fact]
        public void ExitEncryptsAndTheNextStartAsksForTheMasterPassword()
        {
            string folder = Harness.NewHome();
            // No using block, because clicking Exit ends this window itself.
            MainWindow first = Harness.StartWithEntry("master", "Mail");
            Harness.Click(first, "menuItemExit");
            Assert.True(File.Exists(Path.Combine(folder, "Ylva.pwd.ylv")));
            Assert.False(File.Exists(Path.Combine(folder, "Ylva.pwd")));

            // The password prompt appears inside Start, so its answer is queued first.
            Harness.AnswerPassword("master");
            using (MainWindow window = Harness.Start())
            {
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
            }
        }

        [Fact]
        public void WrongPasswordAtStartLeavesTheSessionEncrypted()
        {
            Harness.NewHome();
            Harness.Click(Harness.StartWithEntry("master", "Mail"), "menuItemExit");

            Harness.AnswerPassword("wrong");
            using (MainWindow window = Harness.Start())
            {
                // With the wrong password, no entries are loaded, the status reads Encrypted and
                // Decrypt stays enabled.
                Assert.Empty(Harness.List(window).Items);
                Assert.Equal("Encrypted", Harness.Status(window));
                Assert.True(Harness.Get<MenuItem>(window, "menuItemDecrypt").Enabled);
            }
        }

        [Fact]
        public void CancelAtTheMasterPasswordPromptClosesTheProgram()
        {
            Harness.NewHome();
            Harness.Click(Harness.StartWithEntry("master", "Mail"), "menuItemExit");

            Harness.OnDialog<PasswordDialog>(dialog => Harness.Press(dialog, "buttonCancel"));
            MainWindow window = Harness.Start();
            // Cancelling the prompt makes Start return a window that is already disposed, which is
            // how a closed program shows here.
            Assert.True(window.IsDisposed);
        }
    }
}
