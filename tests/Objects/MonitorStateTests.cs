/*
 * Checks the precedence by which a DGP, a RAS and a zone each pick the single state shown for
 * monitoring. Each test sets every fault flag, then clears them one at a time and asserts the
 * state after each step. The order of the asserts is therefore the order of precedence, from most
 * serious down to Online.
 */
using Xunit;

namespace MasterPanel.Tests.Objects
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Objects.MasterPanelDGP;
    using DalvaVan.CCureIntegration.MasterPanel.Objects.Objects.MasterPanelRAS;

    /// <summary>The state the host's monitoring shows for a zone, DGP or RAS.</summary>
    public class MonitorStateTests
    {
        [Fact]
        public void DgpShowsItsMostSeriousFault()
        {
            // All six faults are set at once. Offline outranks the rest, then low battery, then
            // fuse failure, which shows as PowerIssue, then tamper, tamper inhibited and siren
            // failure.
            var dgp = new MasterPanelDGP { Offline = true, LowBattery = true, FuseFail = true, Tamper = true, TamperInhibited = true, SirenFail = true };

            Assert.Equal(MasterPanelDGPState.Offline, dgp.MonitorState);
            dgp.Offline = false;
            Assert.Equal(MasterPanelDGPState.BatteryIssue, dgp.MonitorState);
            dgp.LowBattery = false;
            Assert.Equal(MasterPanelDGPState.PowerIssue, dgp.MonitorState);
            dgp.FuseFail = false;
            Assert.Equal(MasterPanelDGPState.Tamper, dgp.MonitorState);
            dgp.Tamper = false;
            Assert.Equal(MasterPanelDGPState.TamperInhibited, dgp.MonitorState);
            dgp.TamperInhibited = false;
            Assert.Equal(MasterPanelDGPState.SirenMonitorFail, dgp.MonitorState);
            dgp.SirenFail = false;
            Assert.Equal(MasterPanelDGPState.Online, dgp.MonitorState);
        }

        [Fact]
        public void RasShowsItsMostSeriousFault()
        {
            // For a RAS the order is Offline, Tamper, Inhibited, then TamperInhibited; with none
            // of these set it shows Online.
            var ras = new MasterPanelRAS { Offline = true, Tamper = true, Inhibited = true, TamperInhibited = true };

            Assert.Equal(MasterPanelRASState.Offline, ras.MonitorState);
            ras.Offline = false;
            Assert.Equal(MasterPanelRASState.Tamper, ras.MonitorState);
            ras.Tamper = false;
            Assert.Equal(MasterPanelRASState.Inhibited, ras.MonitorState);
            ras.Inhibited = false;
            Assert.Equal(MasterPanelRASState.TamperInhibited, ras.MonitorState);
            ras.TamperInhibited = false;
            Assert.Equal(MasterPanelRASState.Online, ras.MonitorState);
        }

        [Fact]
        public void ZoneShowsDisabledElseItsLatchedState()
        {
            // Disabled outranks any latched status, even InAlarm.
            var zone = new MasterPanelZone { Disabled = true, LatchedStatus = ZoneLatchedState.InAlarm };

            Assert.Equal(ZoneState.Disabled, zone.ZoneState);
            zone.Disabled = false;
            Assert.Equal(ZoneState.InAlarm, zone.ZoneState);
            // A latched value with no named member, here 42, maps to ZoneState.Unknown rather than
            // throwing.
            zone.LatchedStatus = (ZoneLatchedState)42;
            Assert.Equal(ZoneState.Unknown, zone.ZoneState);
        }
    }
}
