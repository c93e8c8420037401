/*
 * Hands out an IMessageFactory for a given driver name.
 */
using Ace;

namespace DalvaVan.MasterPanel.Integration.Interfaces
{
    public interface IMessageFactoryProvider
    {
        IMessageFactory ForDriver(string driverName);
    }
}
