/*
 * Splits the password into 12-character pieces and hands them to
 * AdvancedControlPanel.MakeEncryptionKey. The mode sets the count: two pieces for Aes128, three
 * for Mode2 and four for Mode3.
 */
using System;
using Ace.Ats;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption
{
    public class MasterKeyProvider : IMasterKeyProvider
    {
        private const int PasswordLength = 12;

        public byte[] GetKeyData(string pword, EncryptionMode mode)
        {
            switch (mode)
            {
                case EncryptionMode.Aes128:
                    return AdvancedControlPanel.MakeEncryptionKey(new[] {Sub(pword, 1), Sub(pword, 2)});
                case EncryptionMode.Mode2:
                    return AdvancedControlPanel.MakeEncryptionKey(new[] {Sub(pword, 1), Sub(pword, 2), Sub(pword, 3),});
                case EncryptionMode.Mode3:
                    return AdvancedControlPanel.MakeEncryptionKey(new[] {Sub(pword, 1), Sub(pword, 2), Sub(pword, 3),Sub(pword, 4),});
            }

            // None and unknown modes fall through to this ArgumentException.
            throw new ArgumentException("mode");
        }

        /// <summary>
        /// Returns the piece at index, counting from 1. Example with a 20-character password: piece
        /// 1 is characters 0-11, piece 2 is characters 12-19, and piece 3 is empty because its
        /// remaining length is negative. A null password throws.
        /// </summary>
        private string Sub(string password, int index)  {
            var position = (index-1) * PasswordLength;
            var length = password.Length - position;

            if (length > 0)  {
                return (length <= PasswordLength)
                    ? password.Substring(position)
                    : password.Substring(position, PasswordLength);
            }

            return string.Empty;
        }
    }
}
