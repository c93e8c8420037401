/*
 * Checks that the resource names and keys declared in the objects assembly resolve in that
 * assembly's own resources. It covers the journal log type's ResourceName together with a text
 * format's FormatKey, and every ToolTipText key on any public property of any type in the
 * assembly.
 */
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace MasterPanel.Tests.Objects
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling;
    using SoftwareHouse.CrossFire.Common.Shared;

    /// <summary>The host reads journal formats and tooltips from the resources the objects name.</summary>
    public class ResourceTests
    {
        private static readonly Assembly Objects = typeof(MasterPanel).Assembly;

        [Fact]
        public void JournalLogTypeNamesResourcesHoldingItsMessageFormat()
        {
            var logType = new MasterClassicJournalLogType();
            var format = new MasterClassicTextFormatMessage();

            // The format string is looked up by the format's key inside the resource set that the
            // log type names; a format that starts with {0} puts the first argument first.
            var text = new ResourceManager(logType.ResourceName, Objects).GetString(format.FormatKey);

            Assert.StartsWith("{0}", text);
            Assert.True(typeof(MasterClassicJournalFormatBase).IsAssignableFrom(logType.FormatBaseType));
        }

        [Fact]
        public void EveryToolTipKeyIsInTheResources()
        {
            var resources = new ResourceManager(new MasterClassicJournalLogType().ResourceName, Objects);
            // A key counts as missing when the lookup gives null or an empty string. Collecting
            // all such keys before asserting makes one failure list every absent key.
            var missing = Objects.GetTypes()
                .SelectMany(t => t.GetProperties())
                .SelectMany(p => p.GetCustomAttributes<ToolTipTextAttribute>())
                .Select(a => a.ResourceKey)
                .Where(key => string.IsNullOrEmpty(resources.GetString(key)))
                .ToList();

            Assert.Empty(missing);
        }
    }
}
