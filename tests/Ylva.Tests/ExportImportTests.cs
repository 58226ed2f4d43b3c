/*
 * Exports and imports the store through StorageManager directly. It checks that a backup restores
 * titles, order and the hidden flag, and that an unreadable or empty backup is refused without
 * touching the store.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class ExportImportTests
    {
        [Fact]
        public void ExportWritesEveryEntryAndImportBringsThemBack()
        {
            string folder = Harness.NewHome();
            string backup = Path.Combine(folder, "backup.ybp");
            using (MainWindow window = Harness.StartWithEntry("master", "Mail"))
            {
                Harness.AddEntry(window, "Bank");
                StorageManager manager = Harness.Get<StorageManager>(window, "_storageManager");
                // Bank is hidden before the export, so the round trip must carry the flag.
                manager.Hide(manager.StorageInstance.Entries[1]);
                Assert.True(manager.Export(backup));

                manager.Delete(manager.StorageInstance.Entries[0]);
                // After Mail is deleted only Bank is left. The import yields exactly Mail and
                // Bank, so it replaces the entries rather than adding to them.
                Assert.True(manager.Import(backup));
                Assert.Equal(new[] { "Mail", "Bank" }, manager.StorageInstance.Entries.Select(e => e.Title));
                Assert.True(manager.StorageInstance.Entries[1].Hidden);
                // The list is rebuilt from the imported store and leaves out the hidden Bank.
                Assert.Equal("Mail", Harness.List(window).Items.Cast<ListViewItem>().Single().Text);

                File.WriteAllText(backup, "not a store");
                Assert.False(manager.Import(backup));
                Assert.NotEmpty(manager.LastErrorMessage);
                Assert.Equal(2, manager.StorageInstance.Entries.Count);

                File.WriteAllText(backup, "");
                Assert.False(manager.Import(backup));
                Assert.Equal(2, manager.StorageInstance.Entries.Count);
            }
        }
    }
}
