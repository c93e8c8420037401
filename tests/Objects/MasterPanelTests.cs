/*
 * Checks the panel object's own state logic and how the host's store treats it.
 * UpdateCommsAndOnlineStates derives online and monitor state from a comm state, and
 * SetSyncComplete returns changes that the test writes back through UpdateObject. Reading a panel
 * fills its Container with the zones whose PanelId matches, and persisting a panel marked for
 * deletion removes its action items and zones. Every object is saved through Host.Save into the
 * single ClientServerConnection.Instance store, so each test gives its objects their own names and
 * finds them by ObjectID rather than by counting.
 */
using System;
using System.Linq;
using Xunit;

namespace MasterPanel.Tests.Objects
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;
    using SoftwareHouse.CrossFire.Common.Objects;

    /// <summary>The panel object: its states, and what it does when the host saves, reads and deletes it.</summary>
    public class MasterPanelTests
    {
        /// <summary>
        /// Each row pairs a comm state with the online and monitor state it should give: Normal and
        /// Synchronizing give Online, while Failed and Unknown give Offline.
        /// </summary>
        [Theory]
        [InlineData(CommState.Normal, OnlineState.Online, MonitorState.Online)]
        [InlineData(CommState.Synchronizing, OnlineState.Online, MonitorState.Synchronizing)]
        [InlineData(CommState.Failed, OnlineState.Offline, MonitorState.Failed)]
        [InlineData(CommState.Unknown, OnlineState.Offline, MonitorState.Unknown)]
        public void CommStateSetsOnlineAndMonitorStateAndReportsBothAsChanges(CommState comm, OnlineState online, MonitorState monitor)
        {
            // The panel starts with comm state Offline, which no row uses, so every row is a comm
            // change. OnlineState starts as Online, so the Normal and Synchronizing rows still
            // expect OnlineState among the changes even though its value stays the same.
            var panel = Host.Save(new MasterPanel { Name = "States", CommunicationState = CommState.Offline, OnlineState = OnlineState.Online });

            var changes = panel.UpdateCommsAndOnlineStates(comm);

            Assert.Equal(new[] { "CommunicationState", "OnlineState" }, changes.NamesOfPropertiesChanged);
            Assert.Equal(new object[] { comm, online }, changes.ValuesOfPropertiesChanged);
            Assert.Equal(monitor, panel.MonitorState);
            // A second call with the same comm state returns null instead of an empty
            // PropertyChanges.
            Assert.Null(panel.UpdateCommsAndOnlineStates(comm));
        }

        [Fact]
        public void ChangesWrittenToTheHostShowOnTheStoredPanel()
        {
            var panel = Host.Save(new MasterPanel { Name = "Stored states" });

            var changes = panel.SetSyncComplete(true);
            // The changes are applied by ObjectKey through UpdateObject, and the panel is then
            // read back from the store rather than checked on the local instance.
            Host.Connection.UpdateObject(changes.ObjectKey, changes.NamesOfPropertiesChanged, changes.ValuesOfPropertiesChanged);

            var stored = (MasterPanel)Host.Connection.FindObject(typeof(MasterPanel), panel.ObjectID);
            Assert.Equal(MonitorState.Online, stored.MonitorState);
            Assert.Equal(OnlineState.Online, stored.OnlineState);
            Assert.True(stored.LastSyncSuccessful);
        }

        [Fact]
        public void ReadingAPanelLoadsItsChildObjectsIntoItsContainer()
        {
            var panel = Host.Save(new MasterPanel { Name = "Parent" });
            var zone = Host.Save(new MasterPanelZone { Name = "Door", ZoneId = 1, PanelId = panel.ObjectID });
            // This zone has the same ZoneId but a PanelId 1000 past the panel's ObjectID, so it
            // shows that children are matched on PanelId and not on ZoneId.
            Host.Save(new MasterPanelZone { Name = "Other panel's door", ZoneId = 1, PanelId = panel.ObjectID + 1000 });

            var read = Host.Connection.FindObject(typeof(MasterPanel), panel.ObjectID);

            // Only the first zone's key may appear among the MasterPanelZone entries of the read
            // panel's Container.
            Assert.Equal(new[] { zone.ObjectKey }, read.Container.OfType<MasterPanelZone>().Select(z => z.ObjectKey));
        }

        [Fact]
        public void DeletingAPanelDeletesItsActionItemsAndChildObjects()
        {
            var panel = Host.Save(new MasterPanel { Name = "Deleted" });
            // The action item is tied to the panel by SourceID and by SourceType, which holds the
            // type's full name.
            var item = Host.Save(new ActionItem { SourceID = panel.ObjectID, SourceType = typeof(MasterPanel).FullName });
            var zone = Host.Save(new MasterPanelZone { Name = "Door", ZoneId = 1, PanelId = panel.ObjectID });

            // Deletion goes through PersistObject with MarkForDeletion set, the same call a save
            // uses.
            panel.MarkForDeletion = true;
            Host.Connection.PersistObject(panel, null);

            Assert.Null(Host.Connection.FindObject(typeof(MasterPanel), panel.ObjectID));
            // The action item's ObjectID is read through the indexer by name and cast to int.
            Assert.Null(Host.Connection.FindObject(typeof(ActionItem), (int)item["ObjectID"]));
            Assert.Null(Host.Connection.FindObject(typeof(MasterPanelZone), zone.ObjectID));
        }
    }
}
