/*
 * State for a command: a Result flag and a check that a request can be built.
 */
namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    //noinspection ClassNeverImplemented.Global
    public interface ICommandStateObject
    {
        bool Result { get; set; }
        bool CanBuildRequest();
    }
}
