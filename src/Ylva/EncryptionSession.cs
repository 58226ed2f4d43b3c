/*
 * Holds the session's master password and derives an encryption flag from it.
 */
using System;
namespace Ylva
{
    internal class EncryptionSession
    {

        internal String MasterPassword { get; set; }

        internal bool IsEncrypted
        {
            // True only while MasterPassword is null; any assigned value, even empty, gives false.
            get { return MasterPassword == null; }
        }
    }
}
