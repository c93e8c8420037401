/*
 * Status codes start at 1 and skip 4; no member is 0, so the default has no name.
 */
namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public enum StatusMessageCode
    {
        ACK = 1,
        BufferFull = 2,
        CommandFailed = 3,
        NoData = 5,
        Offline = 6,
        CommandNotSupported = 7,
        NACK = 8,
        ConnectionNotOpen = 9,
    }
}
