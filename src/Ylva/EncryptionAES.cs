using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace Ylva
{
    /// <summary>
    /// Encrypts a file into a single blob laid out as magic header, IV, salt, HMAC and cipher, and
    /// reverses it. Failures are reported through a false return plus GetLastErrorMessage rather
    /// than exceptions.
    /// </summary>
    class EncryptionAES
    {
        #region privates

        /// <summary>
        /// Holds the message of the most recent failure. A later success leaves it in place.
        /// </summary>
        string _LastErrorMessage;
        /// <summary>
        /// Set only by DecryptFile, and only after the header has been read and the HMAC compared.
        /// An exception raised earlier leaves the previous value in place.
        /// </summary>
        bool _IsDataTampered;
        #endregion
        #region methods

        internal EncryptionKey CreateKey(string passphrase)
        {
            return new EncryptionKey(passphrase);
        }

        /// <summary>
        /// Rebuilds the key with a salt read from the file, so the same passphrase gives the same
        /// key that EncryptFile used.
        /// </summary>
        private byte[] ProcessKeyWithSalt(string passphrase, byte[] salt)
        {
            EncryptionKey key = new EncryptionKey(passphrase);
            return key.GetNew(salt);
        }

        /// <summary>
        /// A fresh random IV for every file is needed because CBC with a repeated key and IV would
        /// give equal cipher prefixes for equal plaintext prefixes.
        /// </summary>
        internal byte[] GetRandom16IV()
        {
            byte[] iv = new byte[EncryptionConstants.IV_SIZE];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(iv);
            return iv;
        }

        #endregion

        #region properties

        internal string EncryptedFileExtension
        {
            get { return EncryptionConstants.ENCRYPTED_FILE_EXTENSION; }
        }

        internal bool IsDataTampered { get { return _IsDataTampered; } }

        #endregion

        #region protocol

        internal string GetLastErrorMessage() { return _LastErrorMessage; }

        /// <summary>
        /// Returns true only after the output is fully written and the input deleted. Any exception
        /// returns false and stores its message.
        /// </summary>
        internal bool EncryptFile(string passphrase, string inputpath, string outputpath)
        {
            try
            {
                EncryptionKey ek = CreateKey(passphrase);
                // GetNew without arguments creates a new random salt and stores it on ek. Because
                // of this, ek.Salt can only be read after this call.
                byte[] key = ek.GetNew();
                byte[] IV = GetRandom16IV();

                // The whole file is loaded into memory, so the file size is limited by available
                // memory.
                byte[] plain = File.ReadAllBytes(inputpath);
                byte[] cipher = Encrypt(plain, key, IV);

                // The cipher contains the encrypted data and therefore we can use it
                // as input for the HMAC.
                byte[] hash = EncryptionDataIntegrity.GetHMACHash(cipher, key);

                // FileMode.Create truncates an existing output file. If an exception occurs after
                // this point, a partial output remains on disk.
                using FileStream filestream = new FileStream(outputpath, FileMode.Create, FileAccess.Write);

                // The final file layout will look like this:
                // [MAGIC][IV][SALT][HMAC][CIPHER...]

                // Write magic header
                filestream.Write(EncryptionConstants.MAGIC_HEADER, 0, EncryptionConstants.MAGIC_HEADER_SIZE);

                // Write the randomly chosen iv used for this encryption
                filestream.Write(IV, 0, EncryptionConstants.IV_SIZE);

                // Write salt used for this encryption to mitigate brute force attacks
                // i.e. an attacker cannot use the same rainbow table for all files.
                // The salt is used to generate the key.
                filestream.Write(ek.Salt, 0, EncryptionConstants.SALT_SIZE);

                // Write the HMAC
                filestream.Write(hash, 0, EncryptionConstants.DATA_INTEGRITY_HASH_SIZE);

                // Write the cipher
                filestream.Write(cipher, 0, cipher.Length);

                // All bytes are written at this point. Close the stream.
                filestream.Close();

                // Finally, delete plaintext file.
                File.Delete(inputpath);

                // The plaintext is deleted only after Close has succeeded, so a failed write never
                // loses the only copy.
                return true;
            }
            catch (Exception ex)
            {
                _LastErrorMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// The output is always a whole number of 16-byte blocks under the default PKCS7 padding.
        /// For example, 20 bytes of plaintext give 32 bytes of cipher, and an empty input gives 16
        /// bytes.
        /// </summary>
        byte[] Encrypt(byte[] plain, byte[] key, byte[] IV)
        {
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = key;
                aes.IV = IV;
                // CBC is the default mode, but let's set it anyway
                aes.Mode = CipherMode.CBC;

                ICryptoTransform cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV);

                // Encrypt
                using (MemoryStream writeMemoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(writeMemoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plain, 0, plain.Length);
                        // Writes the padded final block. Without it, the last partial block would
                        // be missing from the output.
                        cryptoStream.FlushFinalBlock();
                    }

                    return writeMemoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// The read order below must match the write order in EncryptFile exactly. The magic header
        /// is read but never compared.
        /// </summary>
        internal bool DecryptFile(string passphrase, string inputpath, string outputpath)
        {
            try
            {
                byte[] iv = new byte[EncryptionConstants.IV_SIZE];
                byte[] salt = new byte[EncryptionConstants.SALT_SIZE];
                byte[] magicHdr = new byte[EncryptionConstants.MAGIC_HEADER_SIZE];
                byte[] hmac = new byte[EncryptionConstants.DATA_INTEGRITY_HASH_SIZE];

                // Read the header from the file
                using FileStream fs = new FileStream(inputpath, FileMode.Open, FileAccess.ReadWrite);
                // Each header read assumes the full count is returned. A file shorter than the
                // header leaves the remaining bytes zero, which makes the HMAC check fail.
                fs.Read(magicHdr, 0, EncryptionConstants.MAGIC_HEADER_SIZE);
                fs.Read(iv, 0, EncryptionConstants.IV_SIZE);
                fs.Read(salt, 0, EncryptionConstants.SALT_SIZE);
                fs.Read(hmac, 0, EncryptionConstants.DATA_INTEGRITY_HASH_SIZE);

                // From the previously extracted salt, process
                // the passphrase to generate the AES key with it
                byte[] key = ProcessKeyWithSalt(passphrase, salt);

                // Read the cipher
                byte[] cipher = ReadAllBytesFromStream(fs);

                // The cipher is used as input for the HMAC. Hash it.
                byte[] hmac_check = EncryptionDataIntegrity.GetHMACHash(cipher, key);

                // The HMAC is checked before any decryption, so a wrong passphrase or altered
                // cipher is reported as tampering and no padding error is raised.
                fs.Close();

                // Validate the integrity of the cipher. If it was tampered with,
                // set some internal flag and leave the encrypted file untouched.
                if (!EncryptionDataIntegrity.VerifyHash(hmac_check, hmac))
                {
                    // The encrypted file is kept, because the function returns before the delete.
                    _IsDataTampered = true;
                    _LastErrorMessage = "The integrity check of the encrypted data failed.";

                    return false;
                }
                else
                {
                    _IsDataTampered = false;
                }

                // Decryption happens only after a successful integrity check, so the plaintext
                // file is never written from unverified data.
                byte[] plain = Decrypt(cipher, key, iv);
                File.WriteAllBytes(outputpath, plain);

                // Finally, delete encrypted file.
                File.Delete(inputpath);

                return true;
            }
            catch (Exception ex)
            {
                _LastErrorMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Reads from the stream's current position to its end. For DecryptFile, this is everything
        /// after the HMAC.
        /// </summary>
        byte[] ReadAllBytesFromStream(Stream stream)
        {
            const int BUFSIZE = 32768;
            byte[] buffer = new byte[BUFSIZE];
            int bytesRead;
            byte[] data;

            using (var ms = new MemoryStream())
            {
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }

                data = ms.ToArray();
            }

            return data;
        }

        /// <summary>
        /// Fails with a CryptographicException if the padding is invalid. DecryptFile catches this
        /// and returns false.
        /// </summary>
        byte[] Decrypt(byte[] cipher, byte[] key, byte[] IV)
        {
            ICryptoTransform cryptoTransform;
            MemoryStream finalDecryptedMemoryStream;

            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = key;
                aes.IV = IV;
                aes.Mode = CipherMode.CBC;
                cryptoTransform = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream cipherMemoryStreamToBeDecrypted = new MemoryStream(cipher))
                {
                    using (CryptoStream decryptedCryptoStream = new CryptoStream(cipherMemoryStreamToBeDecrypted, cryptoTransform, CryptoStreamMode.Read))
                    {
                        finalDecryptedMemoryStream = new MemoryStream();
                        decryptedCryptoStream.CopyTo(finalDecryptedMemoryStream);
                    }
                }
            }

            var decrypted = finalDecryptedMemoryStream.ToArray();
            finalDecryptedMemoryStream.Close();

            return decrypted;
        }
        #endregion
        /// <summary>
        /// Returns an empty array when length is 0.
        /// </summary>
        internal byte[] GenerateRandomData(uint length)
        {
            byte[] data = new byte[length];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(data);

            return data;
        }
    }
}
