using System;
using System.IO;
using System.Linq;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using HostStandIn;
using MasterPanel.Tests.Integration;
using PanelStandIn;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using Xunit;

namespace MasterPanel.Tests.Server
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    /// <summary>The zone name provider the tests' app.config names (the ZoneNameProvider app setting).</summary>
    public class PanelZoneNameProvider : IZoneNameProvider
    {
        public string GetZoneName(MasterPanel panel, ZoneInfoPanelData zone) => $"{panel.Name} zone {zone.Id}";
    }

    /// <summary>
    /// The panel stand-in on this machine and the host stand-in's start (seed file, then the steps of
    /// DeviceService.ConnectAndStartProcess) running the real MasterPanelServer, once for the Server tests.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly int Port = PanelLink.FreePort();
        public readonly StandInPanel Panel;
        public readonly StandInHost Host = new StandInHost();
        public readonly int PanelObjectId;
        private bool _synced;

        public ServerFixture()
        {
            Panel = NewPanel(Port);
            var seed = Path.GetTempFileName();
            File.WriteAllText(seed, $"[{{ \"type\": \"MasterPanel\", \"Name\": \"Server test panel\", \"Enabled\": true, " +
                                    $"\"IpAddress\": \"127.0.0.1\", \"Port\": {Port}, \"Password\": \"{PanelLink.Password}\", \"PanelId\": 1 }}]");
            Host.Seed(seed);
            File.Delete(seed);
            PanelObjectId = Find<MasterPanel>("Name = ?", "Server test panel").Single().ObjectID;
            Host.Start();
            Online();
        }

        public static ClientServerConnection Connection => ClientServerConnection.Instance;

        public MasterPanel PanelObject => (MasterPanel)Connection.FindObject(typeof(MasterPanel), PanelObjectId);

        public static StandInPanel NewPanel(int port)
        {
            var panel = new StandInPanel(new StandInSettings { Port = port, Password = PanelLink.Password, DriverPath = PanelLink.Repo("DalvaVan.MasterPanel.Integration", "drivers", "ats.classic.drv") },
                PanelContents.Load(PanelLink.Repo("stubs", "PanelStandIn", "panel.json"))) { Output = TextWriter.Null };
            panel.Start();
            return panel;
        }

        public static T[] Find<T>(string query, params object[] values) =>
            Connection.FindCollection(typeof(T), query, values).Cast<T>().ToArray();

        public static Journaling3 Journal(int after, string text, int seconds = 30)
        {
            Journaling3 entry = null;
            PanelLink.Until(() => (entry = Connection.Journal.Skip(after).FirstOrDefault(j => j.MessageText?.Contains(text) == true)) != null, seconds);
            return entry;
        }

        public void Online()
        {
            Assert.True(PanelLink.Until(() => PanelObject.OnlineState == OnlineState.Online, 60), "the panel object is not online");
        }

        /// <summary>Runs a server action on an object as the host does, and waits for the service to handle it.</summary>
        public static int Run<T>(int targetId) where T : SoftwareHouse.CrossFire.Common.Interfaces.IServerAction, new()
        {
            var before = Connection.Journal.Count;
            new T { TargetId = targetId }.Execute();
            Connection.WaitForCallbacks();
            return before;
        }

        /// <summary>A full synchronisation of the panel, through the sync server action.</summary>
        public void Sync()
        {
            Assert.NotNull(Journal(Run<MasterPanelSyncServerAction>(PanelObjectId), "Synchronization of panel 1 ended.", 60));
            // The service handles each piece of sync data on a task of its own: the last may land after the end.
            PanelLink.Until(() => Stored() == Expected(), 30);
            Assert.Equal(Expected(), Stored());
            _synced = true;
        }

        private static readonly string[] AreaNames = { null, "Office", "Warehouse", "Server Hall" };

        /// <summary>The panel's areas, zones, RAS, DGPs and outputs as the child objects should show them.</summary>
        public string Expected() => string.Join("\n", Panel.Contents.Areas.Select(a => $"area {a.Id} {AreaNames[a.Id]} {a.Armed}")
            .Concat(Panel.Contents.Zones.Select(z => $"zone {z.Id} {string.Join(",", z.Areas)} {z.Inhibited}"))
            .Concat(Panel.Contents.Ras.Select(r => $"ras {r.Id} {r.Status.Contains("tamper")}"))
            .Concat(Panel.Contents.Dgps.Where(d => d.Id <= ClassicMasterPanelDevice.MaxDGP).Select(d => $"dgp {d.Id} {d.Status.Contains("main-fail")}"))
            .Concat(Panel.Contents.Outputs.Select(o => $"output {o.Id} {o.EventFlag} {o.Active}")));

        /// <summary>The panel object's children, in the same form.</summary>
        public string Stored() => string.Join("\n", Children<MasterPanelArea>().OrderBy(a => a.AreaId).Select(a => $"area {a.AreaId} {a.Name} {a.Armed}")
            .Concat(Children<MasterPanelZone>().OrderBy(z => z.ZoneId).Select(z => $"zone {z.ZoneId} {z.AssignedAreas} {z.Inhibited}"))
            .Concat(Children<MasterPanelRAS>().OrderBy(r => r.RASId).Select(r => $"ras {r.RASId} {r.Tamper}"))
            .Concat(Children<MasterPanelDGP>().OrderBy(d => d.DGPId).Select(d => $"dgp {d.DGPId} {d.MainsFail}"))
            .Concat(Children<MasterPanelOutput>().OrderBy(o => o.OutputId).Select(o => $"output {o.OutputId} {o.EventFlag} {o.Active}")));

        public T[] Children<T>() => Find<T>("PanelId = ?", PanelObjectId);

        /// <summary>The panel synchronised once.</summary>
        public void Synced()
        {
            if (!_synced)
            {
                Sync();
            }
        }

        public void Dispose()
        {
            Host.Stop();
            Panel.Dispose();
        }
    }

    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
