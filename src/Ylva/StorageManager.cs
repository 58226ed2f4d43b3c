using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Ylva
{
    /// <summary>
    /// Manages application data / storage 
    /// (Add / Remove / Export / Import / Hide ...)
    /// </summary>
    internal class StorageManager
    {
        // Read from the settings at each use, so a store moved in the preferences is written at
        // its new path.
        private string _path { get { return _settings.StoragePath; } }
        private IView _view;
        private Storage _storage;
        private Settings _settings;
        // Set when the file at _path could not be read, so it is not replaced by what memory holds.
        private string? _loadError;

        internal string LastErrorMessage { get; set; }
        /// <summary>
        /// Fixed from the settings at construction. Later changes to DecryptedDataOnDisk do not
        /// affect this instance.
        /// </summary>
        internal bool ReallyWriteToDisk { get; }
        
        internal StorageManager(IView view, Settings settings)
        {
            _view = view;
            _storage = new Storage();
            _settings = settings;
            ReallyWriteToDisk = settings.DecryptedDataOnDisk;
            // When the file exists, the view receives Render during construction.
            Load();
        }

        internal Storage StorageInstance { get { return _storage; } }

        internal bool Add(StorageEntry entry)
        {
            _storage.Entries.Add(entry);
            _view.Add(entry);
            // Memory and view are updated first. The return value reflects only the disk write,
            // which returns true without writing when ReallyWriteToDisk is false and the store
            // was read.
            return Preserve(this.ReallyWriteToDisk);
        }

        internal bool Duplicate(StorageEntry entry)
        {
            // The copy gets a new GuidID and Timestamp and is not hidden, whatever the source's
            // state.
            var newEntry = new StorageEntry(entry.Title + " (Copy)", entry.User, entry.Password, entry.Url, entry.Notes);
            _storage.Entries.Add(newEntry);
            _view.Add(newEntry);
            return Preserve(this.ReallyWriteToDisk);
        }

        internal bool Delete(StorageEntry entry)
        {
            // Remove matches by reference because StorageEntry does not override Equals. A
            // different instance with the same GuidID is not removed.
            _storage.Entries.Remove(entry);
            _view.Remove(entry);
            return Preserve(this.ReallyWriteToDisk);
        }

        internal void ClearEntriesFromMemory()
        {
            _storage.Entries.Clear();
        }

        /// <summary>
        /// Matches by GuidID and changes only the first match. If nothing matches, storage is still
        /// preserved.
        /// </summary>
        internal bool Hide(StorageEntry entry)
        {
            foreach (var item in _storage.Entries)
            {
                if (item.GuidID.Equals(entry.GuidID))
                {
                    item.Hidden = true;
                    _view.Hide(item);
                    break;
                }
            }
            return Preserve(this.ReallyWriteToDisk);
        }

        /// <summary>
        /// Unlike Hide, this does not notify the view.
        /// </summary>
        internal bool SetUnHidden(StorageEntry entry)
        {
            foreach (var item in _storage.Entries)
            {
                if (item.GuidID.Equals(entry.GuidID))
                {
                    item.Hidden = false;
                    break;
                }
            }
            return Preserve(this.ReallyWriteToDisk);
        }

        /// <summary>
        /// Keeps the entry's position in the list. Returns false without writing when oldEntry's
        /// GuidID is not found.
        /// </summary>
        internal bool Replace(StorageEntry oldEntry, StorageEntry newEntry)
        {
            var i = 0;
            var index = -1;
            foreach (var item in _storage.Entries)
            {
                if (item.GuidID.Equals(oldEntry.GuidID))
                {
                    index = i;
                    break;
                }
                i++;
            }

            if (index != -1)
            {
                _storage.Entries.RemoveAt(index);
                _storage.Entries.Insert(index, newEntry);
                _view.Replace(oldEntry, newEntry);
                return Preserve(this.ReallyWriteToDisk);
            }
            return false;
        }

        internal bool Export(string path)
        {
            try
            {
                // The export includes every entry, hidden ones too, exactly as held in memory.
                var data = JsonConvert.SerializeObject(_storage, Formatting.Indented);
                using StreamWriter output = new StreamWriter(path, false, Encoding.UTF8);
                output.Write(data);
                output.Close();
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// When reallyWrite is false, nothing is written and true is returned, unless the store
        /// could not be read at load.
        /// </summary>
        internal bool Preserve(bool reallyWrite)
        {
            try
            {
                if (_loadError != null)
                {
                    throw new IOException(_loadError);
                }
                if (reallyWrite)
                {
                    var data = JsonConvert.SerializeObject(_storage, Formatting.Indented);
                    using StreamWriter output = new StreamWriter(_path, false, Encoding.UTF8);
                    output.Write(data);
                    output.Close();
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }
            return true;
        }

        internal bool RemoveDataFromDisk()
        {
            try
            {
                if (_loadError != null)
                {
                    throw new IOException(_loadError);
                }
                File.Delete(_path);
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }
            return true;
        }

        internal bool Import(string path)
        {
            try
            {
                var json = File.ReadAllText(path);
                // Replaces the whole storage. The result is not written to disk here. An empty file
                // holds no storage and replaces nothing.
                _storage = JsonConvert.DeserializeObject<Storage>(json) ?? throw new JsonException("The file holds no storage.");
                _loadError = null;
                _view.Render(_storage);
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads storage from preset path
        /// </summary>
        /// <returns>True if OK</returns>
        private bool Load()
        {
            try
            {
                if (File.Exists(_path))
                {
                    var json = File.ReadAllText(_path);
                    _storage = JsonConvert.DeserializeObject<Storage>(json) ?? throw new JsonException("The file holds no storage.");
                    _view.Render(_storage);
                    // When decrypted data is not kept, the file is deleted right after reading, so
                    // the data lives only in memory.
                    if (!_settings.DecryptedDataOnDisk)
                    {
                        File.Delete(_path);
                    } 
                } else
                {
                    // A missing file leaves the storage empty.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure returns false. The file is kept: until an import replaces the storage,
                // writing or removing it fails with this message, so it is not overwritten.
                _loadError = "The store could not be read and is left as it is: " + ex.Message;
                LastErrorMessage = _loadError;
                return false;
            }
            return true;
        }
    }
}
