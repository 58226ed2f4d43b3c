/*
 * Drives a real MainWindow through Harness to check the entry commands: add, edit, delete,
 * duplicate, copy, QR code, hide and search. Each test starts from an empty settings folder with a
 * window whose first Add New also sets the master password. A click that opens a modal dialog
 * returns only after that dialog closes. So every dialog is answered by a handler queued with
 * OnDialog before the click.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZXing;

namespace Ylva.Tests
{
    public class EntryTests
    {
        /// <summary>
        /// Reads the private field anew on each call. While the store is encrypted that field is
        /// null, and this call throws.
        /// </summary>
        private static Storage Store(MainWindow window)
        {
            return Harness.Get<StorageManager>(window, "_storageManager").StorageInstance;
        }

        [Fact]
        public void FirstAddNewSetsTheMasterPasswordThenAddsTheEntry()
        {
            Harness.NewHome();
            // StartWithEntry answers the master-password dialog that the first Add New opens, and
            // from inside that handler it queues the entry dialog that follows.
            using (MainWindow window = Harness.StartWithEntry("master", "Mail", "bob", "pw1", "https://mail.example"))
            {
                Assert.Equal("master", Harness.Get<EncryptionSession>(window, "_aesSession").MasterPassword);
                Harness.AddEntry(window, "Bank");
                // Rows keep the order in which entries were added. A second Add New no longer asks
                // for a master password, since AddEntry queues no answer for one.
                Assert.Equal(new[] { "Mail", "Bank" }, Harness.List(window).Items.Cast<ListViewItem>().Select(i => i.Text));
                StorageEntry mail = Store(window).Entries[0];
                Assert.Equal(new[] { "Mail", "bob", "pw1", "https://mail.example" }, new[] { mail.Title, mail.User, mail.Password, mail.Url });
            }
        }

        [Fact]
        public void ARefusedMasterPasswordDialogIsDisposedAndAddNewStillWorks()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.Start())
            {
                // Kept outside the handler so the dialog can be checked after its modal loop has
                // returned.
                SetPasswordDialog refused = null;
                Harness.OnDialog<SetPasswordDialog>(dialog =>
                {
                    refused = dialog;
                    // Two different passwords make OK refuse with a message box. That box is
                    // modal, so its closer is queued before OK is pressed, and Cancel then closes
                    // the dialog without a master password.
                    Harness.Type(dialog, "textBoxPassword", "Alpha-1");
                    Harness.Type(dialog, "textBoxRepeatPassword", "Alpha-2");
                    Harness.CloseMessageBox();
                    Harness.Press(dialog, "buttonOK");
                    Harness.Press(dialog, "buttonCancel");
                });
                Harness.Click(window, "menuItemAddNewEntry");
                // Left to the finalizer, a dialog that showed an error box can throw there under
                // Mono and end the program.
                Assert.True(refused.IsDisposed);
                // Forcing collections with finalizers run in between makes any fault in a dialog's
                // finalizer surface inside this test rather than in a later one.
                for (int i = 0; i < 2; i++)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // The master password is still unset, so this Add New asks again, and this time
                // Alpha-1 is typed in both boxes.
                Harness.AddFirstEntry(window, "Alpha-1", "Mail", "bob", "pw1", "https://mail.example");
                Assert.Equal("Mail", Harness.List(window).Items[0].Text);
            }
        }

        [Fact]
        public void EditChangesTheRowInPlaceAndItsFavourite()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.AddEntry(window, "Bank");
                Harness.Select(window, 0);
                // Mail, selected at index 0, becomes a favourite so the test can see that the
                // favourites menu and store follow the edit.
                Harness.Click(window, "menuItemAddToFavorites");
                StorageEntry old = Store(window).Entries[0];

                Harness.OnDialog<AddEditDialog>(dialog =>
                {
                    Assert.Equal("Mail", Harness.Get<TextBox>(dialog, "textBoxTitle").Text);
                    Harness.Type(dialog, "textBoxTitle", "Webmail");
                    Harness.Press(dialog, "buttonOK");
                });
                Harness.Click(window, "menuItemEditEntry");

                ListViewItem row = Harness.List(window).Items[0];
                StorageEntry edited = Store(window).Entries[0];
                Assert.Equal("Webmail", row.Text);
                // Editing stores a new StorageEntry with a new GuidID in the same place. The row's
                // Tag is pointed at that new object, not the old one.
                Assert.Same(edited, row.Tag);
                Assert.NotEqual(old.GuidID, edited.GuidID);
                // The favourite is rewritten to the new title both in the menu and in the store.
                Assert.Equal("Webmail", Harness.Get<MenuItem>(window, "menuFavorites").MenuItems[0].Text);
                Assert.Equal("Webmail", Store(window).Favorites[0].Title);
            }
        }

        [Fact]
        public void DeleteRemovesOrOnlyHidesOrLeavesTheEntry()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.AddEntry(window, "Bank");
                Harness.AddEntry(window, "Shop");

                Harness.Select(window, 0);
                Harness.OnDialog<ConfirmDialog>(dialog => Harness.Press(dialog, "buttonNo"));
                Harness.Click(window, "menuItemDeleteEntry");
                Assert.Equal(3, Harness.List(window).Items.Count);

                // Mail is still selected. It is made a favourite first so that deleting it must
                // also clear the favourite from both the store and the menu.
                Harness.Click(window, "menuItemAddToFavorites");
                Harness.OnDialog<ConfirmDialog>(dialog => Harness.Press(dialog, "buttonYes"));
                Harness.Click(window, "menuItemDeleteEntry");
                Assert.Equal(new[] { "Bank", "Shop" }, Store(window).Entries.Select(e => e.Title));
                Assert.Empty(Store(window).Favorites);
                Assert.Empty(Harness.Get<MenuItem>(window, "menuFavorites").MenuItems);

                Harness.Select(window, 0);
                Harness.OnDialog<ConfirmDialog>(dialog =>
                {
                    // With hide only, Yes keeps Bank (now at index 0) in the store but marks it
                    // hidden, so it leaves the list and only Shop stays visible.
                    Harness.Get<CheckBox>(dialog, "checkBoxHideOnly").Checked = true;
                    Harness.Press(dialog, "buttonYes");
                });
                Harness.Click(window, "menuItemDeleteEntry");
                Assert.Equal("Shop", Harness.List(window).Items.Cast<ListViewItem>().Single().Text);
                Assert.True(Store(window).Entries[0].Hidden);
            }
        }

        [Fact]
        public void DuplicateAddsACopyWithANewId()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail", "bob", "pw1"))
            {
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemDuplicateEntry");
                StorageEntry source = Store(window).Entries[0], copy = Store(window).Entries[1];
                // The copy's title is the source title with " (Copy)" added; its user, password
                // and URL are taken over unchanged, and its GuidID is new.
                Assert.Equal("Mail (Copy)", Harness.List(window).Items[1].Text);
                Assert.Equal(new[] { source.User, source.Password, source.Url }, new[] { copy.User, copy.Password, copy.Url });
                Assert.NotEqual(source.GuidID, copy.GuidID);
            }
        }

        [Fact]
        public void CopyCommandsPutTheFieldOnTheClipboardAndEmptyFieldsDisableThem()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail", "bob", "pw1", "https://mail.example"))
            {
                Harness.Select(window, 0);
                // Each copy command puts one field on the clipboard and names both the entry and
                // the field in the status bar.
                Harness.Click(window, "menuItemCopyPassword");
                Assert.Equal("pw1", Clipboard.GetText());
                Assert.Equal("Mail password copied to clipboard", Harness.Status(window));
                Harness.Click(window, "menuItemContextCopyUsername");
                Assert.Equal("bob", Clipboard.GetText());
                Harness.Click(window, "menuItemCopyUrl");
                Assert.Equal("https://mail.example", Clipboard.GetText());
                Assert.Equal("Mail URL copied to clipboard", Harness.Status(window));

                // Selecting an entry with an empty user, password and URL turns off the copy and
                // QR code commands. The item name is passed as the assertion message, so a failure
                // says which item.
                Harness.AddEntry(window, "Note", "", "", "");
                Harness.Select(window, 1);
                foreach (string item in new[] { "menuItemCopyPassword", "menuItemCopyUsername", "menuItemCopyUrl", "menuItemContextCopyPassword", "menuItemPasswordAsQRCode" })
                {
                    Assert.False(Harness.Get<MenuItem>(window, item).Enabled, item);
                }
            }
        }

        [Fact]
        public void PasswordAsQRCodeShowsACodeThatReadsAsThePassword()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail", "bob", "Tr0ub4dor&3"))
            {
                Harness.Select(window, 0);
                // Read inside the handler, since the dialog is closed by the time the click
                // returns.
                string read = null, caption = null;
                Harness.OnDialog<QRCodeDialog>(dialog =>
                {
                    caption = dialog.Text;
                    // ZXing decodes the picture box image. If nothing is found, ?. leaves read
                    // null and the assertion below fails.
                    read = new BarcodeReader().Decode((Bitmap)Harness.Get<PictureBox>(dialog, "pictureBoxCode").Image)?.Text;
                    dialog.Close();
                });
                Harness.Click(window, "menuItemPasswordAsQRCode");
                Assert.Equal("Mail", caption);
                Assert.Equal("Tr0ub4dor&3", read);
            }
        }

        [Fact]
        public void HiddenEntriesLeaveTheListAndShowHiddenBringsThemBack()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.AddEntry(window, "Bank");
                Harness.AddEntry(window, "Shop");
                // On a visible entry, menuItemEntryUnhide hides it. Mail goes, Bank moves to index
                // 0 and is hidden through menuItemUnhide.
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemEntryUnhide");
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemUnhide");
                Assert.Equal("Shop", Harness.List(window).Items.Cast<ListViewItem>().Single().Text);
                Assert.Equal(3, Store(window).Entries.Count(e => e.Hidden) + 1);

                // Show Hidden Entries toggles: one click lists all three, the next hides the two
                // again.
                Harness.Click(window, "menuItemShowHiddenEntries");
                Assert.Equal(3, Harness.List(window).Items.Count);
                Harness.Click(window, "menuItemShowHiddenEntries");
                Assert.Equal("Shop", Harness.List(window).Items.Cast<ListViewItem>().Single().Text);

                Harness.Click(window, "menuItemShowHiddenEntries");
                ListViewItem mail = Harness.List(window).Items.Cast<ListViewItem>().First(i => i.Text == "Mail");
                // Selecting directly and pumping events lets the window update its menus. For a
                // hidden entry the same item reads Unhide and clears the flag.
                mail.Selected = true;
                Application.DoEvents();
                Assert.Equal("Unhide", Harness.Get<MenuItem>(window, "menuItemEntryUnhide").Text);
                Harness.Click(window, "menuItemEntryUnhide");
                Assert.False(Store(window).Entries[0].Hidden);
            }
        }

        [Fact]
        public void SearchHighlightsMatchingTitlesAndEscapeClearsIt()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.AddEntry(window, "Gmail");
                Harness.AddEntry(window, "Bank");
                TextBox search = Harness.Get<TextBox>(window, "textBoxSearch");
                // Matching ignores case and surrounding spaces and finds the text anywhere in a
                // title. So " MAIL " turns both Mail and Gmail green, and Bank stays white.
                search.Text = " MAIL ";
                Assert.Equal(new[] { Color.LawnGreen, Color.LawnGreen, Color.White }, Harness.List(window).Items.Cast<ListViewItem>().Select(i => i.BackColor));

                // The private key handler is called directly with Escape, which clears the search
                // box and resets every row to white.
                Harness.Call(window, "MainWindow_KeyDown", window, new KeyEventArgs(Keys.Escape));
                Assert.Equal("", search.Text);
                Assert.All(Harness.List(window).Items.Cast<ListViewItem>(), i => Assert.Equal(Color.White, i.BackColor));
            }
        }
    }
}
