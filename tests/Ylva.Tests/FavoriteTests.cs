/*
 * Checks the favourites menu built from stored favourites: adding and removing them, and what
 * clicking a favourite does with or without a password.
 */
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class FavoriteTests
    {
        [Fact]
        public void FavoritesMenuListsFavouritesAndCopiesTheirPassword()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Mail", "bob", "pw1"))
            {
                Menu favorites = Harness.Get<MenuItem>(window, "menuFavorites");
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemAddToFavorites");
                // Once the selected entry is a favourite, the add command is disabled. Calling
                // AddAsFavorite directly again still leaves a single menu item.
                Assert.False(Harness.Get<MenuItem>(window, "menuItemAddToFavorites").Enabled);
                Harness.Get<FavoriteManager>(window, "_favoriteManager").AddAsFavorite((StorageEntry)Harness.List(window).Items[0].Tag);
                Assert.Equal("Mail", ((MenuItem)Assert.Single(favorites.MenuItems)).Text);

                // Clicking a favourite copies its password.
                favorites.MenuItems[0].PerformClick();
                Assert.Equal("pw1", Clipboard.GetText());

                // Mail is still selected, so removing it clears both the menu and the stored
                // favourites.
                Harness.Click(window, "menuItemRemoveFromFavorites");
                Assert.Empty(favorites.MenuItems);
                Assert.Empty(Harness.Get<StorageManager>(window, "_storageManager").StorageInstance.Favorites);
            }
        }

        [Fact]
        public void FavouriteWithoutPasswordOpensTheEditDialog()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.StartWithEntry("master", "Note", "bob", ""))
            {
                Harness.Select(window, 0);
                Harness.Click(window, "menuItemContextAddToFavorites");
                string edited = null;
                Harness.OnDialog<AddEditDialog>(dialog =>
                {
                    edited = Harness.Get<TextBox>(dialog, "textBoxTitle").Text;
                    Harness.Press(dialog, "buttonCancel");
                });
                // With an empty password, clicking the favourite opens the edit dialog for that
                // entry instead of copying.
                Harness.Get<MenuItem>(window, "menuFavorites").MenuItems[0].PerformClick();
                Assert.Equal("Note", edited);
            }
        }
    }
}
