/*
 * Derives the master key bytes from a password and a key mode.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption
{
    public interface IMasterKeyProvider
    {
        byte[] GetKeyData(string pword, EncryptionMode mode);
    }
}
