using System;
using System.IO;
using Newtonsoft.Json;

namespace Ylva
{
    /// <summary>
    /// The user's preferences, kept as JSON in a "Ylva" folder under the application-data folder,
    /// beside the default password store.
    /// </summary>
    internal class Settings
    {
        public bool FirstRun { get; set; } = true;
        public string StoragePath { get; set; } = Path.Combine(Folder, "Ylva.pwd");
        public int EncryptionTimerInMinutes { get; set; } = 5;
        public bool AutoEncrypt { get; set; } = true;
        public bool EncryptOnMinimize { get; set; }
        public bool DecryptedDataOnDisk { get; set; }

        private static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ylva"); }
        }

        private static string FilePath
        {
            get { return Path.Combine(Folder, "settings.json"); }
        }

        /// <summary>
        /// Creates the folder when needed. False when there is no file or it can't be read; the
        /// defaults then stay.
        /// </summary>
        internal bool Load()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                JsonConvert.PopulateObject(File.ReadAllText(FilePath), this);
            }
            catch
            {
                return false;
            }
            return true;
        }

        internal bool Save()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
