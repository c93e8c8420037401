/*
 * Gives the key size for each mode and supplies cryptographically random bytes from one shared
 * generator.
 */
using System.Security.Cryptography;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption
{
    public static class EncryptionUtils
    {
        private static RNGCryptoServiceProvider RndGen = new RNGCryptoServiceProvider();
        
        /// <summary>
        /// Sizes grow in 16-byte steps: Aes128 gives 16, Mode2 gives 32 and Mode3 gives 48. None
        /// and any other value give -1.
        /// </summary>
        public static int GetEncryptionKeySize(EncryptionMode encryptionMode)  {
            switch (encryptionMode)
            {
            case EncryptionMode.Aes128:
                return 16 * 1;
            case EncryptionMode.Mode2:
                return 16 * 2;
            case EncryptionMode.Mode3:
                return 16 * 3;
            default:
                return -1;
            }
        }

        public static byte[] GetRandomBytes(int byteCount)
        {
            // byteCount must not be negative, because the array is allocated before any bytes are
            // drawn.
            var bytes = new byte[byteCount];
            RndGen.GetBytes(bytes);
            return bytes;
        }
    }
}
