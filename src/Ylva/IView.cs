namespace Ylva
{
    /// <summary>
    /// What the managers and the preferences dialog ask of the main window.
    /// </summary>
    internal interface IView
    {
        void Render(Storage storage);
        void Add(StorageEntry entry);
        void Remove(StorageEntry entry);
        void Replace(StorageEntry oldEntry, StorageEntry newEntry);
        void Hide(StorageEntry entry);
        void RemoveFavoriteFromMenu(StorageEntry entry);
        void UpdateFavorite(StorageEntry oldEntry, StorageEntry newEntry);
        void AddToFavoritesMenu(StorageEntry entry);
        void RestartEncryptionTimer(int newIntervalInMinutes);
        void PreserveDataToDisk();
        void RemoveDataFromDisk();
    }
}
