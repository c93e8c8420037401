using System;
using System.Linq;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;

namespace MasterPanel.Tests.Objects
{
    /// <summary>Shortcuts to the host stand-in the objects are stored in (one store for the whole test run).</summary>
    internal static class Host
    {
        public static ClientServerConnection Connection => ClientServerConnection.Instance;

        public static T Save<T>(T dso) where T : DataServiceObject
        {
            Connection.PersistObject(dso, null);
            return dso;
        }

        public static Journaling3[] JournalAbout(string text) =>
            Connection.Journal.Where(j => j.MessageText != null && j.MessageText.Contains(text)).ToArray();

        /// <summary>Registers a callback for one args type and object type, runs the action and returns what the callback got.</summary>
        public static Tuple<object, EventArgs> Notified(Type argsType, Type objectType, Func<object, bool> forSender, Action action)
        {
            Tuple<object, EventArgs> received = null;
            EventHandler handler = (s, e) =>
            {
                if (forSender(s))
                {
                    received = Tuple.Create(s, e);
                }
            };
            Connection.RegisterTypeClientCallback(argsType, new[] { objectType.FullName }, handler);
            try
            {
                action();
                Connection.WaitForCallbacks();
            }
            finally
            {
                Connection.UnregisterClientCallback(argsType, handler);
            }

            return received;
        }
    }
}
