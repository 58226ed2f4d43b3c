using System;
using System.Security.Cryptography;
using System.Linq;

namespace Ylva
{
    /// <summary>
    /// Derives AES keys from a passphrase with PBKDF2, using HMAC-SHA1 as Rfc2898DeriveBytes
    /// defaults to. The same passphrase, salt and iteration count always produce the same key.
    /// </summary>
    class EncryptionKey
    {
        #region privates

        string _passphrase;
        /// <summary>
        /// Changing this value makes every existing file and stored key impossible to derive again.
        /// </summary>
        const int ITERATIONS = 100000;
        byte[] _salt;
        #endregion
        #region constructor

        internal EncryptionKey(string passphrase)
        {
            _passphrase = passphrase;
        }
        #endregion
        #region properties

        /// <summary>
        /// Null until GetNew() has been called.
        /// </summary>
        internal byte[] Salt { get { return _salt; } }
        #endregion
        #region methods

        /// <summary>
        /// Does not change Salt. It is used to rebuild the key for decryption.
        /// </summary>
        internal byte[] GetNew(byte[] salt)
        {
            // Generate
            Rfc2898DeriveBytes deriveBytes =
                new Rfc2898DeriveBytes(_passphrase, salt, ITERATIONS);

            byte[] key = deriveBytes.GetBytes(EncryptionConstants.KEY_SIZE);
            deriveBytes.Reset();

            return key;
        }

        /// <summary>
        /// A new random salt is created on every call and replaces the stored Salt, so each call
        /// gives a different key.
        /// </summary>
        internal byte[] GetNew()
        {
            byte[] salt = new byte[EncryptionConstants.SALT_SIZE];

            // Generate salt
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }
            _salt = salt;

            // Generate
            Rfc2898DeriveBytes deriveBytes =
                new Rfc2898DeriveBytes(_passphrase, salt, ITERATIONS);

            byte[] key = deriveBytes.GetBytes(EncryptionConstants.KEY_SIZE);
            deriveBytes.Reset();

            return key;
        }

        /// <summary>
        /// Returns true when PBKDF2 of the passphrase with the given salt matches key. A key length
        /// other than KEY_SIZE never matches.
        /// </summary>
        static internal bool VerifyPassphrase(
            string passphrase,
            byte[] salt,
            byte[] key)
        {

            bool ok = false;

            // Generate hash based on the supplied passphrase and predefined salt
            using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(passphrase, salt, ITERATIONS))
            {
                // Load hash of master passphrase into byte array for comparison
                ok = deriveBytes.GetBytes(EncryptionConstants.KEY_SIZE).SequenceEqual(key);
            }

            return ok;
        }
        #endregion
    }

    /// <summary>
    /// This static class only holds constants for encryption use.
    /// </summary>
    static class EncryptionConstants
    {
        // The file extension used for encrypted files.
        static internal string ENCRYPTED_FILE_EXTENSION = ".ylv";

        // The IV, salt and key sizes for AES-256.
        static internal int IV_SIZE = 16;
        /// <summary>
        /// Written and read as raw bytes in the file header. Changing any of these sizes breaks
        /// existing files.
        /// </summary>
        static internal int SALT_SIZE = 8;
        static internal int KEY_SIZE = 32;

        // We use a 256bit HMAC.
        static internal int DATA_INTEGRITY_HASH_SIZE = 32;

        // First, we store a magic header of eight bytes.
        static internal byte[] MAGIC_HEADER = { 4, 6, 3, 9, 6, 6, 6, 2 };
        static internal int MAGIC_HEADER_SIZE = 8;
    }
}
