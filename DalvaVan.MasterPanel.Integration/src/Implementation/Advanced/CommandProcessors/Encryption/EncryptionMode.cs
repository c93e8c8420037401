/*
 * Key modes; None gets key size -1 from EncryptionUtils.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption
{
    public enum EncryptionMode
    {
        None = 0,
        Aes128,
        Mode2,
        Mode3
    }
}
