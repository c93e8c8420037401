/*
 * Outcomes returned by state change processors; success is split by whether a CCure object
 * changed.
 */
namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    public enum ProcessResult
    {
        Success = 0,
        Success_CCureObjectChanged = 1,
        Failure = 2,
    }
}
