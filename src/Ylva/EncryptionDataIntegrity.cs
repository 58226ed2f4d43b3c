using System.Linq;
using System.Security.Cryptography;

namespace Ylva
{
    /// <summary>
    /// The HMAC that EncryptionAES writes beside the cipher and checks before decrypting.
    /// </summary>
    static class EncryptionDataIntegrity
    {
        /// <summary>
        /// HMAC-SHA256 of data under key, DATA_INTEGRITY_HASH_SIZE bytes long.
        /// </summary>
        static internal byte[] GetHMACHash(byte[] data, byte[] key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        static internal bool VerifyHash(byte[] computed, byte[] stored)
        {
            return computed.SequenceEqual(stored);
        }
    }
}
