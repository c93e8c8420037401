/*
 * Stand-in for the host server and its administration client: not the real host. It seeds the in-memory
 * store of the host SDK stand-in (stubs/HostSdk) from a small file, connects and starts the service's real
 * server component the way DeviceService.ConnectAndStartProcess does, and runs what an operator does at the
 * administration client: the ten server actions on an object, creating / changing / deleting objects,
 * listing them with their properties, reading the journal, stopping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using Newtonsoft.Json.Linq;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Interfaces;

namespace HostStandIn
{
    public class StandInHost
    {
        public static readonly Dictionary<string, Type> Actions = new Dictionary<string, Type>
        {
            ["sync"] = typeof(MasterPanelSyncServerAction),
            ["sync-area"] = typeof(MasterPanelSyncAreaServerAction),
            ["sync-zone"] = typeof(MasterPanelSyncZoneServerAction),
            ["arm"] = typeof(MasterPanelRamServerAction),
            ["disarm"] = typeof(MasterPanelDisramServerAction),
            ["arm-area"] = typeof(MasterPanelAreaRamServerAction),
            ["disarm-area"] = typeof(MasterPanelAreaDisramServerAction),
            ["bypass"] = typeof(MasterPanelZoneBypassServerAction),
            ["unbypass"] = typeof(MasterPanelZoneUnbypassServerAction),
            ["set-time"] = typeof(MasterPanelSetDateTimeServerAction),
        };

        public static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["panel"] = typeof(MasterPanel),
            ["area"] = typeof(MasterPanelArea),
            ["zone"] = typeof(MasterPanelZone),
            ["ras"] = typeof(MasterPanelRAS),
            ["dgp"] = typeof(MasterPanelDGP),
            ["output"] = typeof(MasterPanelOutput),
        };

        public const string Help =
            "ACTION ID                      one of the server actions on a panel, area or zone object:\n" +
            "                               sync, set-time, arm, disarm (panel); sync-area, arm-area, disarm-area (area);\n" +
            "                               sync-zone, bypass, unbypass (zone)\n" +
            "create TYPE NAME=VALUE ...     TYPE: panel, area, zone, ras, dgp, output (or the class name)\n" +
            "change TYPE ID NAME=VALUE ...  writes the properties of a stored object\n" +
            "delete TYPE ID\n" +
            "list [TYPE]                    the stored objects with their properties\n" +
            "journal [N]                    the last N journal entries (20)\n" +
            "help | stop";

        private MasterPanelServer _server;

        public static ClientServerConnection Connection => ClientServerConnection.Instance;

        /// <summary>Stores the objects of a seed file: a JSON array of objects, each with "type" and its properties.</summary>
        public void Seed(string path)
        {
            foreach (JObject item in JArray.Parse(File.ReadAllText(path)))
            {
                var dso = (DataServiceObject)Activator.CreateInstance(TypeOf((string)item["type"]));
                foreach (var property in item.Properties().Where(p => p.Name != "type"))
                {
                    var info = PropertyOf(dso.GetType(), property.Name);
                    info.SetValue(dso, property.Value.ToObject(info.PropertyType));
                }

                Connection.PersistObject(dso, null);
            }
        }

        /// <summary>The steps of DeviceService.ConnectAndStartProcess.</summary>
        public bool Start()
        {
            if (!Connection.ConnectToServer())
            {
                return false;
            }

            Connection.HeartBeat = true;
            ClientServerConnection.LostServerCommunication += OnLostServerCommunication;
            _server = new MasterPanelServer();
            _server.Connect();
            return true;
        }

        /// <summary>What DeviceService.OnStop does to the server component and the connection.</summary>
        public void Stop()
        {
            ClientServerConnection.LostServerCommunication -= OnLostServerCommunication;
            Interlocked.Exchange(ref _server, null)?.Shutdown();
            Connection.WaitForCallbacks();
            Connection.Dispose();
        }

        private void OnLostServerCommunication(object sender, EventArgs e)
        {
            Console.WriteLine("Connection to server lost. Stopping the server component.");
            Stop();
        }

        /// <summary>Runs one command line (see Help); returns what to print.</summary>
        public string Execute(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }

            var journalBefore = Connection.Journal.Count;
            if (Actions.TryGetValue(words[0], out var actionType))
            {
                var action = (IServerAction)Activator.CreateInstance(actionType);
                action.TargetId = Id(words, 1);
                action.Execute();
                Connection.WaitForCallbacks();
                return JournalSince(journalBefore);
            }

            switch (words[0])
            {
                case "create":
                {
                    var dso = (DataServiceObject)Activator.CreateInstance(TypeOf(Word(words, 1)));
                    SetProperties(dso, line);
                    Connection.PersistObject(dso, null);
                    Connection.WaitForCallbacks();
                    return ($"created {words[1]} {dso["ObjectID"]}\n" + JournalSince(journalBefore)).TrimEnd();
                }
                case "change":
                case "delete":
                {
                    var dso = Connection.FindObject(TypeOf(Word(words, 1)), Id(words, 2))
                              ?? throw new ArgumentException($"no {words[1]} {words[2]}");
                    if (words[0] == "change")
                    {
                        SetProperties(dso, line);
                    }
                    else
                    {
                        dso.MarkForDeletion = true;
                    }

                    Connection.PersistObject(dso, null);
                    Connection.WaitForCallbacks();
                    return JournalSince(journalBefore);
                }
                case "list":
                    return string.Join("\n", (words.Length > 1 ? new[] { TypeOf(words[1]) } : Types.Values.ToArray()).SelectMany(List));
                case "journal":
                {
                    var journal = Connection.Journal;
                    return JournalSince(Math.Max(0, journal.Count - (words.Length > 1 ? Id(words, 1) : 20)));
                }
                case "help":
                    return Help;
                default:
                    throw new ArgumentException("unknown command; type help");
            }
        }

        private static IEnumerable<string> List(Type type)
        {
            using (var collection = Connection.FindCollection(type, null))
            {
                collection.LoadContainerOnEnumeration = false;
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.DeclaringType != typeof(DataServiceObject) && p.GetIndexParameters().Length == 0 && p.PropertyType != typeof(ObjectKey))
                    .ToList();
                foreach (var dso in collection)
                {
                    var text = new StringBuilder(Types.First(t => t.Value == type).Key).Append(' ').Append(dso["ObjectID"]).Append(':');
                    foreach (var property in properties.Where(p => p.Name != "ObjectID"))
                    {
                        object value;
                        try
                        {
                            value = property.GetValue(dso);
                        }
                        catch (TargetInvocationException)
                        {
                            continue;
                        }

                        text.Append(' ').Append(property.Name).Append('=').Append(value is string s && s.Contains(' ') ? $"\"{s}\"" : value);
                    }

                    yield return text.ToString();
                }
            }
        }

        private static string JournalSince(int index) =>
            string.Join("\n", Connection.Journal.Skip(index).Select(j => "journal: " + j));

        /// <summary>Sets the NAME=VALUE (or NAME="VALUE WITH SPACES") pairs of a command line.</summary>
        private static void SetProperties(DataServiceObject dso, string line)
        {
            foreach (Match pair in Regex.Matches(line, "(\\w+)=(\"([^\"]*)\"|\\S+)"))
            {
                var info = PropertyOf(dso.GetType(), pair.Groups[1].Value);
                var text = pair.Groups[3].Success ? pair.Groups[3].Value : pair.Groups[2].Value;
                var type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                info.SetValue(dso, TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text));
            }
        }

        private static PropertyInfo PropertyOf(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"{type.Name} has no property {name} to set");

        private static Type TypeOf(string name) =>
            Types.TryGetValue(name, out var type) ? type
                : Types.Values.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                  ?? throw new ArgumentException($"unknown type {name}; one of {string.Join(", ", Types.Keys)}");

        private static string Word(string[] words, int i) =>
            words.Length > i ? words[i] : throw new ArgumentException("a word is missing; type help");

        private static int Id(string[] words, int i) => int.Parse(Word(words, i));
    }
}
