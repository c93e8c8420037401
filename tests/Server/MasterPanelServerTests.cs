/*
 * Tests the service end to end. One ServerFixture, shared by the Server collection, seeds a single
 * panel object, starts the service against a StandInPanel listening on a free local port, and
 * waits for the panel to go online. Each test runs an action with ServerFixture.Run, then polls
 * the store, the journal or the panel's Contents until the expected effect shows. The tests run
 * one at a time but share that panel and its children, so each test restores what it changes in
 * finally blocks and calls Synced before relying on children. PanelObjectCallbackTests uses a
 * second panel on its own port to watch the service react when a panel object is created, changed
 * and deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions;
using MasterPanel.Tests.Integration;
using PanelStandIn;
using Xunit;

namespace MasterPanel.Tests.Server
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    /// <summary>The service's jobs through the real MasterPanelServer, started by the host stand-in, on the panel stand-in.</summary>
    [Collection("Server")]
    public class MasterPanelServerTests
    {
        private readonly ServerFixture _f;

        public MasterPanelServerTests(ServerFixture fixture)
        {
            _f = fixture;
            // Every test begins by waiting up to 60 seconds for the panel object to be online,
            // because an earlier test may have left it offline.
            _f.Online();
        }

        private PanelContents Contents => _f.Panel.Contents;

        private T[] Children<T>() => _f.Children<T>();

        /// <summary>
        /// Single throws unless exactly one stored area of the fixture panel has this AreaId, so a
        /// duplicate left behind by a sync fails here.
        /// </summary>
        private MasterPanelArea Area(int id) => ServerFixture.Find<MasterPanelArea>("PanelId = ? AND AreaId = ?", _f.PanelObjectId, id).Single();

        private MasterPanelZone Zone(int id) => ServerFixture.Find<MasterPanelZone>("PanelId = ? AND ZoneId = ?", _f.PanelObjectId, id).Single();

        /// <summary>
        /// Polls the condition for up to 30 seconds and fails with the given text if it never
        /// holds.
        /// </summary>
        private static void Until(Func<bool> condition, string what) => Assert.True(PanelLink.Until(condition, 30), what);

        [Fact]
        public void StartConnectsTheEnabledPanelAndJournalsItsConnectionState()
        {
            // PanelObject reads the panel from the store afresh on each access.
            var panel = _f.PanelObject;

            Assert.Equal(CommState.Normal, panel.CommunicationState);
            Assert.Equal(MonitorState.Online, panel.MonitorState);
            Assert.True(_f.Panel.ConnectionOpen);
            Assert.NotNull(ServerFixture.Journal(0, "Starting Master Panel Server Process"));
            // The journal is searched from entry 0, because the connection entry was written when
            // the fixture started the service.
            Assert.Equal(panel.ObjectKey, ServerFixture.Journal(0, "Connection Status of Panel Server test panel is now Connected").PrimaryObjectKey);
        }

        [Fact]
        public void SyncMakesTheChildObjectsFromThePanelsDataAndDropsTheOnesItLacks()
        {
            // Area 12 is saved as a child before the sync. Expected names areas only up to id 3,
            // so the panel has no area 12 and the sync must delete this one.
            var old = new MasterPanelArea { Name = "Gone", AreaId = 12, PanelId = _f.PanelObjectId };
            ServerFixture.Connection.PersistObject(old, null);

            // Sync returns only once the stored children match the panel's contents.
            _f.Sync();

            var panel = _f.PanelObject;
            Assert.True(panel.LastSyncSuccessful);
            // LastSyncTime is compared with UtcNow, so it must be in UTC and no more than two
            // minutes old.
            Assert.InRange((DateTime.UtcNow - panel.LastSyncTime).TotalMinutes, 0, 2);
            Assert.Null(ServerFixture.Connection.FindObject(typeof(MasterPanelArea), old.ObjectID));
            // In Stored form, these lines mean zone 4 belongs to areas 2 and 3 and is inhibited,
            // and output 2 has event flag 7 and is active.
            Assert.Contains("zone 4 2,3 True", _f.Stored());
            Assert.Contains("output 2 7 True", _f.Stored());
        }

        [Fact]
        public void SyncOfOneAreaOrOneZoneRefreshesThatObjectAndKeepsTheOthers()
        {
            _f.Synced();
            var area = Area(3);
            var zone = Zone(4);
            // The area's name and the zone's Inhibited flag are spoiled in the store, so only a
            // refresh from the panel can restore Server Hall and true.
            ServerFixture.Connection.UpdateObject(area.ObjectKey, new[] { "Name" }, new object[] { "stale" });
            ServerFixture.Connection.UpdateObject(zone.ObjectKey, new[] { "Inhibited" }, new object[] { false });

            // Each single-object sync is seen to end through the same journal text as a full sync
            // of panel 1.
            Assert.NotNull(ServerFixture.Journal(ServerFixture.Run<MasterPanelSyncAreaServerAction>(area.ObjectID), "Synchronization of panel 1 ended."));
            Assert.NotNull(ServerFixture.Journal(ServerFixture.Run<MasterPanelSyncZoneServerAction>(zone.ObjectID), "Synchronization of panel 1 ended."));

            Until(() => Area(3).Name == "Server Hall" && Zone(4).Inhibited, "area 3 or zone 4 not refreshed");
            // The other children survive: there are still three areas, and as many zone objects as
            // the panel has zones.
            Assert.Equal(3, Children<MasterPanelArea>().Length);
            Assert.Equal(Contents.Zones.Count, Children<MasterPanelZone>().Length);
        }

        [Fact]
        public void ArmAllAndDisarmAllChangeThePanelsAreasAndTheirObjects()
        {
            _f.Synced();

            // Run returns the journal count taken before the action, so the search skips entries
            // from earlier tests.
            var before = ServerFixture.Run<MasterPanelRamServerAction>(_f.PanelObjectId);
            Assert.NotNull(ServerFixture.Journal(before, "Successfully issued ArmAllAreas command to panel Server test panel"));
            // The panel's Contents are checked directly once the success entry appears, while the
            // area objects are polled because they are updated after that.
            Assert.All(Contents.Areas, a => Assert.True(a.Armed));
            Until(() => Children<MasterPanelArea>().All(a => a.Armed), "area objects not armed");

            before = ServerFixture.Run<MasterPanelDisramServerAction>(_f.PanelObjectId);
            Assert.NotNull(ServerFixture.Journal(before, "Successfully issued DisarmAllAreas command to panel Server test panel"));
            Assert.All(Contents.Areas, a => Assert.False(a.Armed));
            Until(() => Children<MasterPanelArea>().All(a => !a.Armed), "area objects not disarmed");
        }

        [Fact]
        public void ArmAndDisarmOfOneAreaChangeOnlyThatArea()
        {
            _f.Synced();
            var area = Area(2);
            // Area 2 is disarmed first so that the arm which follows is a real change.
            ServerFixture.Run<MasterPanelAreaDisramServerAction>(area.ObjectID);
            Until(() => !Area(2).Armed, "area 2 not disarmed");
            // The other areas' armed flags are recorded so the test can show that arming area 2
            // leaves them alone.
            var othersArmed = Contents.Areas.Where(a => a.Id != 2).Select(a => a.Armed).ToArray();

            var before = ServerFixture.Run<MasterPanelAreaRamServerAction>(area.ObjectID);
            Assert.NotNull(ServerFixture.Journal(before, "Arm Areas command successfully issued for area 2"));
            Assert.True(Contents.Area(2).Armed);
            Assert.Equal(othersArmed, Contents.Areas.Where(a => a.Id != 2).Select(a => a.Armed));
            Until(() => Area(2).Armed, "area 2 object not armed");

            before = ServerFixture.Run<MasterPanelAreaDisramServerAction>(area.ObjectID);
            Assert.NotNull(ServerFixture.Journal(before, "Disarm Areas command successfully issued for area 2"));
            Until(() => !Area(2).Armed, "area 2 object not disarmed");
        }

        [Fact]
        public void BypassAndUnbypassInhibitAndUninhibitTheZone()
        {
            _f.Synced();
            var zone = Zone(1);

            // Bypass on the host becomes inhibit on the panel, checked both in the journal and in
            // the panel's zone 1.
            var before = ServerFixture.Run<MasterPanelZoneBypassServerAction>(zone.ObjectID);
            Assert.NotNull(ServerFixture.Journal(before, "Zone inhibited successfully"));
            Assert.True(Contents.Zone(1).Inhibited);
            Until(() => Zone(1).Inhibited, "zone object not inhibited");

            before = ServerFixture.Run<MasterPanelZoneUnbypassServerAction>(zone.ObjectID);
            Assert.NotNull(ServerFixture.Journal(before, "Zone uninhibited successfully"));
            Assert.False(Contents.Zone(1).Inhibited);
            Until(() => !Zone(1).Inhibited, "zone object still inhibited");
        }

        [Fact]
        public void SetDateTimeSetsThePanelsClock()
        {
            var log = new StringWriter();
            // The log is wrapped with TextWriter.Synchronized because the test reads it while
            // polling as the panel writes to it.
            _f.Panel.Output = TextWriter.Synchronized(log);
            try
            {
                ServerFixture.Run<MasterPanelSetDateTimeServerAction>(_f.PanelObjectId);
                Until(() => log.ToString().Contains("time-date:record"), "no time-date:record");
            }
            finally
            {
                // Output is reset even on failure, so later tests do not keep writing into this
                // log.
                _f.Panel.Output = TextWriter.Null;
            }

            // The time-date record must carry the current year and be acknowledged, and the panel
            // clock must end within five seconds of local time.
            Assert.Contains($"year={DateTime.Now.Year} -> ACK", log.ToString());
            Assert.InRange((_f.Panel.Clock - DateTime.Now).TotalSeconds, -5, 5);
        }

        [Fact]
        public void ZoneAndAreaEventsFromThePanelUpdateTheObjectsAndTheJournal()
        {
            _f.Synced();
            // Another test may have left area 1 armed: the panel raises area-armed only for a disarmed area.
            _f.Panel.Execute("disarm 1");
            // Waiting for the disarm to show means the later wait for Armed can only be satisfied
            // by the new arm.
            Until(() => !Area(1).Armed, "area 1 not disarmed");
            // The journal count is taken after the disarm, so the searches below see only entries
            // from the alarm and the arm.
            var before = ServerFixture.Connection.Journal.Count;
            _f.Panel.Execute("alarm 2");
            _f.Panel.Execute("arm 1");
            try
            {
                // A zone in alarm must be both Active and AlarmReported on its stored object.
                Until(() => Zone(2).CurrentStatus == CurrentZoneState.Active && Zone(2).AlarmReported, "zone object not in alarm");
                Assert.Equal(Zone(2).ObjectKey, ServerFixture.Journal(before, "is now in zone-in-alarm").PrimaryObjectKey);
                Until(() => Area(1).Armed, "area object not armed");
                Assert.Equal(Area(1).ObjectKey, ServerFixture.Journal(before, "Area Office is now in area-armed").PrimaryObjectKey);
            }
            finally
            {
                // Restore and disarm are sent even if a check fails, so zone 2 and area 1 return
                // to the state other tests expect.
                _f.Panel.Execute("restore 2");
                _f.Panel.Execute("disarm 1");
            }

            // Waiting for both changes keeps this test's events from landing in the next test.
            Until(() => Zone(2).CurrentStatus == CurrentZoneState.Inactive && !Area(1).Armed, "restore and disarm not seen");
        }

        [Fact]
        public void ACodeEnteredAfterADuressCodeLeavesTheDuressSet()
        {
            _f.Synced();
            // The function reads the stored RAS 1 afresh on every call, and Single requires
            // exactly one such RAS.
            Func<bool> duress = () => ServerFixture.Find<MasterPanelRAS>("PanelId = ? AND RASId = ?", _f.PanelObjectId, 1).Single().DuressCodeEntered;
            _f.Panel.Execute("event duress-code-entered ras=1 user=1");
            try
            {
                Until(duress, "duress not seen");
                _f.Panel.Execute("event code-entered ras=1 user=2");
                // The duress flag must stay set for five seconds; Until returning true would mean
                // a plain code cleared it.
                Assert.False(PanelLink.Until(() => !duress(), 5), "duress cleared by a code");
            }
            finally
            {
                // Only the duress-restored event clears the flag, so it is sent even on failure.
                _f.Panel.Execute("event duress-code-restored ras=1 user=1");
            }

            Until(() => !duress(), "duress restore not seen");
        }

        [Fact]
        public void APanelThatFallsSilentGoesOfflineAndComesBackOnline()
        {
            var before = ServerFixture.Connection.Journal.Count;
            // With the panel silent, the service is expected to mark the panel object Offline
            // within 60 seconds.
            _f.Panel.Silent = true;
            try
            {
                Assert.True(PanelLink.Until(() => _f.PanelObject.OnlineState == OnlineState.Offline, 60), "silence not seen");
                Assert.Equal(CommState.Offline, _f.PanelObject.CommunicationState);
                Assert.NotNull(ServerFixture.Journal(before, "Connection Status of Panel Server test panel is now Disconnected"));
                // The count is taken again so the search for Connected below skips the Connected
                // entries written before the silence.
                before = ServerFixture.Connection.Journal.Count;
            }
            finally
            {
                _f.Panel.Silent = false;
            }

            // Online waits for the panel object to come back before the journal is searched.
            _f.Online();
            Assert.NotNull(ServerFixture.Journal(before, "Connection Status of Panel Server test panel is now Connected"));
        }

        [Fact]
        public void ZoneNamesComeFromTheConfiguredProviderAndAreaNamesFromThePanelsWords()
        {
            _f.Synced();

            // Zone names follow PanelZoneNameProvider's pattern of panel name, the word zone and
            // the zone id, compared in ZoneId order.
            Assert.Equal(Contents.Zones.Select(z => $"Server test panel zone {z.Id}"), Children<MasterPanelZone>().OrderBy(z => z.ZoneId).Select(z => z.Name));
            // Office and Warehouse are words 3 and 5 of wordConfig.json; Server Hall is a custom word asked of the panel.
            Assert.Equal(new[] { "Office", "Warehouse", "Server Hall" }, Children<MasterPanelArea>().OrderBy(a => a.AreaId).Select(a => a.Name));
        }

        [Fact]
        public void SyncOfADisabledPanelJournalsThatItCouldNotBegin()
        {
            // The disabled panel points at the loopback address on a fixed port and uses the usual
            // password.
            var disabled = new MasterPanel { Name = "Disabled panel", Enabled = false, IpAddress = "127.0.0.1", Port = 47361, Password = PanelLink.Password };
            ServerFixture.Connection.PersistObject(disabled, null);
            // WaitForCallbacks lets the service see the new object before the sync action runs.
            ServerFixture.Connection.WaitForCallbacks();

            var before = ServerFixture.Run<MasterPanelSyncServerAction>(disabled.ObjectID);

            Assert.Equal(disabled.ObjectKey, ServerFixture.Journal(before, "Error beginning Synchronization of panel").PrimaryObjectKey);
            // After the failed sync the disabled panel is stored as Offline.
            Assert.Equal(OnlineState.Offline, ((MasterPanel)ServerFixture.Connection.FindObject(typeof(MasterPanel), disabled.ObjectID)).OnlineState);
        }
    }

    /// <summary>The host creates, changes and deletes a panel object while the server runs.</summary>
    [Collection("Server")]
    public class PanelObjectCallbackTests
    {
        [Fact]
        public void CreatedStartsTheNewPanelChangedRestartsItDeletedStopsIt()
        {
            var connection = ServerFixture.Connection;
            var log = new StringWriter();
            // A second panel on its own free port keeps this test's connections apart from the
            // fixture panel's.
            int port = PanelLink.FreePort();
            using (var device = ServerFixture.NewPanel(port))
            {
                device.Output = TextWriter.Synchronized(log);
                // Counts the output lines that mention open-connection, so each connection the
                // service opens to the device adds one.
                Func<int> opened = () => log.ToString().Split('\n').Count(l => l.Contains("open-connection"));
                var panel = new MasterPanel { Name = "Callback panel", Enabled = true, IpAddress = "127.0.0.1", Port = port, Password = PanelLink.Password, PanelId = 1 };
                connection.PersistObject(panel, null);
                connection.WaitForCallbacks();
                Func<MasterPanel> stored = () => (MasterPanel)connection.FindObject(typeof(MasterPanel), panel.ObjectID);

                // Once the save's callbacks are done, a DGP with id 16 exists for the new panel,
                // named as the panel name plus DGP16.
                var dgp = ServerFixture.Find<MasterPanelDGP>("PanelId = ? AND DGPId = ?", panel.ObjectID, 16).Single();
                Assert.Equal("Callback panel DGP16", dgp.Name);
                Assert.True(PanelLink.Until(() => stored().OnlineState == OnlineState.Online && device.ConnectionOpen, 30), "created panel not started");
                Assert.Equal(1, opened());

                var changed = stored();
                // Changing PollFreq and saving must make the service reconnect, which shows as a
                // second open-connection.
                changed.PollFreq = 5;
                connection.PersistObject(changed, null);
                connection.WaitForCallbacks();
                Assert.True(PanelLink.Until(() => opened() == 2, 30), "changed panel not restarted");

                var deleted = stored();
                deleted.MarkForDeletion = true;
                connection.PersistObject(deleted, null);
                connection.WaitForCallbacks();
                // An alarm raised after the deletion should stay queued on the device.
                device.Execute("alarm 1");
                // The fixed wait gives any poll still running time to collect the event before the
                // count is checked.
                Thread.Sleep(4000);
                Assert.Equal(1, device.PendingEvents); // nobody polls the panel any more
                // The deleted panel object is gone from the store.
                Assert.Null(stored());
            }
        }
    }
}
