/*
 * Runs server actions by setting TargetId and calling Execute, then checks two results: the client
 * callback raised for the action's args type, caught through Host.Notified, and the journal entry
 * found by its message text. A target that exists gives a callback with the object as sender and
 * its ids in the args, plus an entry keyed to that object. A missing target gives no callback and
 * an entry with no key.
 */
using System;
using System.Linq;
using Xunit;

namespace MasterPanel.Tests.Objects
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions;
    using SoftwareHouse.CrossFire.Common.Core;

    /// <summary>The host sets TargetId on a server action and calls Execute(): find, notify the service, journal.</summary>
    public class ServerActionTests
    {
        [Fact]
        public void PanelActionNotifiesTheServiceWithThePanelAndJournalsTheCommand()
        {
            var panel = Host.Save(new MasterPanel { Name = "Sync action panel", PanelId = 7 });

            // The sender filter keeps callbacks for other panels in the shared store from being
            // taken for this one.
            var received = Host.Notified(typeof(MasterPanelSyncActionArgs), typeof(MasterPanel),
                s => ((MasterPanel)s).ObjectID == panel.ObjectID,
                () => new MasterPanelSyncServerAction { TargetId = panel.ObjectID }.Execute());

            Assert.NotNull(received);
            Assert.Equal("Sync action panel", ((MasterPanel)received.Item1).Name);
            Assert.Equal(panel.ObjectID, ((MasterPanelSyncActionArgs)received.Item2).ObjectId);
            var entry = Host.JournalAbout($"Issued Synchronize command to Master Panel Server. Panel Id {panel.ObjectID}").Single();
            Assert.Equal(panel.ObjectKey, entry.PrimaryObjectKey);
            // The message text is also stored in the entry's MessageItems under TextMessage.
            Assert.Equal(entry.MessageText, entry.MessageItems["TextMessage"]);
        }

        [Fact]
        public void AreaActionSendsTheAreaAndItsPanelInTheArgs()
        {
            var panel = Host.Save(new MasterPanel { Name = "Area action panel" });
            var area = Host.Save(new MasterPanelArea { Name = "Hall", AreaId = 3, PanelId = panel.ObjectID });

            var received = Host.Notified(typeof(MasterPanelAreaRamActionArgs), typeof(MasterPanelArea),
                s => ((MasterPanelArea)s).ObjectID == area.ObjectID,
                () => new MasterPanelAreaRamServerAction { TargetId = area.ObjectID }.Execute());

            Assert.NotNull(received);
            var args = (MasterPanelAreaRamActionArgs)received.Item2;
            // The area args must carry the area's ObjectID, its AreaId of 3 and its panel's
            // ObjectID, compared as one array.
            Assert.Equal(new[] { area.ObjectID, 3, panel.ObjectID }, new[] { args.ObjectId, args.AreaId, args.PanelId });
            Assert.Equal(area.ObjectKey, Host.JournalAbout($"Issued Area Arm command to Master Panel Server. Area Id {area.ObjectID}").Single().PrimaryObjectKey);
        }

        [Fact]
        public void ActionOnAMissingObjectNotifiesNothingAndJournalsWhy()
        {
            // No test saves an object with this ObjectID, so the lookup fails.
            const int missing = 987654;

            // The filter accepts any sender, so any zone-bypass callback at all would fail this
            // test.
            var received = Host.Notified(typeof(MasterPanelZoneBypassActionArgs), typeof(MasterPanelZone), s => true,
                () => new MasterPanelZoneBypassServerAction { TargetId = missing }.Execute());

            Assert.Null(received);
            var entry = Host.JournalAbout($"Unable to find MasterPanelZone. TargetId {missing}").Single();
            Assert.Null(entry.PrimaryObjectKey);
            // With no object found, the entry has no primary key and names Client Workstation as
            // its primary object.
            Assert.Equal("Client Workstation", entry.PrimaryObjectName);
        }
    }
}
