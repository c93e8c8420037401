/*
 * Stand-in for the alarm panel device: not the real panel. It plays one classic panel on this
 * machine over UDP, with the project's own classic framing (FrameAssembler, the CRC-16 of Crc32,
 * MessageCodec) and the shipped driver ats.classic.drv read through MessageDriverLoader. It answers
 * open-connection, keep-alives and the requests and commands 004 sends from its PanelContents,
 * applies the commands to that state, and queues the matching change-of-state message, which goes
 * out as the reply to the next keep-alive (the way the classic link takes unsolicited messages).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ace;
using Ace.Messages;
using Newtonsoft.Json.Linq;

namespace PanelStandIn
{
    public class StandInSettings
    {
        /// <summary>Address the panel listens on; the service's panel address must name it.</summary>
        public string Address { get; set; } = "127.0.0.1";
        /// <summary>UDP port; the service sends from and listens on the same port number.</summary>
        public int Port { get; set; } = 3001;
        public int PanelId { get; set; } = 1;
        public string Password { get; set; } = "1234";
        /// <summary>The driver file; null: ats.classic.drv beside this program, else in the working folder.</summary>
        public string DriverPath { get; set; }
    }

    public class StandInPanel : IDisposable
    {
        // Status codes of the one-byte status frame, as 004's StatusMessageCode reads them.
        private const int Ack = 1, CommandNotSupported = 7, Nack = 8, ConnectionNotOpen = 9;
        private const string EventPrefix = "change-of-state:";

        private readonly StandInSettings settings;
        private readonly IMessageFactory factory;
        private readonly object sync = new object();
        private readonly Queue<IMessage> events = new Queue<IMessage>();
        private UdpClient client;
        private Thread receiver;
        private volatile bool open;
        private TimeSpan clockOffset;

        public StandInPanel(StandInSettings settings, PanelContents contents)
        {
            this.settings = settings;
            Contents = contents;
            string path = settings.DriverPath ?? FindDriver();
            using (var stream = File.OpenRead(path))
            {
                IMessageDriver driver = MessageDriverLoader.LoadDriver(stream);
                if (driver == null)
                    throw new InvalidDataException(path + " is not a message driver");
                factory = driver.CreateFactory();
            }
        }

        /// <summary>The panel's contents and state; change them through Change or Execute while it runs.</summary>
        public PanelContents Contents { get; }

        /// <summary>Changes the panel's state (no message is sent; see RaiseEvent).</summary>
        public void Change(Action<PanelContents> change)
        {
            lock (sync)
                change(Contents);
        }

        /// <summary>Where the panel prints what it answers (standard output by default).</summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>While set, the panel answers nothing, as if it had dropped off the line.</summary>
        public bool Silent { get; set; }

        /// <summary>True after open-connection with the right password, until hang-up.</summary>
        public bool ConnectionOpen => open;

        /// <summary>Change-of-state messages waiting for the next keep-alive.</summary>
        public int PendingEvents
        {
            get { lock (sync) return events.Count; }
        }

        /// <summary>The panel's clock: this machine's, moved by time-date:record.</summary>
        public DateTime Clock
        {
            get { lock (sync) return DateTime.Now + clockOffset; }
        }

        public void Start()
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Parse(settings.Address), settings.Port));
            receiver = new Thread(Receive) { IsBackground = true, Name = "panel stand-in" };
            receiver.Start();
            Print($"panel {settings.PanelId} listening on {client.Client.LocalEndPoint}");
        }

        public void Stop()
        {
            UdpClient udp = Interlocked.Exchange(ref client, null);
            if (udp == null)
                return;
            udp.Close();
            receiver.Join(2000);
            open = false;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Queues a change-of-state message ("zone-in-alarm" or "change-of-state:zone-in-alarm"), with
        /// the panel's time and the given fields, for the next keep-alive.
        /// </summary>
        public void RaiseEvent(string id, params (string Name, int Value)[] fields)
        {
            if (!id.StartsWith(EventPrefix))
                id = EventPrefix + id;
            lock (sync)
            {
                IMessage message;
                try
                {
                    message = factory.CreateMessage(id);
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException("the driver has no message " + id);
                }
                DateTime now = DateTime.Now + clockOffset;
                Set(message, "year", now.Year);
                Set(message, "month", now.Month);
                Set(message, "day", now.Day);
                Set(message, "hour", now.Hour);
                Set(message, "minute", now.Minute);
                Set(message, "second", now.Second);
                foreach (var field in fields)
                {
                    try
                    {
                        Set(message, field.Name, field.Value);
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException($"{id} has no field {field.Name} taking {field.Value}");
                    }
                }
                events.Enqueue(message);
                Print($"queued {Describe(message)} for the next keep-alive ({events.Count} waiting)");
            }
        }

        #region Commands typed by a person (or given by a test)

        public const string Help =
            "alarm ZONE | restore ZONE            zone in alarm / alarm restored\n" +
            "tamper DGP | tamper-restore DGP      DGP tamper / tamper restored\n" +
            "arm AREA [USER] | disarm AREA [USER] area armed / disarmed at a keypad\n" +
            "inhibit ZONE | uninhibit ZONE        zone inhibited / uninhibited at a keypad\n" +
            "output N on|off                      output active / reset\n" +
            "event ID [NAME=VALUE ...]            any change-of-state message of the driver\n" +
            "silent | resume                      stop answering / answer again\n" +
            "show | help | quit";

        /// <summary>Runs one command line (see Help); returns what to print.</summary>
        public string Execute(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            lock (sync)
            {
                switch (words[0])
                {
                    case "alarm":
                    case "restore":
                    {
                        ZoneData zone = Contents.Zone(Arg(words, 1)) ?? throw new ArgumentException("no such zone");
                        bool alarm = words[0] == "alarm";
                        zone.State = alarm ? ZoneCondition.Active : ZoneCondition.Inactive;
                        zone.Latched = alarm ? 2 : 3;
                        zone.AlarmReported = alarm;
                        RaiseEvent(alarm ? "zone-in-alarm" : "zone-alarm-restored", ("zone", zone.Id));
                        break;
                    }
                    case "tamper":
                    case "tamper-restore":
                    {
                        DeviceData dgp = Contents.Dgp(Arg(words, 1)) ?? throw new ArgumentException("no such DGP");
                        if (words[0] == "tamper")
                            dgp.Status.Add("tamper");
                        else
                            dgp.Status.Remove("tamper");
                        RaiseEvent(words[0] == "tamper" ? "dgp-tamper" : "dgp-tamper-restore", ("dgp", dgp.Id));
                        break;
                    }
                    case "arm":
                    case "disarm":
                        if (!SetArmed(new[] { Arg(words, 1) }, words[0] == "arm", true, words.Length > 2 ? Arg(words, 2) : 0))
                            throw new ArgumentException("no such area");
                        break;
                    case "inhibit":
                    case "uninhibit":
                        if (!SetInhibited(Arg(words, 1), words[0] == "inhibit"))
                            throw new ArgumentException("no such zone, or it cannot be inhibited");
                        break;
                    case "output":
                    {
                        OutputData output = Contents.Output(Arg(words, 1)) ?? throw new ArgumentException("no such output");
                        output.Active = words.Length > 2 && words[2] == "on";
                        RaiseEvent(output.Active ? "output-active" : "output-reset", ("output", output.Id));
                        break;
                    }
                    case "event":
                        if (words.Length < 2)
                            throw new ArgumentException("event ID [NAME=VALUE ...]");
                        RaiseEvent(words[1], words.Skip(2).Select(w => w.Split('='))
                            .Select(p => (Name: p[0], Value: int.Parse(p[1]))).ToArray());
                        break;
                    case "silent":
                        Silent = true;
                        return "silent: answering nothing";
                    case "resume":
                        Silent = false;
                        return "answering again";
                    case "show":
                        return Show();
                    case "help":
                        return Help;
                    default:
                        throw new ArgumentException("unknown command; " + Help);
                }
                return "";
            }
        }

        private static int Arg(string[] words, int i)
        {
            if (words.Length <= i)
                throw new ArgumentException("a number is missing; " + Help);
            return int.Parse(words[i]);
        }

        private string Show()
        {
            var text = new StringBuilder();
            text.AppendLine($"connection {(open ? "open" : "closed")}{(Silent ? ", silent" : "")}, clock {Clock:yyyy-MM-dd HH:mm:ss}, {events.Count} events waiting");
            foreach (AreaData area in Contents.Areas)
                text.AppendLine($"area {area.Id} word {area.Word} {(area.Armed ? "armed" : "disarmed")}");
            foreach (ZoneData zone in Contents.Zones)
                text.AppendLine($"zone {zone.Id} areas {string.Join(",", zone.Areas)} {zone.State}{(zone.Inhibited ? " inhibited" : "")}");
            foreach (DeviceData dgp in Contents.Dgps)
                text.AppendLine($"dgp {dgp.Id} {string.Join(" ", dgp.Status)}");
            foreach (DeviceData ras in Contents.Ras)
                text.AppendLine($"ras {ras.Id} {string.Join(" ", ras.Status)}");
            foreach (OutputData output in Contents.Outputs)
                text.AppendLine($"output {output.Id} {(output.Active ? "on" : "off")}");
            return text.ToString().TrimEnd();
        }

        #endregion

        #region The classic link

        private void Receive()
        {
            var assembler = new FrameAssembler(2);
            UdpClient udp = client;
            var local = (IPEndPoint)udp.Client.LocalEndPoint;
            while (client != null)
            {
                IPEndPoint from = null;
                byte[] datagram;
                try
                {
                    datagram = udp.Receive(ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                foreach (byte value in datagram)
                {
                    assembler.PushByte(value);
                    if (!assembler.HasCompleteFrame())
                        continue;
                    byte[] frame = assembler.TakeFrame();
                    assembler.Reset();
                    try
                    {
                        byte[] reply = Answer(frame);
                        if (reply != null)
                            udp.Send(reply, reply.Length, ReplyEndPoint(from, local));
                    }
                    catch (Exception error) when (!(error is ObjectDisposedException))
                    {
                        Print("error: " + error.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The service sends from the port it listens on. On one machine it holds that port on every
        /// address, so a request from our own address and port is answered through the next loopback
        /// address, where only the service listens.
        /// </summary>
        private static IPEndPoint ReplyEndPoint(IPEndPoint from, IPEndPoint local)
        {
            if (!from.Equals(local) || !IPAddress.IsLoopback(local.Address))
                return from;
            byte[] address = local.Address.GetAddressBytes();
            address[3] = (byte)(address[3] == 254 ? 1 : address[3] + 1);
            return new IPEndPoint(new IPAddress(address), from.Port);
        }

        /// <summary>A frame from the host, without start byte and escapes; null: nothing to send back.</summary>
        private byte[] Answer(byte[] frame)
        {
            // Host-to-panel frames carry 0x20 in byte 0; the CRC-16 is stored low byte first.
            if (frame.Length < 4 || (frame[0] & 0x20) == 0)
                return null;
            int crc = Crc32.ComputeCrcRange(0xA001, frame, 0, frame.Length - 2);
            if (crc != frame[frame.Length - 2] + (frame[frame.Length - 1] << 8))
            {
                Print("dropped a frame with a wrong CRC");
                return null;
            }
            if (((frame[0] >> 6) | (frame[1] << 2)) != (settings.PanelId & 0x3FF) || Silent)
                return null;

            // A nonzero low nibble (the poll mode) marks a keep-alive.
            if ((frame[0] & 0x0F) != 0)
                return AnswerKeepAlive();

            var payload = new byte[frame.Length - 4];
            Buffer.BlockCopy(frame, 2, payload, 0, payload.Length);
            IMessage request;
            try
            {
                request = MessageCodec.Deserialize(factory, payload);
            }
            catch (Exception error)
            {
                Print($"unknown request {BitConverter.ToString(payload)} ({error.Message}) -> status {CommandNotSupported}");
                return StatusFrame(CommandNotSupported);
            }
            lock (sync)
            {
                int status;
                IMessage reply = Handle(request, out status);
                Print($"{Describe(request)} -> {(reply != null ? reply.Info.Id : StatusName(status))}");
                return reply != null ? MessageFrame(reply) : StatusFrame(status);
            }
        }

        private byte[] AnswerKeepAlive()
        {
            if (!open)
                return null;
            lock (sync)
            {
                if (events.Count == 0)
                    return StatusFrame(Ack);
                IMessage message = events.Dequeue();
                Print($"keep-alive -> {Describe(message)}");
                return MessageFrame(message);
            }
        }

        private byte[] MessageFrame(IMessage message)
        {
            return Frame(0, MessageCodec.Serialize(message, protocol => true));
        }

        private byte[] StatusFrame(int status)
        {
            return Frame(status, new byte[0]);
        }

        /// <summary>
        /// Panel-to-host frame: byte 0 = low two bits of the panel id in bits 7-6 and the status in the
        /// low nibble (0 when a message follows), byte 1 = id >> 2, the message, the CRC-16 low byte
        /// first; then 0x5E starts it and a 0x5E inside is sent as 5E FF.
        /// </summary>
        private byte[] Frame(int status, byte[] message)
        {
            var frame = new byte[message.Length + 4];
            frame[0] = (byte)((settings.PanelId << 6) | status);
            frame[1] = (byte)(settings.PanelId >> 2);
            Buffer.BlockCopy(message, 0, frame, 2, message.Length);
            int crc = Crc32.ComputeCrcRange(0xA001, frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            var escaped = new List<byte>(frame.Length + 4) { 0x5E };
            foreach (byte value in frame)
            {
                escaped.Add(value);
                if (value == 0x5E)
                    escaped.Add(0xFF);
            }
            return escaped.ToArray();
        }

        #endregion

        #region Requests and commands

        /// <summary>The reply message, or null and the status code to answer with.</summary>
        private IMessage Handle(IMessage request, out int status)
        {
            status = Ack;
            string id = request.Info.Id;
            if (id == "connection-control:open-connection")
            {
                string password = ((request.GetProperty("password", 0, typeof(string)) as string) ?? "").TrimEnd('\0');
                open = password == settings.Password;
                status = open ? Ack : Nack;
                return null;
            }
            if (id == "connection-control:hangupconnection")
            {
                open = false;
                return null;
            }
            if (!open)
            {
                status = ConnectionNotOpen;
                return null;
            }

            var all = Contents.Areas.Select(a => a.Id);
            switch (id)
            {
                case "time-date:record":
                    return Status(SetClock(request), out status);
                case "alarm-action:arm-areas":
                    return Status(SetArmed(RowValues(request, "area"), true, false, 0), out status);
                case "alarm-action:forced-arm-areas":
                    return Status(SetArmed(RowValues(request, "area"), true, true, 0), out status);
                case "alarm-action:disarm-areas":
                    return Status(SetArmed(RowValues(request, "area"), false, true, 0), out status);
                case "alarm-action:arm-all-areas":
                    return Status(SetArmed(all, true, false, 0), out status);
                case "alarm-action:forced-arm-all-areas":
                    return Status(SetArmed(all, true, true, 0), out status);
                case "alarm-action:disarm-all-areas":
                    return Status(SetArmed(all, false, true, 0), out status);
                case "alarm-action:arm-area":
                    var flagged = Enumerable.Range(1, 16).Where(a => Bool(request, "area." + a)).ToArray();
                    return Status(flagged.Length > 0 && SetArmed(flagged, true, false, Int(request, "user")), out status);
                case "alarm-action:inhibit-zone":
                    return Status(SetInhibited(Int(request, "zone"), true), out status);
                case "alarm-action:uninhibit-zone":
                    return Status(SetInhibited(Int(request, "zone"), false), out status);
            }

            int start = Int(request, "starting"), end = Int(request, "ending");
            if (start < 1 || end < start)
                return Status(false, out status);
            switch (id)
            {
                case "area:request":
                    return AreaRecord(Contents.Area(start));
                case "area-status:request":
                    return Rows("area-status:response", "area", start, end, AreaStatusRow);
                case "zone:request":
                    return ZoneRecord(Contents.Zone(start));
                case "zone-status:request":
                    return Rows("zone-status:response", "zone", start, end, ZoneStatusRow);
                case "extra-zone-status:request":
                    return Rows("extra-zone-status:response", "zone", start, end, (message, row, zone) =>
                        ZoneFlags(message, row, Contents.Zone(zone)));
                case "ras:request":
                    return DeviceRecord("ras:record", "ras", Contents.RasUnit(start));
                case "ras-status:request":
                    return Rows("ras-status:response", "ras", start, end, (message, row, ras) =>
                        DeviceFlags(message, row, "ras", Contents.RasUnit(ras)));
                case "dgp:request":
                    return DeviceRecord("dgp:record", "dgp", Contents.Dgp(start));
                case "dgp-status:request":
                    return Rows("dgp-status:response", "dgp", start, end, (message, row, dgp) =>
                        DeviceFlags(message, row, "dgp", Contents.Dgp(dgp)));
                case "output:request":
                    if (start == end && Contents.Output(start) == null)
                        return null;
                    return Rows("output:record", "output", start, end, OutputRow);
                case "output-status:request":
                    return Rows("output-status:response", "output", start, end, (message, row, output) =>
                    {
                        OutputData data = Contents.Output(output);
                        Set(message, "active", data != null && data.Active, row);
                        Set(message, "inverted", data != null && data.Invert, row);
                    });
                case "word:request":
                    string text;
                    if (!Contents.Words.TryGetValue(start, out text))
                        return Status(false, out status);
                    IMessage word = factory.CreateMessage("word:record");
                    Set(word, "word", start);
                    Set(word, "text", text);
                    return word;
            }
            status = CommandNotSupported;
            return null;
        }

        private static IMessage Status(bool done, out int status)
        {
            status = done ? Ack : Nack;
            return null;
        }

        private bool SetClock(IMessage request)
        {
            try
            {
                var time = new DateTime(Int(request, "year"), Int(request, "month"), Int(request, "day"),
                    Int(request, "hour"), Int(request, "minute"), Int(request, "second"));
                clockOffset = time - DateTime.Now;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Arms or disarms the areas; an area that doesn't exist refuses the whole command, and so does
        /// an unsealed, uninhibited zone of an area to arm unless the arming is forced.
        /// </summary>
        private bool SetArmed(IEnumerable<int> ids, bool arm, bool force, int user)
        {
            var areas = ids.Select(Contents.Area).ToList();
            if (areas.Count == 0 || areas.Contains(null))
                return false;
            if (arm && !force && areas.Any(a => ZonesOf(a.Id).Any(z => !z.Inhibited && z.State != ZoneCondition.Inactive)))
                return false;
            foreach (AreaData area in areas.Where(a => a.Armed != arm))
            {
                area.Armed = arm;
                RaiseEvent(arm ? "area-armed" : "area-disarmed", ("area", area.Id), ("user", user));
            }
            return true;
        }

        private bool SetInhibited(int id, bool inhibit)
        {
            ZoneData zone = Contents.Zone(id);
            if (zone == null || (inhibit && zone.NoInhibit))
                return false;
            if (zone.Inhibited != inhibit)
            {
                zone.Inhibited = inhibit;
                RaiseEvent(inhibit ? "zone-inhibited" : "zone-uninhibited", ("zone", id));
            }
            return true;
        }

        private IEnumerable<ZoneData> ZonesOf(int area)
        {
            return Contents.Zones.Where(z => z.Areas.Contains(area));
        }

        private IMessage AreaRecord(AreaData area)
        {
            if (area == null)
                return null;
            IMessage message = factory.CreateMessage("area:record");
            Set(message, "area", area.Id);
            Set(message, "text-word", area.Word ?? 0xFFFF);
            Set(message, "entry-time", area.EntryTime);
            Set(message, "exit-time", area.ExitTime);
            return message;
        }

        private void AreaStatusRow(IMessage message, int row, int id)
        {
            var zones = ZonesOf(id).ToList();
            Set(message, "alarms", zones.Any(z => z.Latched == 2), row);
            Set(message, "active-zones", zones.Any(z => !z.Inhibited && z.State != ZoneCondition.Inactive), row);
            Set(message, "inhibited-zones", zones.Any(z => z.Inhibited), row);
            // Exit and entry times are always reported here as not running, because SetArmed arms
            // an area at once and queues area-armed straight away, ignoring the area's ExitTime
            // and EntryTime. A real panel instead runs the area's exit time when the area is
            // armed.
            Set(message, "exit-times", false, row);
            Set(message, "entry-times", false, row);
            Set(message, "local-alarms", zones.Any(z => z.Latched == 5), row);
            Set(message, "console-warning", false, row);
            Set(message, "armed", Contents.Area(id)?.Armed ?? false, row);
        }

        private IMessage ZoneRecord(ZoneData zone)
        {
            if (zone == null)
                return null;
            IMessage message = factory.CreateMessage("zone:record");
            Set(message, "zone", zone.Id);
            Set(message, "type", zone.Type);
            Set(message, "channel", 0xFF);
            for (int i = 1; i <= 16; i++)
                Set(message, "area." + i, zone.Areas.Contains(i));
            for (int i = 1; i <= 4; i++)
            {
                Set(message, "text-word." + i, zone.Words.Count >= i ? zone.Words[i - 1] : 0xFFFF);
                Set(message, "text-var." + i, 0xFF);
            }
            SetFields(message, zone.Record);
            return message;
        }

        private void ZoneStatusRow(IMessage message, int row, int id)
        {
            ZoneData zone = Contents.Zone(id);
            Set(message, "status", 0, row);
            Set(message, "alarm-reported", zone != null && zone.AlarmReported, row);
            Set(message, "latched-state", zone?.Latched ?? 3, row);
            Set(message, "current-state", (int)(zone?.State ?? ZoneCondition.Inactive), row);
        }

        private static void ZoneFlags(IMessage message, int row, ZoneData zone)
        {
            foreach (string flag in new[] { "disabled", "soak-test", "changed", "antimask-active" })
                Set(message, flag, zone != null && zone.Status.Contains(flag), row);
            Set(message, "inhibited", zone != null && zone.Inhibited, row);
        }

        private IMessage DeviceRecord(string id, string key, DeviceData device)
        {
            if (device == null)
                return null;
            IMessage message = factory.CreateMessage(id);
            Set(message, key, device.Id);
            Set(message, "poll", device.Poll);
            Set(message, "acpo-area", 0xFF);
            if (key == "dgp")
                Set(message, "type", device.Type);
            else
                Set(message, "output", 0xFF);
            SetFields(message, device.Record);
            return message;
        }

        /// <summary>Every row field of a RAS or DGP status: "polled" from Poll, the others from Status.</summary>
        private static void DeviceFlags(IMessage message, int row, string key, DeviceData device)
        {
            foreach (IPropertyInfo property in message.Info.Properties.Where(p => p.Id != key))
                Set(message, property.Id, device != null && (property.Id == "polled" ? device.Poll : device.Status.Contains(property.Id)), row);
        }

        private void OutputRow(IMessage message, int row, int id)
        {
            OutputData output = Contents.Output(id);
            Set(message, "event-flag", output?.EventFlag ?? 0xFF, row);
            Set(message, "timezone", output?.Timezone ?? 0, row);
            Set(message, "invert", output != null && output.Invert, row);
            Set(message, "inactive", output != null && output.Inactive, row);
        }

        /// <summary>A reply with one row for each id from start to end; the header field names the first.</summary>
        private IMessage Rows(string id, string key, int start, int end, Action<IMessage, int, int> fill)
        {
            IMessage message = factory.CreateMessage(id);
            message.Count = end - start + 1;
            Set(message, key, start);
            for (int row = 1; row <= message.Count; row++)
                fill(message, row, start + row - 1);
            return message;
        }

        private static IEnumerable<int> RowValues(IMessage request, string field)
        {
            return Enumerable.Range(1, request.Count).Select(row => Int(request, field, row)).ToList();
        }

        #endregion

        #region Message fields

        private static int Int(IMessage message, string name, int index = 0)
        {
            return Convert.ToInt32(message.GetProperty(name, index, typeof(int)));
        }

        private static bool Bool(IMessage message, string name, int index = 0)
        {
            return message.GetPropertyStatus(name, index) == PropertyStatus.Ok && (bool)message.GetProperty(name, index, typeof(bool));
        }

        private static void Set(IMessage message, string name, object value, int index = 0)
        {
            message.SetProperty(name, index, value);
        }

        private static void SetFields(IMessage message, Dictionary<string, JToken> fields)
        {
            foreach (var field in fields)
            {
                switch (field.Value.Type)
                {
                    case JTokenType.Boolean:
                        Set(message, field.Key, (bool)field.Value);
                        break;
                    case JTokenType.Integer:
                        Set(message, field.Key, (int)field.Value);
                        break;
                    default:
                        Set(message, field.Key, (string)field.Value);
                        break;
                }
            }
        }

        /// <summary>The message id and its fields that are set (false flags left out).</summary>
        private static string Describe(IMessage message)
        {
            var text = new StringBuilder(message.Info.Id);
            foreach (IPropertyInfo property in message.Info.Properties)
            {
                for (int index = 0; index <= message.Count; index++)
                {
                    object value;
                    try
                    {
                        if (message.GetPropertyStatus(property.Id, index) != PropertyStatus.Ok)
                            continue;
                        value = message.GetProperty(property.Id, index, null);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (value == null || false.Equals(value))
                        continue;
                    text.Append(' ').Append(property.Id).Append(index > 0 ? "[" + index + "]" : "").Append('=')
                        .Append(property.Id == "password" ? "***" : value is string s ? s.TrimEnd('\0') : value);
                }
            }
            return text.ToString();
        }

        private static string StatusName(int status)
        {
            switch (status)
            {
                case Ack: return "ACK";
                case Nack: return "NACK";
                case ConnectionNotOpen: return "connection not open";
                case CommandNotSupported: return "not supported";
                default: return "status " + status;
            }
        }

        #endregion

        private void Print(string line)
        {
            TextWriter output = Output;
            if (output == null)
                return;
            lock (output)
                output.WriteLine($"{DateTime.Now:HH:mm:ss} {line}");
        }

        private static string FindDriver()
        {
            const string name = "ats.classic.drv";
            string beside = Path.Combine(Path.GetDirectoryName(typeof(StandInPanel).Assembly.Location), name);
            return File.Exists(beside) ? beside : Path.Combine(Environment.CurrentDirectory, name);
        }
    }
}
