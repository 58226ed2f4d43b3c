/*
 * Checks when the store gets encrypted and how it is reopened: from the menu, by the idle timer,
 * on a session lock, on minimising, and after a change of master password. In the encrypted state
 * the plain store file is gone, the window shows nothing and holds no StorageManager. Decrypting
 * needs the master password, queued through Harness.AnswerPassword before the menu click.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Ylva.Tests
{
    public class SecurityTests
    {
        private static void AssertEncrypted(MainWindow window, string folder)
        {
            Assert.True(File.Exists(Path.Combine(folder, "Ylva.pwd.ylv")));
            Assert.False(File.Exists(Path.Combine(folder, "Ylva.pwd")));
            Assert.Empty(Harness.List(window).Items);
            Assert.Empty(Harness.Get<MenuItem>(window, "menuFavorites").MenuItems);
            Assert.Null(Harness.Get<StorageManager>(window, "_storageManager"));
            Assert.Equal("Encrypted", Harness.Status(window));
        }

        /// <summary>
        /// The answer is queued before the click because the prompt is modal. A wrong password's
        /// error box is closed by AnswerPassword.
        /// </summary>
        private static void Decrypt(MainWindow window, string password)
        {
            Harness.AnswerPassword(password);
            Harness.Click(window, "menuItemDecrypt");
        }

        [Fact]
        public void EncryptFromTheMenuThenDecryptWithTheMasterPasswordOnly()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemAddToFavorites");
                Harness.Click(window, "menuItemEncrypt");
                AssertEncrypted(window, folder);

                // A wrong password leaves everything encrypted.
                Decrypt(window, "wrong");
                AssertEncrypted(window, folder);

                Decrypt(window, "master");
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
                Assert.Equal("Mail", Harness.Get<MenuItem>(window, "menuFavorites").MenuItems[0].Text);
                Assert.Equal("Ready", Harness.Status(window));
                // Decrypting brings back the list, the favourite and the Ready status, and removes
                // the encrypted file.
                Assert.False(File.Exists(Path.Combine(folder, "Ylva.pwd.ylv")));
            }
        }

        [Fact]
        public void IdleTimerAndSessionLockEncrypt()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                // The private tick handler is called directly instead of waiting for the interval.
                // With default settings a tick encrypts.
                Harness.Call(window, "_timer_Tick", null, EventArgs.Empty);
                AssertEncrypted(window, folder);
                Decrypt(window, "master");

                // A session lock event, passed to the private handler, encrypts as well.
                Harness.Call(window, "SessionEventsCheck", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
                AssertEncrypted(window, folder);
            }
        }

        [Fact]
        public void MinimiseEncryptsWhenEncryptOnMinimizeIsOn()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            using (Process windowManager = Process.Start("openbox"))
            {
                // Only a window manager minimises a window.
                try
                {
                    // Gives openbox time to start before the window is minimised.
                    Thread.Sleep(1000);
                    Harness.Get<Settings>(window, "_settings").EncryptOnMinimize = true;
                    window.WindowState = FormWindowState.Minimized;
                    // The minimise goes through the window manager, so events are pumped for up to
                    // 100 × 20 ms = 2 s until the manager field is null.
                    for (int i = 0; i < 100 && Harness.Get<StorageManager>(window, "_storageManager") != null; i++)
                    {
                        Thread.Sleep(20);
                        Application.DoEvents();
                    }
                    AssertEncrypted(window, folder);
                }
                finally
                {
                    // Killed in finally so the window manager does not outlive a failing test.
                    windowManager.Kill();
                }
            }
        }

        [Fact]
        public void IdleTimerLeavesTheSessionAloneWhenAutoEncryptIsOff()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                // With auto-encrypt off, the same tick leaves the manager in place and writes no
                // encrypted file.
                Harness.Get<Settings>(window, "_settings").AutoEncrypt = false;
                Harness.Call(window, "_timer_Tick", null, EventArgs.Empty);
                Assert.NotNull(Harness.Get<StorageManager>(window, "_storageManager"));
                Assert.False(File.Exists(Path.Combine(folder, "Ylva.pwd.ylv")));
            }
        }

        /// <summary>
        /// The change dialog's handler is queued from inside the prompt's handler, so it only
        /// starts waiting once the current password is typed. OK on the prompt then opens the
        /// change dialog.
        /// </summary>
        private static void ChangeMasterPassword(MainWindow window, string current, string next)
        {
            Harness.OnDialog<PasswordDialog>(dialog =>
            {
                Harness.Type(dialog, "textBoxPassword", current);
                Harness.OnDialog<SetPasswordDialog>(change =>
                {
                    Harness.Type(change, "textBoxPassword", next);
                    Harness.Type(change, "textBoxRepeatPassword", next);
                    Harness.Press(change, "buttonOK");
                });
                Harness.Press(dialog, "buttonOK");
            });
            Harness.Click(window, "menuItemChangeMasterPassphrase");
        }

        [Fact]
        public void ChangedMasterPasswordOpensTheStoreAndTheOldOneNoLonger()
        {
            string folder = Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                ChangeMasterPassword(window, "master", "newer");
                Harness.Click(window, "menuItemEncrypt");

                // The old password no longer opens the store; the new one does.
                Decrypt(window, "master");
                AssertEncrypted(window, folder);
                Decrypt(window, "newer");
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
            }
        }

        [Fact]
        public void WrongCurrentPasswordChangesNothing()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                // A wrong current password brings an error box, closed by AnswerPassword, and the
                // session keeps its master password.
                Harness.AnswerPassword("wrong");
                Harness.Click(window, "menuItemChangeMasterPassphrase");
                Assert.Equal("master", Harness.Get<EncryptionSession>(window, "_aesSession").MasterPassword);
            }
        }
    }
}
