namespace Ylva
{
    //---------------------------------------------------
    // Favorite Manager
    //---------------------------------------------------
    // This class is to provide a favorite protocol
    // in which each entry can be marked as favorite.
    // In the storage, the favorite entries are kept
    // in a dedicated list.
    //-----------------------------------------------
    internal class FavoriteManager
    {
        #region privates
        private StorageManager _manager;
        private IView _view;
        #endregion

        #region constructor
        /// <summary>
        /// Favorites are matched by GuidID throughout, not by reference.
        /// </summary>
        internal FavoriteManager(StorageManager manager, IView view)
        {
            _manager = manager;
            _view = view;
        }
        #endregion

        #region methods
        //--------------------------------------
        // Add selected item as favorite.
        // This function first checks whether the item
        // has already been marked as favorite. If so,
        // then further processing for this item is aborted
        // and function returns successfully.
        // Copies the passed entry to favorites list.
        //--------------------------------------
        internal void AddAsFavorite(StorageEntry entry)
        {
            // Already marked as favorite? Check GUID
            foreach (StorageEntry fav in _manager.StorageInstance.Favorites)
            {
                // A duplicate GUID leaves the list, the disk and the menu untouched.
                if (fav.GuidID.Equals(entry.GuidID))
                {
                    // Found existing favorite entry, just return
                    return;
                }
            }

            // Add to internal storage
            _manager.StorageInstance.Favorites.Add(entry);
            // Each change is persisted first and the view is notified afterwards. If Preserve
            // throws, the list is already changed but the menu is not.
            _manager.Preserve(_manager.ReallyWriteToDisk);

            // Notify view that an item was added
            _view.AddToFavoritesMenu(entry);
        }
        //--------------------------------------
        // Remove given item from favorite menu
        // This function checks if the given entry
        // is actually found in favorites list and
        // if present, deletes it from the list.
        // Then, it removes the item from the UI.
        //--------------------------------------
        internal void RemoveFromFavorite(StorageEntry entry)
        {
            // Already marked as favorite? Check GUID
            foreach (StorageEntry fav in _manager.StorageInstance.Favorites)
            {
                // Only the first match is removed. Returning right after Remove is required,
                // because continuing the foreach over a modified List would throw.
                if (fav.GuidID.Equals(entry.GuidID))
                {
                    // Found existing favorite entry. Remove it
                    // from in-memory list
                    _manager.StorageInstance.Favorites.Remove(fav);
                    // An entry that is not in the list causes no save and no UI call.
                    _manager.Preserve(_manager.ReallyWriteToDisk);

                    // Notify view to remove the item menu in UI
                    _view.RemoveFavoriteFromMenu(entry);

                    return;
                }
            }
        }
        //--------------------------------------
        // Deletes overall favorites from in-memory storage.
        // First, we delete all menu items for favorite menu
        // in UI and afterwards clear our list.
        //--------------------------------------
        internal void ClearFavoritesFromMemory()
        {
            // Clear whole favorite menu items from view and list
            foreach (StorageEntry entry in _manager.StorageInstance.Favorites)
            {
                // The menu is cleared before the list, because once the list is cleared there is
                // nothing left to enumerate. Nothing is persisted here, so the stored favorites on
                // disk are unchanged.
                _view.RemoveFavoriteFromMenu(entry);
            }

            // Delete all favorites from in-memory
            _manager.StorageInstance.Favorites.Clear();
        }
        //--------------------------------------
        // Check if given entry is part of favorites
        // This function checks the params GUID against
        // the GUIDs in the favorites list and returns
        // true if found, and false if not.
        //--------------------------------------
        internal bool IsFavorite(StorageEntry entry)
        {
            // Is item among favorites?
            foreach (StorageEntry favoriteEntry in _manager.StorageInstance.Favorites)
            {
                if (favoriteEntry.GuidID.Equals(entry.GuidID))
                {
                    return true;
                }
            }

            return false;
        }

        //-----------------------------------------------------
        // This function updates the fields and values of an
        // entry within the favorites menu.
        //-----------------------------------------------------
        internal void UpdateFavorite(StorageEntry oldEntry, StorageEntry updatedEntry)
        {
            // The counter tracks the index of fav, which allows an indexed replacement. Assigning
            // an element does not stop the running enumeration, and the method returns right after
            // it.
            int counter = 0;
            foreach (StorageEntry fav in _manager.StorageInstance.Favorites)
            {
                // Search for old entry in the favorites list
                if (fav.GuidID.Equals(oldEntry.GuidID))
                {
                    // Update favorites list
                    _manager.StorageInstance.Favorites[counter] = updatedEntry;
                    // If oldEntry's GUID is not present, nothing is saved and the UI is not
                    // touched.
                    _manager.Preserve(_manager.ReallyWriteToDisk);

                    // Update UI
                    _view.UpdateFavorite(oldEntry, updatedEntry);
                    return;
                }
                counter++;
            }
        }
        #endregion
    }

}
