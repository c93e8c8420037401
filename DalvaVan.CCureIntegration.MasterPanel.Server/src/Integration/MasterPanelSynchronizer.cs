/*
 * Mirrors a MasterPanel unit's configuration and status into its CCure MasterPanel object by
 * listening to the device's sync-data event for the length of one synchronization. Start records
 * the device, panel object and database lock, subscribes the handler and asks the device for a
 * full, zone-only or area-only sync. Each data message arriving through the event is matched by
 * type and handed to its handler as a queued action, so handlers run one after another in arrival
 * order, each while holding the caller's lock. The sync-complete message runs the end handler and
 * then Stop, which unsubscribes and tells the device to stop.
 */
using System;
using System.Threading.Tasks;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using NLog;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    /// <summary>
    /// Provides the capability to synchronize the configuration and latest status of a MasterPanel unit with the CCure MasterPanel objects held in the CCure database.
    /// </summary>
    public class MasterPanelSynchronizer : IPanelSynchronizer
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly IZoneNameProvider _zoneNameProvider;
        private readonly IAreaNameProvider _areaNameProvider;
        /// <summary>
        /// Set true only when the device reports that the sync has started, not by Start itself;
        /// Start refuses to run while it is true, and Stop does nothing while it is false.
        /// </summary>
        private bool _syncInProgress;
        private int? _zoneId;
        private int? _areaId;
        private IMasterPanelDevice _device;
        private Objects.MasterPanel _panelObject;
        /// <summary>
        /// Supplied by the caller of Start and held around every handler call, so handler work on
        /// the panel object is serialized with any other code holding the same lock.
        /// </summary>
        private object _lockObj;
        private readonly object _queueLock = new object();
        /// <summary>
        /// Tail of the chain of queued handler actions; it begins as an already-completed task so
        /// the first queued action is scheduled at once.
        /// </summary>
        private Task _syncQueue = Task.FromResult(0);

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterPanelSynchronizer"/> class.
        /// </summary>
        /// <param name="zoneNameProvider">The zone-name service.</param>
        /// <param name="areaNameProvider">The area-name service.</param>
        public MasterPanelSynchronizer(IZoneNameProvider zoneNameProvider, IAreaNameProvider areaNameProvider)
        {
            // The zone and area name providers are passed only to the zone-info and area-info
            // handlers.
            _zoneNameProvider = zoneNameProvider;
            _areaNameProvider = areaNameProvider;
        }

        /// <summary>
        /// Runs a synchronization with a MasterPanel unit starting the process and synchronizing the data providing by the the MasterPanel unit to the CCure MasterPanel objects held in the CCure database. 
        /// </summary>
        /// <param name="device">The MasterPanel unit.</param>
        /// <param name="panelObject">The associated CCure MasterPanel object.</param>
        /// <param name="lockObj">A database lock object.</param>
        /// <param name="zoneId">An optional zone identifier for a ZoneSync.</param>
        /// <param name="areaId">An optional area identifier for an AreaSync.</param>
        public void Start(IMasterPanelDevice device, Objects.MasterPanel panelObject, object lockObj, int? zoneId = null, int? areaId = null)
        {
            if (_syncInProgress)
            {
                throw new InvalidOperationException("Sync already in progress.");
            }

            // These fields are read later by the event handler and by Stop, so they are set before
            // the handler is subscribed.
            _device = device;
            _panelObject = panelObject;
            _lockObj = lockObj;

            try
            {
                // The handler is attached before the sync request so that data the device raises
                // while starting is not lost.
                _device.OnSyncDataAvailable += OnSyncDataAvailable;

                // A zone identifier takes priority over an area identifier; with neither, the
                // whole panel is synchronized.
                if (zoneId.HasValue)
                {
                    _device.StartSyncZone(zoneId.Value);
                }
                else
                if (areaId.HasValue)
                {
                    _device.StartSyncArea(areaId.Value);
                }
                else
                {
                    _device.StartSync();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Exception thrown trying to start sync to panel.");
                // Detaching here leaves the synchronizer unsubscribed after a failed start, and
                // the exception is rethrown to the caller.
                _device.OnSyncDataAvailable -= OnSyncDataAvailable;
                throw;
            }
        }

        /// <summary>
        /// Stop an in-progress synchronization.
        /// </summary>
        public void Stop()
        {
            if (_syncInProgress)
            {
                // Unsubscribing before StopSync means data the device sends while stopping is
                // ignored rather than queued.
                _device.OnSyncDataAvailable -= OnSyncDataAvailable;

                _device.StopSync();

                _syncInProgress = false;
            }
        }

        /// <summary>
        /// Queues an action to run after all previously queued synchronization actions.
        /// </summary>
        /// <param name="action">The action to run.</param>
        private Task RunInOrder(Action action)
        {
            lock (_queueLock)
            {
                // ContinueWith runs the action once the previous task completes, whether it
                // succeeded or faulted, so one failing handler does not block later ones; the lock
                // keeps two concurrent events from chaining onto the same predecessor. Example:
                // start, area info, then sync complete arrive; each continuation waits for the one
                // before it, so the end handler runs last.
                _syncQueue = _syncQueue.ContinueWith(previous => action());
                return _syncQueue;
            }
        }

        /// <summary>
        /// Handles vendor component events containing data retrieved from the MasterPanel during a synchronization operation.
        /// </summary>
        /// <param name="panelData">The data sent by the vendor component.</param>
        private void OnSyncDataAvailable(IPanelData panelData)
        {
            // The chain of type checks picks exactly one branch per message; every recognized type
            // is queued through RunInOrder rather than handled on the event thread.
            if (panelData is SyncStartPanelData)
            {
                _logger.Info($"Panel Id: {_panelObject.PanelId} - synchronization started.");
                // The flag is raised on the event's own thread, before the queued start handler
                // runs, so a second Start is refused from this point on and Stop becomes
                // effective.
                _syncInProgress = true;

                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        StartSyncDataHandler.Handle(_panelObject);
                    }
                });
            }
            else
            if (panelData is AreaInfoListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        // Info handlers for areas, and for zones below, also receive the name
                        // providers given to the constructor; the status handlers do not.
                        AreaInfoListPanelDataHandler.Handle(_panelObject, (AreaInfoListPanelData) panelData, _areaNameProvider);
                    }
                });
            }
            else
            if (panelData is AreaStatusListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        AreaStatusListPanelDataHandler.Handle(_panelObject, (AreaStatusListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is ZoneInfoListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        ZoneInfoListPanelDataHandler.Handle(_panelObject, (ZoneInfoListPanelData) panelData, _zoneNameProvider);
                    }
                });
            }
            else
            if (panelData is ZoneStatusListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        ZoneStatusListPanelDataHandler.Handle(_panelObject, (ZoneStatusListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is DGPInfoListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        DGPInfoListPanelDataHandler.Handle(_panelObject, (DGPInfoListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is DGPStatusListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        DGPStatusListPanelDataHandler.Handle(_panelObject, (DGPStatusListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is RASInfoListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        RASInfoListPanelDataHandler.Handle(_panelObject, (RASInfoListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is RASStatusListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        RASStatusListPanelDataHandler.Handle(_panelObject, (RASStatusListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is OutputInfoListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        OutputInfoListPanelDataHandler.Handle(_panelObject, (OutputInfoListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is OutputStatusListPanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        OutputStatusListPanelDataHandler.Handle(_panelObject, (OutputStatusListPanelData) panelData);
                    }
                });
            }
            else
            if (panelData is SyncCompletePanelData)
            {
                RunInOrder(() =>
                {
                    lock (_lockObj)
                    {
                        // Failures of the end handler are logged rather than thrown, and Stop runs
                        // in finally so the device is stopped and the handler detached either way;
                        // Stop is reached while still holding the caller's lock.
                        try
                        {
                            EndSyncDataHandler.Handle(_panelObject, (SyncCompletePanelData) panelData);
                        }
                        catch (Exception exception)
                        {
                            _logger.Error(exception, "Exception thrown handling end of sync from panel.");
                        }
                        finally
                        {
                            Stop();
                        }
                    }
                });
            }
            else
            {
                // Unknown message types are only logged; nothing is queued for them.
                _logger.Info($"Panel Id: {_panelObject.PanelId} - Unhandled synchronization data of type {panelData.GetType()} retrieved.");
            }
        }
    }
}
