/*
 * Exercises ClassicMasterPanelDevice against a StandInPanel on a loopback UDP port. PanelLink
 * wires them together: the panel loads the shipped classic driver and panel.json, the device is
 * built with a MessageFactoryProvider, its connection-status and entity events are recorded into
 * locked lists, and Init points it at the panel. ConnectedPanel starts one link per test class and
 * waits for Connected, so all tests in ClassicMasterPanelDeviceTests share one panel and device,
 * and tests that change zones or fire events restore them in finally blocks. Syncs run through
 * PanelLink.Sync, which collects data until SyncComplete and always stops the sync, and results
 * are compared with the panel's Contents. PanelConnectionTests build their own links to drop and
 * regain the connection and to try a wrong password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DalvaVan.MasterPanel.Integration.Implementation;
using DalvaVan.MasterPanel.Integration.Implementation.Classic;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using Newtonsoft.Json;
using PanelStandIn;
using Xunit;

namespace MasterPanel.Tests.Integration
{
    /// <summary>
    /// The panel stand-in on this machine and a ClassicMasterPanelDevice joined to it the way the
    /// service joins them (MessageFactoryProvider, Init, Start, the three events).
    /// </summary>
    public sealed class PanelLink : IDisposable
    {
        public const string Password = "1234";
        public readonly StandInPanel Panel;
        public readonly ClassicMasterPanelDevice Device;
        readonly List<ConnectionStatus> statuses = new List<ConnectionStatus>();
        readonly List<IUpdatedPanelEntity> entities = new List<IUpdatedPanelEntity>();

        public PanelLink(int port, string password = Password, int reconnectSeconds = 1)
        {
            // The panel is always given the Password constant, while the device gets the password
            // argument, so any other argument makes the device log in with a wrong password, as
            // AWrongPasswordIsRefused does; Output is TextWriter.Null, so the panel's text output
            // is discarded.
            Panel = new StandInPanel(new StandInSettings { Port = port, Password = Password, DriverPath = Repo("DalvaVan.MasterPanel.Integration", "drivers", "ats.classic.drv") },
                PanelContents.Load(Repo("stubs", "PanelStandIn", "panel.json"))) { Output = TextWriter.Null };
            Panel.Start();
            Device = new ClassicMasterPanelDevice(new MessageFactoryProvider(), reconnectSeconds);
            // Both handlers lock their list because Saw, StatusCount and Entity read those lists
            // from the test thread while events may still be arriving.
            Device.OnConnectionStatusChanged += s => { lock (statuses) statuses.Add(s); };
            Device.OnPanelEntityUpdated += e => { lock (entities) entities.Add(e); };
            Device.Init(new MasterPanelCommSettings { Address = IPAddress.Loopback, Port = port, Password = password, PanelId = 1 });
        }

        public static string Repo(params string[] path)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the first folder that holds MasterPanel.sln and
            // joins the path under it, so Repo("stubs","PanelStandIn","panel.json") gives that
            // folder's stubs/PanelStandIn/panel.json; if no ancestor has the file,
            // GetDirectoryName reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "MasterPanel.sln")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(new[] { dir }.Concat(path).ToArray());
        }

        /// <summary>
        /// Every port handed out so far in this process, so FreePort never returns the same one
        /// twice.
        /// </summary>
        static readonly HashSet<int> given = new HashSet<int>();

        /// <summary>
        /// A UDP port free on this machine, a new one each call: another test run at the same time (each binds its
        /// ports for reuse) must not share a panel's port with this one.
        /// </summary>
        public static int FreePort()
        {
            lock (given)
                while (true)
                    using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                        // Add returns false for a port already given, and the loop then binds a
                        // fresh probe until the OS offers a new port; the lock keeps two callers
                        // from both claiming one port.
                        if (given.Add(port))
                            return port;
                    }
        }

        public static bool Until(Func<bool> condition, int seconds)
        {
            // Polls every 100 ms until the deadline; the final check after the loop still counts a
            // condition that turned true during the last sleep.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }

        /// <summary>
        /// after skips that many earlier statuses, so a test that read StatusCount first sees only
        /// later ones; with after = 3 the search starts at the fourth status.
        /// </summary>
        public bool Saw(ConnectionStatus status, int after = 0)
        {
            lock (statuses)
                return statuses.Skip(after).Contains(status);
        }

        public int StatusCount
        {
            get { lock (statuses) return statuses.Count; }
        }

        /// <summary>
        /// Waits up to seconds for the first recorded entity of type T that match accepts, and
        /// returns null if none appears; Until's result is ignored because found already carries
        /// the answer.
        /// </summary>
        public T Entity<T>(Func<T, bool> match, int seconds = 30) where T : class, IUpdatedPanelEntity
        {
            T found = null;
            Until(() => { lock (entities) return (found = entities.OfType<T>().FirstOrDefault(match)) != null; }, seconds);
            return found;
        }

        /// <summary>Runs a sync as the service does: data until SyncComplete, then StopSync.</summary>
        public List<IPanelData> Sync(Func<ClassicMasterPanelDevice, bool> start)
        {
            var data = new List<IPanelData>();
            var complete = new ManualResetEventSlim();
            // The SyncComplete item is added before complete is set, so it is in the list Sync
            // returns.
            SyncDataAvailable collect = d => { lock (data) data.Add(d); if (d is SyncCompletePanelData) complete.Set(); };
            Device.OnSyncDataAvailable += collect;
            try
            {
                Assert.True(start(Device));
                // Four minutes bound a whole sync; if SyncComplete does not arrive in that time,
                // the test fails with "no SyncComplete".
                Assert.True(complete.Wait(TimeSpan.FromMinutes(4)), "no SyncComplete");
            }
            finally
            {
                // The handler is removed and StopSync runs in finally, even after a failed
                // assertion, so the shared device carries neither a running sync nor a stale
                // handler into the next test.
                Device.OnSyncDataAvailable -= collect;
                Device.StopSync();
            }
            // A copy is taken under the lock, so the caller gets a list of its own.
            lock (data)
                return data.ToList();
        }

        public void Dispose()
        {
            Device.Stop();
            Panel.Dispose();
        }
    }

    public sealed class ConnectedPanel : IDisposable
    {
        /// <summary>
        /// Each fixture gets a port from PanelLink.FreePort, never one already used in this
        /// process.
        /// </summary>
        public readonly PanelLink Link = new PanelLink(PanelLink.FreePort());
        public readonly bool Started;

        public ConnectedPanel()
        {
            // Start's result is kept for StartOpensTheConnectionAndRaisesConnected to assert, and
            // the 30-second wait for Connected is not asserted, so a failed connection shows up in
            // the tests instead of throwing here.
            Started = Link.Device.Start();
            PanelLink.Until(() => Link.Saw(ConnectionStatus.Connected), 30);
        }

        public void Dispose()
        {
            Link.Dispose();
        }
    }

    /// <summary>The service's jobs through ClassicMasterPanelDevice against the panel stand-in.</summary>
    public sealed class ClassicMasterPanelDeviceTests : IClassFixture<ConnectedPanel>
    {
        /// <summary>
        /// xUnit builds one ConnectedPanel for all tests of this class, so any state a test leaves
        /// on Panel is seen by the tests after it.
        /// </summary>
        readonly ConnectedPanel fixture;
        readonly PanelLink link;
        StandInPanel Panel => link.Panel;
        PanelContents Contents => link.Panel.Contents;

        public ClassicMasterPanelDeviceTests(ConnectedPanel fixture)
        {
            this.fixture = fixture;
            link = fixture.Link;
        }

        static List<TItem> Items<TList, TItem>(IEnumerable<IPanelData> data) where TList : IListPanelData<TItem> where TItem : IHasPresencePanelData
        {
            // Flattens every list message of type TList into its items and keeps only those marked
            // present, so absent slots drop out.
            return data.OfType<TList>().SelectMany(l => l.ListPanelData).Where(i => i.IsPresent).ToList();
        }

        string AreaName(AreaData area)
        {
            // Words below 800 come from the English word file copied to the output folder, and
            // words from 800 up come from the panel's own Contents.Words: Word 3 is looked up in
            // the file, Word 805 in Contents.Words; Word.Value throws when an area has no word.
            var words = JsonConvert.DeserializeObject<Dictionary<int, string>>(File.ReadAllText(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TextProviderFiles", "en", "wordConfig.json")));
            return area.Word >= 800 ? Contents.Words[area.Word.Value] : words[area.Word.Value];
        }

        [Fact]
        public void StartOpensTheConnectionAndRaisesConnected()
        {
            Assert.True(fixture.Started);
            Assert.True(link.Saw(ConnectionStatus.Connected));
            Assert.True(Panel.ConnectionOpen);
        }

        [Fact]
        public void FullSyncDeliversEverythingThePanelHoldsBetweenStartAndComplete()
        {
            // Marking the first zone antimask-active before the sync gives the AntiMask comparison
            // below at least one zone to find.
            Panel.Change(c => c.Zones.First().Status.Add("antimask-active"));
            List<IPanelData> data = link.Sync(d => d.StartSync());

            // The sync must open with SyncStart and close with a successful SyncComplete, with no
            // error items in between.
            Assert.IsType<SyncStartPanelData>(data.First());
            Assert.Equal(SyncCompletePanelData.SyncCompleteStatus.Successful, Assert.IsType<SyncCompletePanelData>(data.Last()).CompletionStatus);
            Assert.Empty(data.OfType<ErrorPanelData>());

            var areas = Items<AreaInfoListPanelData, AreaInfoPanelData>(data);
            Assert.Equal(Contents.Areas.Select(a => $"{a.Id} {AreaName(a)} {a.EntryTime} {a.ExitTime}"),
                areas.Select(a => $"{a.Id} {a.Name} {a.EntryTime} {a.ExitTime}"));
            var areaStatus = Items<AreaStatusListPanelData, AreaStatusPanelData>(data);
            // Area status is expected for exactly ids 1 to 16, while area info has to match only
            // the areas in Contents.
            Assert.Equal(Enumerable.Range(1, 16), areaStatus.Select(a => a.Id));
            Assert.Equal(Contents.Areas.Where(a => a.Armed).Select(a => a.Id), areaStatus.Where(a => a.Armed).Select(a => a.Id));

            Assert.Equal(Contents.Zones.Select(z => z.Id), Items<ZoneInfoListPanelData, ZoneInfoPanelData>(data).Select(z => z.Id));
            var zoneStatus = Items<ZoneStatusListPanelData, ZoneStatusPanelData>(data);
            Assert.Equal(Contents.Zones.Select(z => z.Id), zoneStatus.Select(z => z.Id));
            Assert.Equal(Contents.Zones.Where(z => z.Inhibited).Select(z => z.Id), zoneStatus.Where(z => z.Inhibited).Select(z => z.Id));
            Assert.Equal(Contents.Zones.Where(z => z.Status.Contains("antimask-active")).Select(z => z.Id), zoneStatus.Where(z => z.AntiMask).Select(z => z.Id));

            Assert.Equal(Contents.Ras.Select(r => r.Id), Items<RASInfoListPanelData, RASInfoPanelData>(data).Select(r => r.Id));
            Assert.Equal(Contents.Ras.Where(r => r.Status.Contains("tamper")).Select(r => r.Id),
                Items<RASStatusListPanelData, RASStatusPanelData>(data).Where(r => r.Tamper).Select(r => r.Id));

            // Only DGPs up to ClassicMasterPanelDevice.MaxDGP are expected in the info list.
            Assert.Equal(Contents.Dgps.Where(d => d.Id <= ClassicMasterPanelDevice.MaxDGP).Select(d => d.Id),
                Items<DGPInfoListPanelData, DGPInfoPanelData>(data).Select(d => d.Id));
            Assert.Equal(Contents.Dgps.Where(d => d.Status.Contains("main-fail")).Select(d => d.Id),
                Items<DGPStatusListPanelData, DGPStatusPanelData>(data).Where(d => d.MainsFail).Select(d => d.Id));

            var outputs = Items<OutputInfoListPanelData, OutputInfoPanelData>(data);
            Assert.Equal(Contents.Outputs.Select(o => $"{o.Id} {o.EventFlag} {o.Invert}"), outputs.Select(o => $"{o.Id} {o.EventFlag} {o.Invert}"));
            Assert.Equal(Contents.Outputs.Where(o => o.Active).Select(o => o.Id),
                Items<OutputStatusListPanelData, OutputStatusPanelData>(data).Where(o => o.Active).Select(o => o.Id));
        }

        [Fact]
        public void SyncOfOneAreaOrOneZoneDeliversOnlyThatOne()
        {
            // The last area and the first inhibited zone are synced one at a time, each through
            // its own Sync, so each ends with SyncComplete.
            AreaData area = Contents.Areas.Last();
            List<IPanelData> areaData = link.Sync(d => d.StartSyncArea(area.Id));
            Assert.Equal(AreaName(area), Assert.Single(Items<AreaInfoListPanelData, AreaInfoPanelData>(areaData)).Name);
            // These status rows are not filtered by IsPresent, so exactly one status row may
            // arrive for the area.
            Assert.Equal(area.Armed, Assert.Single(areaData.OfType<AreaStatusListPanelData>().SelectMany(l => l.ListPanelData)).Armed);

            ZoneData zone = Contents.Zones.First(z => z.Inhibited);
            List<IPanelData> zoneData = link.Sync(d => d.StartSyncZone(zone.Id));
            Assert.Equal(zone.Id, Assert.Single(Items<ZoneInfoListPanelData, ZoneInfoPanelData>(zoneData)).Id);
            Assert.True(Assert.Single(Items<ZoneStatusListPanelData, ZoneStatusPanelData>(zoneData)).Inhibited);
            Assert.IsType<SyncCompletePanelData>(zoneData.Last());
        }

        [Fact]
        public void ArmingAndDisarmingCommandsChangeThePanelsAreas()
        {
            Func<int[]> armed = () => Contents.Areas.Where(a => a.Armed).Select(a => a.Id).ToArray();
            int[] all = Contents.Areas.Select(a => a.Id).ToArray();

            // Each command is checked by its return value and by reading Contents; for example,
            // arming all[0] and all[1] after disarming everything must leave exactly those two
            // armed.
            Assert.True(link.Device.DisarmAllAreas());
            Assert.Empty(armed());
            Assert.True(link.Device.ArmAreas(new[] { all[0], all[1] }));
            Assert.Equal(new[] { all[0], all[1] }, armed());
            Assert.True(link.Device.DisarmAreas(new[] { all[0] }));
            Assert.Equal(new[] { all[1] }, armed());
            Assert.True(link.Device.ArmAllAreas());
            Assert.Equal(all, armed());
            Assert.True(link.Device.DisarmAllAreas());

            // Opening an uninhibited zone of the first area makes a plain arm of that area fail
            // and leave nothing armed, while the force variants arm over the open zone.
            Panel.Change(c => c.Zone(c.Zones.First(z => z.Areas.Contains(all[0]) && !z.Inhibited).Id).State = ZoneCondition.Open);
            try
            {
                Assert.False(link.Device.ArmAreas(new[] { all[0] }));
                Assert.Empty(armed());
                Assert.True(link.Device.ForceArmAreas(new[] { all[0] }));
                Assert.Equal(new[] { all[0] }, armed());
                Assert.True(link.Device.ForceArmAllAreas());
                Assert.Equal(all, armed());
            }
            finally
            {
                // Every zone is set back to Inactive in finally, so later tests on the shared
                // panel start with no open zone.
                Panel.Change(c => c.Zones.ForEach(z => z.State = ZoneCondition.Inactive));
            }
        }

        [Fact]
        public void InhibitAndUninhibitChangeThePanelsZone()
        {
            // The zone must not carry the no-inhibit record key, which the next test relies on to
            // make the panel refuse.
            ZoneData zone = Contents.Zones.First(z => !z.Inhibited && !z.Record.ContainsKey("no-inhibit"));

            Assert.True(link.Device.InhibitZone(zone.Id));
            Assert.True(zone.Inhibited);
            Assert.True(link.Device.UninhibitZone(zone.Id));
            Assert.False(zone.Inhibited);
        }

        [Fact]
        public void InhibitAndUninhibitThatThePanelRefusesReportFailure()
        {
            ZoneData noInhibit = Contents.Zones.First(z => z.Record.ContainsKey("no-inhibit"));

            Assert.False(link.Device.InhibitZone(noInhibit.Id));
            Assert.False(noInhibit.Inhibited);
            // An id one past the largest zone is one the panel does not hold, so the uninhibit is
            // refused.
            Assert.False(link.Device.UninhibitZone(Contents.Zones.Max(z => z.Id) + 1));
        }

        [Fact]
        public void SetDateTimeSetsThePanelsClock()
        {
            var time = new DateTime(2031, 5, 6, 7, 8, 9);

            Assert.True(link.Device.SetDateTime(time));

            // The clock is read some time after the set, so the check passes anywhere from one
            // second before to five seconds after the time sent.
            Assert.InRange((Panel.Clock - time).TotalSeconds, -1, 5);
        }

        [Fact]
        public void AnEventFromThePanelRaisesTheUpdatedEntityWithItsInfoAndStatus()
        {
            ZoneData zone = Contents.Zones.First(z => !z.Inhibited);
            Panel.Execute("alarm " + zone.Id);
            try
            {
                // The entity is matched by type and event message text, and searched for up to
                // Entity's default 30 seconds.
                ZoneUpdatedPanelEntity entity = link.Entity<ZoneUpdatedPanelEntity>(e => e.PanelEventData.EventMessage == "change-of-state:zone-in-alarm");

                Assert.NotNull(entity);
                Assert.Equal(zone.Id, entity.ZoneInfo.Id);
                Assert.Equal(ZoneState.Active, entity.ZoneStatus.CurrentStatus);
            }
            finally
            {
                // The zone is restored even when an assertion failed, because the panel is shared
                // with the class's other tests.
                Panel.Execute("restore " + zone.Id);
            }
        }
    }

    /// <summary>The link's own jobs: losing and regaining the panel, and a wrong password.</summary>
    public sealed class PanelConnectionTests
    {
        [Fact]
        public void APanelThatFallsSilentIsDisconnectedAndConnectedAgainWhenItAnswers()
        {
            // Builds a fresh link instead of using the shared fixture, because these tests break
            // the connection or never make one.
            using (var link = new PanelLink(PanelLink.FreePort()))
            {
                Assert.True(link.Device.Start());
                Assert.True(PanelLink.Until(() => link.Saw(ConnectionStatus.Connected), 30), "never connected");
                // StatusCount is read before and after the silence, so each wait looks only at
                // statuses raised from then on and not at the Connected already seen.
                int before = link.StatusCount;

                link.Panel.Silent = true;
                Assert.True(PanelLink.Until(() => link.Saw(ConnectionStatus.Disconnected, before), 30), "silence not seen");
                int lost = link.StatusCount;
                link.Panel.Silent = false;

                // Reconnecting is given a 60-second window, longer than the first connect's.
                Assert.True(PanelLink.Until(() => link.Saw(ConnectionStatus.Connected, lost), 60), "not reconnected");
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            // The device logs in with "0000" while the panel expects Password, so Start fails and
            // the panel reports no open connection.
            using (var link = new PanelLink(PanelLink.FreePort(), "0000"))
            {
                Assert.False(link.Device.Start());
                Assert.False(link.Panel.ConnectionOpen);
            }
        }
    }
}
