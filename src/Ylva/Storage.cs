using System.Collections.Generic;

namespace Ylva
{
    /// <summary>
    /// Represents storage with password entries. Contains everything that is stored in database file.
    /// </summary>
    internal class Storage
    {
        public List<StorageEntry> Entries { get; set; }
        public List<StorageEntry> Favorites { get; set; }
        /// <summary>
        /// Both lists start empty, so a new storage serializes as empty arrays.
        /// </summary>
        internal Storage()
        {
            Entries = new List<StorageEntry>();
            Favorites = new List<StorageEntry>();
        }
    }
}
