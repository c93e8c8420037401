/*
 * Holds the connection settings for one master panel and the timing used to ping it, and converts
 * the ping values into the Ace PingSettings type. By default the panel is pinged every 1000 ms
 * with a 5000 ms timeout and no retries.
 */
using Ace;
using System.Net;

namespace DalvaVan.MasterPanel.Integration.Interfaces
{
    public class MasterPanelCommSettings
    {
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }
        public int PanelId { get; set; }

        public override string ToString()
        {
            // The Password is left out of this text.
            return $"IpAddress: {Address} Port: {Port} PanelId: {PanelId}";
        }
    }

    public class MasterPanelPingSettings
    {
        public int FrequencyMs { get; set; }
        public int TimeoutMs { get; set; }
        public int Retries { get; set; }

        public static MasterPanelPingSettings Default()
        {
            return new MasterPanelPingSettings
            {
                FrequencyMs = 1000,
                TimeoutMs = 5000,
                Retries = 0
            };
        }

        public PingSettings ToPanelPingSettings()
        {
            // The values are passed in the order frequency, timeout, retries.
            return new PingSettings(FrequencyMs, TimeoutMs, Retries);
        }
    }
}
