/*
 * Reports whether a change event touches any public instance property of T that carries
 * ChangeRequiresRestart. It does this by intersecting the marked property names with the names of
 * the changed properties.
 */
using System.Linq;
using System.Reflection;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class EventArgsExtensions
    {
        public static bool RequiresRestart<T>(this ObjectChangedEventArgs changedArgs) where T : class
        {
            // Reflection runs on every call. Passing true to GetCustomAttribute also finds the
            // attribute on inherited property declarations.
            var requiresRestartProps = typeof(T)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetCustomAttribute<ChangeRequiresRestart>(true) != null)
                .Select(p => p.Name)
                .ToList();                
            
            // The match is on property-name strings, using default ordinal equality, so a changed
            // name must match the CLR property name exactly.
            if (changedArgs.ChangedProperties.Select(cp => cp.Property).Intersect(requiresRestartProps).Any())
            {
                return true;
            }

            return false;
        }
    }
}
