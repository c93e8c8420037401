/*
 * Checks PropertyChanges.Merge, which appends another set of changes to this one when both carry
 * equal object keys, meaning the same type and ObjectID, and throws otherwise.
 */
using System;
using Xunit;

namespace MasterPanel.Tests.Objects
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
    using SoftwareHouse.CrossFire.Common.Core;

    public class PropertyChangesTests
    {
        [Fact]
        public void MergeJoinsTheChangesOfEqualKeysInOrder()
        {
            var first = new PropertyChanges(new ObjectKey(typeof(MasterPanelZone), 5), Tuple.Create<string, object>("Name", "A"));
            var second = new PropertyChanges(new ObjectKey(typeof(MasterPanelZone), 5), Tuple.Create<string, object>("ZoneId", 2));

            var merged = first.Merge(second);

            // Merge returns the receiver itself rather than a new object, with the other set's
            // names and values appended after its own.
            Assert.Same(first, merged);
            Assert.Equal(new[] { "Name", "ZoneId" }, merged.NamesOfPropertiesChanged);
            Assert.Equal(new object[] { "A", 2 }, merged.ValuesOfPropertiesChanged);
        }

        [Fact]
        public void MergeRefusesChangesOfAnotherObject()
        {
            var zone = new PropertyChanges(new ObjectKey(typeof(MasterPanelZone), 5));

            // Keys that differ only by ObjectID (6 against 5), or only by type (area against
            // zone), both raise ArgumentException.
            Assert.Throws<ArgumentException>(() => zone.Merge(new PropertyChanges(new ObjectKey(typeof(MasterPanelZone), 6))));
            Assert.Throws<ArgumentException>(() => zone.Merge(new PropertyChanges(new ObjectKey(typeof(MasterPanelArea), 5))));
        }
    }
}
