/*
 * Stand-in for the alarm panel device: not the real panel. What the stand-in panel holds (areas,
 * zones, RAS, DGP, outputs, custom words) and its changing state, read from a small JSON data file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PanelStandIn
{
    /// <summary>
    /// Current state of a zone, with the numbers the panel reports in zone-status:response.
    /// </summary>
    public enum ZoneCondition { Short = 0, Open = 1, Active = 2, Inactive = 3, Masked = 4 }

    public class PanelContents
    {
        public List<AreaData> Areas { get; set; } = new List<AreaData>();
        public List<ZoneData> Zones { get; set; } = new List<ZoneData>();
        public List<DeviceData> Ras { get; set; } = new List<DeviceData>();
        public List<DeviceData> Dgps { get; set; } = new List<DeviceData>();
        public List<OutputData> Outputs { get; set; } = new List<OutputData>();
        /// <summary>Custom words (800-999) the panel answers to word:request.</summary>
        public Dictionary<int, string> Words { get; set; } = new Dictionary<int, string>();

        public static PanelContents Load(string path)
        {
            var contents = JsonConvert.DeserializeObject<PanelContents>(File.ReadAllText(path)) ?? new PanelContents();
            contents.GiveNamesWords();
            return contents;
        }

        /// <summary>
        /// An area or zone given a name rather than a word id gets a free custom word for it.
        /// </summary>
        public void GiveNamesWords()
        {
            int next = 800;
            foreach (var area in Areas.Where(a => a.Word == null && a.Name != null))
                area.Word = AddWord(ref next, area.Name);
            foreach (var zone in Zones.Where(z => z.Words.Count == 0 && z.Name != null))
                zone.Words.Add(AddWord(ref next, zone.Name));
        }

        private int AddWord(ref int next, string text)
        {
            while (Words.ContainsKey(next))
                next++;
            Words[next] = text;
            return next;
        }

        public AreaData Area(int id) => Areas.FirstOrDefault(a => a.Id == id);
        public ZoneData Zone(int id) => Zones.FirstOrDefault(z => z.Id == id);
        public DeviceData RasUnit(int id) => Ras.FirstOrDefault(r => r.Id == id);
        public DeviceData Dgp(int id) => Dgps.FirstOrDefault(d => d.Id == id);
        public OutputData Output(int id) => Outputs.FirstOrDefault(o => o.Id == id);
    }

    public class AreaData
    {
        public int Id { get; set; }
        /// <summary>Word id of the area's name (a word of wordConfig.json, or a custom word 800-999).</summary>
        public int? Word { get; set; }
        public string Name { get; set; }
        public int EntryTime { get; set; }
        public int ExitTime { get; set; }
        public bool Armed { get; set; }
    }

    public class ZoneData
    {
        public int Id { get; set; }
        /// <summary>Zone type; 6, 31, 34 and 35 are alarm-group zones.</summary>
        public int Type { get; set; } = 1;
        public List<int> Areas { get; set; } = new List<int>();
        /// <summary>Word ids of the zone's text (text-word.1..4).</summary>
        public List<int> Words { get; set; } = new List<int>();
        public string Name { get; set; }
        public bool Inhibited { get; set; }
        public ZoneCondition State { get; set; } = ZoneCondition.Inactive;
        /// <summary>Latched state: 1 tamper, 2 in alarm, 3 inactive, 4 night hold-up, 5 local alarm, 7 inhibited.</summary>
        public int Latched { get; set; } = 3;
        public bool AlarmReported { get; set; }
        /// <summary>Further zone:record fields by their driver names (e.g. "alarm-group", "chime", "no-inhibit").</summary>
        public Dictionary<string, JToken> Record { get; set; } = new Dictionary<string, JToken>();
        /// <summary>extra-zone-status flags that are set (e.g. "soak-test", "antimask-active").</summary>
        public HashSet<string> Status { get; set; } = new HashSet<string>();

        internal bool NoInhibit => Record.TryGetValue("no-inhibit", out var value) && value.Type == JTokenType.Boolean && (bool)value;
    }

    /// <summary>A RAS or a DGP.</summary>
    public class DeviceData
    {
        public int Id { get; set; }
        /// <summary>DGP type (0 standard, 1 four-door, ...); unused for a RAS.</summary>
        public int Type { get; set; }
        public bool Poll { get; set; } = true;
        /// <summary>Further ras:record / dgp:record fields by their driver names (e.g. "lcd-keypad", "acpo-area").</summary>
        public Dictionary<string, JToken> Record { get; set; } = new Dictionary<string, JToken>();
        /// <summary>Status flags that are set, by their driver names (e.g. "tamper", "off-line", "main-fail").</summary>
        public HashSet<string> Status { get; set; } = new HashSet<string>();
    }

    public class OutputData
    {
        public int Id { get; set; }
        public int EventFlag { get; set; }
        public int Timezone { get; set; }
        public bool Invert { get; set; }
        public bool Inactive { get; set; }
        public bool Active { get; set; }
    }
}
