/*
 * Wraps the CrossFire client connection for storing, finding and deleting data service objects,
 * and serializes each server call through one static lock. UpdateObject sends a PropertyChanges
 * set of names and values to a stored object. CreateAndSave builds a new object, lets the caller
 * fill it in and persists it. FindObjects and FindObjectByKey run lookups, while DeleteObject and
 * DeleteObjects persist objects marked for deletion. The UpdateZone, UpdateArea, UpdateDGP,
 * UpdateRAS and UpdateOutput methods share one pattern: query by panel id and item id, require
 * exactly one match of the expected type, let the caller compute changes from it, and pass them to
 * UpdateObject.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public class CCurePersistence
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Every method here uses this lock, but the Update methods and DeleteObjects take it once
        /// per server call rather than across a whole lookup-then-write sequence, so other callers
        /// can run in between.
        /// </summary>
        private static object _lock = new Object();

        /// <summary>
        /// Returns false without contacting the server when there are no changes, and true once the
        /// update call returns; server errors are logged with the object key and rethrown.
        /// </summary>
        public static bool UpdateObject(PropertyChanges changes)
        {
            try
            {
                if (changes.IsEmpty)
                    return false;

                lock (_lock)
                {
                    _logger.Info($"Updating stored object for object (ObjectKey: {changes.ObjectKey})");
                    ClientServerConnection.Instance.UpdateObject(
                        changes.ObjectKey,
                        changes.NamesOfPropertiesChanged,
                        changes.ValuesOfPropertiesChanged);
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown updating stored object (ObjectKey: {changes.ObjectKey})");
                throw;
            }
        }

        /// <summary>
        /// Constructs a fresh T, lets the caller set its properties, persists it and then disposes
        /// it, all under the lock, so setProperties also runs while the lock is held. Failures are
        /// logged with the type name and rethrown.
        /// </summary>
        public static void CreateAndSave<T>(Action<T> setProperties) where T : BaseObject, new()
        {
            lock (_lock)
            {
                try
                {
                    using (var dso = new T())
                    {
                        setProperties(dso);
                        ClientServerConnection.Instance.PersistObject(dso, null);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Exception thrown attempting to create an object of type {typeof(T).Name}");
                    throw;
                }
            }
        }

        /// <summary>
        /// The server result is cast with as, so anything that is not a DataServiceCollection comes
        /// back as null; DeleteObjects and the Update methods check for that null. Errors are
        /// logged and rethrown.
        /// </summary>
        public static DataServiceCollection FindObjects(Type objType, string queryString, params Object[] parameters)
        {
            try
            {
                lock (_lock)
                {
                    return ClientServerConnection.Instance.FindCollection(objType, queryString, parameters) as DataServiceCollection;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error thrown attempting to find objects Type: {objType} QueryString: {queryString}");
                throw;
            }
        }

       
        /// <summary>
        /// Looks up by key alone, and objType appears only in the error message; a result that is
        /// not an IDataServiceObject comes back as null.
        /// </summary>
        public static IDataServiceObject FindObjectByKey(Type objType, ObjectKey objKey)
        {
            try
            {
                lock (_lock)
                {
                    return ClientServerConnection.Instance.FindObject(objKey) as IDataServiceObject;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error thrown attempting to find object Type: {objType} ObjectKey: {objKey}");
                throw;
            }
        }

        /// <summary>
        /// A missing key or a result that is not a DataServiceObject is a no-op. Unlike the find
        /// and update methods, errors are logged and swallowed, so the caller cannot tell a failed
        /// delete from a successful one.
        /// </summary>
        public static void DeleteObject(ObjectKey key)
        {
            lock (_lock)
            {
                try
                {
                    using (var dso = ClientServerConnection.Instance.FindObject(key) as DataServiceObject)
                    {
                        if (dso != null)
                        {
                            // Deletion is requested by flagging the object and persisting it, not
                            // through a separate delete call.
                            dso.MarkForDeletion = true;
                            ClientServerConnection.Instance.PersistObject(dso, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Exception occurred attempting to delete object with key {key}");
                }
            }
        }

        /// <summary>
        /// Best-effort bulk delete: the query runs through FindObjects, then each object is flagged
        /// and persisted on its own, with each persist taking the lock separately. A failure on one
        /// object is logged and the loop moves on, so with five matches and only the third failing,
        /// the other four are still persisted; a failed query is logged and nothing is rethrown.
        /// </summary>
        public static void DeleteObjects<T>(string query, object[] parameters) where T : BaseObject
        {
            try
            {
                // The collection is disposed once the loop ends.
                using (var collection = FindObjects(typeof(T), query, parameters))
                {
                    if (collection != null)
                    {
                        foreach (DataServiceObject dso in collection)
                        {
                            try
                            {
                                dso.MarkForDeletion = true;
                                lock (_lock)
                                {
                                    ClientServerConnection.Instance.PersistObject(dso, null);
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, $"Exception thrown deleting object {dso.ObjectKey}. Continuing.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown attempting to retrieve objects of type {typeof(T).Name} Query: {query}");
            }
        }

        /// <summary>
        /// The query fills its two ? placeholders in order from the object array. A null result, or
        /// any count other than one, throws ArgumentException: for panel 3, zone 7 with two stored
        /// records, the message is "Found 2 records for zone 7 with panelId 3". The return value is
        /// that of UpdateObject, so an empty change set gives false.
        /// </summary>
        public static bool UpdateZone(int panelId, int zoneId, Func<MasterPanelZone, PropertyChanges> changesFunc)
        {
            using(var collection = FindObjects(typeof(MasterPanelZone), "PanelId = ? AND ZoneId = ?", new object[] { panelId, zoneId }))
            {
                if (collection == null)
                {
                    var msg = $"Unable to retrieve a zone with id {zoneId} for panel {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                // Zero matches and duplicate matches are both rejected, so an update never lands
                // on an arbitrary one of several records.
                if (collection.FullCollectionCount != 1)
                {
                    var msg = $"Found {collection.FullCollectionCount} records for zone {zoneId} with panelId {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);

                }

                var item = collection[0] as MasterPanelZone;

                // Guards against the query returning another type; the message reports the actual
                // runtime type of the first item.
                if (item == null)
                {
                    var msg = $"Item with zoneId {zoneId} for panel {panelId} was not a MasterPanelZone. Item returned was of type {((object)collection[0])?.GetType()}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }


                // The caller builds the change set from the loaded zone, so the changes can be
                // derived from its current values; the lookup lock has been released by now, and
                // UpdateObject takes it again.
                var changes = changesFunc.Invoke(item);
                return UpdateObject(changes);
            }
        }

        /// <summary>
        /// Same steps as UpdateZone for areas, matched on PanelId and AreaId.
        /// </summary>
        public static bool UpdateArea(int panelId, int areaId, Func<MasterPanelArea, PropertyChanges> changesFunc)
        {
            using (var collection = FindObjects(typeof(MasterPanelArea), "PanelId = ? AND AreaId = ?", new object[] { panelId, areaId }))
            {
                if (collection == null)
                {
                    var msg = $"Unable to retrieve an area with id {areaId} for panel {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                if (collection.FullCollectionCount != 1)
                {
                    var msg = $"Found {collection.FullCollectionCount} records for area {areaId} with panelId {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);

                }

                var item = collection[0] as MasterPanelArea;

                if (item == null)
                {
                    var msg = $"Item with areaId {areaId} for panel {panelId} was not a MasterPanelArea. Item returned was of type {((object)collection[0])?.GetType()}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                var changes = changesFunc.Invoke(item);
                return UpdateObject(changes);
            }
        }
        /// <summary>
        /// Same steps as UpdateZone for DGP records, matched on PanelId and DGPId.
        /// </summary>
        public static bool UpdateDGP(int panelId, int dgpId, Func<MasterPanelDGP, PropertyChanges> changesFunc)
        {
            using (var collection = FindObjects(typeof(MasterPanelDGP), "PanelId = ? AND DGPId = ?", new object[] { panelId, dgpId }))
            {
                if (collection == null)
                {
                    var msg = $"Unable to retrieve a DGP with id {dgpId} for panel {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                if (collection.FullCollectionCount != 1)
                {
                    var msg = $"Found {collection.FullCollectionCount} records for DGP {dgpId} with panelId {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);

                }

                var item = collection[0] as MasterPanelDGP;

                if (item == null)
                {
                    var msg = $"Item with DGPId {dgpId} for panel {panelId} was not a MasterPanelDGP. Item returned was of type {((object)collection[0])?.GetType()}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                var changes = changesFunc.Invoke(item);
                return UpdateObject(changes);
            }
        }

        /// <summary>
        /// Same steps as UpdateZone for RAS records, matched on PanelId and RASId.
        /// </summary>
        public static bool UpdateRAS(int panelId, int rasId, Func<MasterPanelRAS, PropertyChanges> changesFunc)
        {
            using (var collection = FindObjects(typeof(MasterPanelRAS), "PanelId = ? AND RASId = ?", new object[] { panelId, rasId }))
            {
                if (collection == null)
                {
                    var msg = $"Unable to retrieve a RAS with id {rasId} for panel {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                if (collection.FullCollectionCount != 1)
                {
                    var msg = $"Found {collection.FullCollectionCount} records for RAS {rasId} with panelId {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);

                }

                var item = collection[0] as MasterPanelRAS;

                if (item == null)
                {
                    var msg = $"Item with RASId {rasId} for panel {panelId} was not a MasterPanelRAS. Item returned was of type {((object)collection[0])?.GetType()}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                var changes = changesFunc.Invoke(item);
                return UpdateObject(changes);
            }
        }

        /// <summary>
        /// Same steps as UpdateZone for outputs, matched on PanelId and OutputId.
        /// </summary>
        public static bool UpdateOutput(int panelId, int outputId, Func<MasterPanelOutput, PropertyChanges> changesFunc)
        {
            using (var collection = FindObjects(typeof(MasterPanelOutput), "PanelId = ? AND OutputId = ?", new object[] { panelId, outputId }))
            {
                if (collection == null)
                {
                    var msg = $"Unable to retrieve an output with id {outputId} for panel {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                if (collection.FullCollectionCount != 1)
                {
                    var msg = $"Found {collection.FullCollectionCount} records for Output {outputId} with panelId {panelId}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);

                }

                var item = collection[0] as MasterPanelOutput;

                if (item == null)
                {
                    var msg = $"Item with Output {outputId} for panel {panelId} was not a MasterPanelOutput. Item returned was of type {((object)collection[0])?.GetType()}";
                    _logger.Error(msg);
                    throw new ArgumentException(msg);
                }

                var changes = changesFunc.Invoke(item);
                return UpdateObject(changes);
            }
        }
    }
}
