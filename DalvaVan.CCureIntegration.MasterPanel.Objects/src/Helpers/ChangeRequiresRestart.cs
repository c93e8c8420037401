/*
 * Marker attribute without members, allowed at most once on a property.
 */
namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class ChangeRequiresRestart : System.Attribute
    {

    }
}
