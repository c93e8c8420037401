/*
 * Processes a command using its settings and a chained Func<bool> step.
 */
namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public interface ICommandProcessor
    {
        CommandProcessorSettings Settings { get; set; }
        bool Process(System.Func<bool> chainedProcessFunc);
    }
}
