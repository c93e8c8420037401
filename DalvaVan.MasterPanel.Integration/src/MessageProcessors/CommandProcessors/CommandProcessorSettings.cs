/*
 * Holds the timeout and retry count for one command exchange. Default gives 10000 ms and one
 * retry, which CommandProcessor uses when no settings were assigned.
 */
namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public class CommandProcessorSettings
    {
        public int TimeoutMs { get; set; }
        public int Retries { get; set; }

        public static CommandProcessorSettings Default()
        {
            return new CommandProcessorSettings
            {
                TimeoutMs = 10000,
                Retries = 1
            };
        }
    }
}
