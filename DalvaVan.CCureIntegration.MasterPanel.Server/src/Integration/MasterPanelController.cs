/*
 * Runs one master panel device through a start, connect and stop cycle and feeds what the device
 * reports into CCure persistence and journals. Start initializes the device, then runs a
 * background connection task that subscribes to device events and retries device Start every 10
 * seconds until it succeeds or is cancelled. Stop cancels that task, unsubscribes, stops the
 * synchronizer and device, and marks the panel offline. While subscribed, connection status
 * changes update, journal and persist the panel object's comm and online states, and entity
 * updates are routed by category to a journal writer and a state-change processor. PanelObject
 * must be set before Start, Stop or any command, since all of them read it.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using NLog;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    // This class (and it's associated instances) manages a Master Panel comms session and instance (IMasterPanelDevice)
    public class MasterPanelController
    {
        /// <summary>
        /// Static, so one logger is shared by every controller instance.
        /// </summary>
        private static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        #region Controller Task Management methods
        //---------------CONNECT----------------------------
        private CancellationToken _connectCancelToken;
        /// <summary>
        /// Non-null while a connection attempt is tracked; cleared by StopConnectionTask and by the
        /// connection task itself once the device starts.
        /// </summary>
        private Task _connectionTask;
        /// <summary>
        /// Held by the connection task for its whole retry loop and also handed to the synchronizer
        /// in BeginPanelSynchronization.
        /// </summary>
        private readonly object _lockObj;
        private readonly IMasterPanelDevice _device;
        private readonly IPanelSynchronizer _synchronizer;
        private readonly IDictionary<StateChangeCategory, IStateChangedProcessor> _stateChangeProcessors;
        private readonly IDictionary<StateChangeCategory, IJournalWriter> _journalWriters;
        /// <summary>
        /// True only after the connection task saw _device.Start succeed; it gates the command
        /// methods and the teardown branch of Stop.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Replaced on every connection attempt so each attempt gets a token that has not yet been
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Start a new task to establish a connection with the panel.
        /// Does nothing if a task is already established.
        /// </summary>
        /// <param name="connectionTask">The task to run when trying to connect.</param>
        private void StartConnectionTask(Action connectionTask)
        {
            if (connectionTask == null)
            {
                throw new ArgumentNullException(nameof(connectionTask));
            }
            // A tracked task blocks a new one; Start clears a stale reference first by calling
            // Stop.
            if (_connectionTask != null)
            {
                _logger.Error("Cannot start ConnectionTask when it is ongoing.");
                return;
            }

            // The previous source is disposed and a fresh one created, so the new task does not
            // inherit an earlier cancellation.
            _tokenSource.Dispose();
            _tokenSource = new CancellationTokenSource();
            _connectCancelToken = _tokenSource.Token;
            // Passing the token means a cancellation before the task begins keeps the delegate
            // from running and leaves the task Canceled.
            _connectionTask = Task.Factory.StartNew(connectionTask, _connectCancelToken);
        }

        /// <summary>
        /// If an established ConnectionTask exists, it will cancel it.
        /// Otherwise, no action is taken.
        /// </summary>
        private void StopConnectionTask()
        {
            var connectionTask = _connectionTask;
            if (connectionTask != null)
            {
                // Cancelling wakes the 10-second wait in the retry loop and makes the next
                // ThrowIfConnectCancelled check throw.
                _tokenSource.Cancel();
                try
                {
                    // Blocks the caller until the attempt ends; a task that ended Canceled
                    // surfaces here as an AggregateException wrapping TaskCanceledException.
                    Task.WaitAll(connectionTask);
                }
                catch (TaskCanceledException)
                {
                    _logger.Info("ConnectionTask thread cancelled.");
                }
                catch (AggregateException ae)
                {
                    // Only a cancellation is logged; other inner exceptions are neither logged nor
                    // rethrown.
                    var taskException = ae.InnerExceptions.FirstOrDefault(e => e is TaskCanceledException);
                    if (taskException != null)
                    {
                        _logger.Info("ConnectionTask thread cancelled.");
                    }
                }
                finally
                {
                    // Clearing the reference in finally lets the next StartConnectionTask proceed
                    // whatever way the wait ended.
                    _connectionTask = null;
                    _tokenSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws OperationCanceledException once the token is cancelled; the connection loop calls
        /// it between steps so Stop can interrupt it.
        /// </summary>
        private void ThrowIfConnectCancelled()
        {
            var cancelToken = _connectCancelToken;
            cancelToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Acts as an interruptible sleep: returns true as soon as cancellation is signalled, or
        /// false after timeOut milliseconds.
        /// </summary>
        private bool WaitOnConnectCancelled(int timeOut)
        {
            var cancelToken = _connectCancelToken;
            return cancelToken.WaitHandle.WaitOne(timeOut);
        }

        #endregion

        private void OnPanelConnectionStatusChanged(ConnectionStatus status)
        {
            // Connected maps to CommState.Normal and every other status to Offline; a null result
            // means the stored object did not change, so nothing is journalled or saved.
            PropertyChanges pc = PanelObject.UpdateCommsAndOnlineStates(status == ConnectionStatus.Connected ? CommState.Normal : CommState.Offline);
            if (pc != null)
            {
                _logger.Info(string.Format("Saving updated panel object {0} Panel Id: {1} CommState: {2} OnlineState: {3}",
                    PanelObject.ObjectKey, PanelObject.PanelId, PanelObject.CommunicationState, PanelObject.OnlineState));
                // The journal entry is written before the change is persisted.
                JournalWriter.Write(PanelObject, DateTime.Now, null, PanelObject.Name, $"Connection Status of Panel {PanelObject.Name} is now {status}");
                CCurePersistence.UpdateObject(pc);
            }
            else
            {
                _logger.Info(string.Format("ConnectionStatus {0} received but no change to stored Panel object {1} Panel Id: {2} detected", status, PanelObject.ObjectKey, PanelObject.PanelId));
            }
        }

        /// <summary>
        /// Journal writing and state processing are looked up independently by the event's
        /// category, so a missing writer does not skip the processor and vice versa.
        /// </summary>
        private void OnPanelEntityUpdated(IUpdatedPanelEntity updatedEntity)
        {
            if (_journalWriters.TryGetValue(updatedEntity.PanelEventData.Category, out var writer))
            {
                writer.Write(PanelObject.ObjectID, updatedEntity);
            }
            else
            {
                _logger.Warn($"No journal writer registered for category: {updatedEntity.PanelEventData.Category} Chaged Data Type: {updatedEntity.GetType()}");
            }

            if (_stateChangeProcessors.TryGetValue(updatedEntity.PanelEventData.Category, out var processor))
            {
                // A Failure result is only logged; the update is not retried.
                if (processor.Process(PanelObject, updatedEntity) == ProcessResult.Failure)
                {
                    _logger.Error($"Failed to update CCure object relating to updated entity. Category: {updatedEntity.PanelEventData.Category} Chaged Data Type: {updatedEntity.GetType()}");
                }
            }
            else
            {
                _logger.Warn($"No processor registered for category: {updatedEntity.PanelEventData.Category} Changed Data Type: {updatedEntity.GetType()}");
            }
        }

        public MasterPanelController(IMasterPanelDevice device,
                                     IPanelSynchronizer synchronizer,
                                     IEnumerable<IStateChangedProcessor> stateChangeProcessors,
                                     IEnumerable<IJournalWriter> journalWriters)
        {
            _lockObj = new object();
            _synchronizer = synchronizer;
            _device = device;

            // ToDictionary throws ArgumentException on a duplicate SupportedCategory, so at most
            // one processor and one writer can exist per category.
            _stateChangeProcessors = stateChangeProcessors.ToDictionary(s => s.SupportedCategory, s => s);
            _journalWriters = journalWriters.ToDictionary(w => w.SupportedCategory, w => w);
        }

        /// <summary>
        /// Set from outside but readable only here; Restart can replace it between Stop and Start.
        /// </summary>
        public MasterPanel PanelObject
        {
            private get;
            set;
        }

        public void Start()
        {
            // A disabled panel returns here without calling Stop, so an existing session is left
            // as it is.
            if (!PanelObject.Enabled)
            {
                _logger.Info("(Panel [" + PanelObject.Name + "] start cancelled, panel is NOT ENABLED.");
                return;
            }
            _logger.Info($"Starting controller for MasterPanel (ObjectID: {PanelObject.ObjectID})");
            // if task is running, we should ignore this request. Calling Stop will interrupt an ongoing attempt to connect.
            var existingTask = _connectionTask;
            // A task that has already completed but is still referenced, for example after an
            // exception, does not block; Stop below clears it.
            if (existingTask != null && !existingTask.IsCompleted)
            {
                _logger.Info("Start method called while StartTask in existence. Ignoring.");
                return;
            }
            // Tears down any earlier session, clears a stale task reference so StartConnectionTask
            // will accept the new one, and marks the panel offline.
            Stop();
            // Init receives the comm settings built from PanelObject; if it fails, no connection
            // task is started and the controller stays stopped.
            if (!_device.Init(PanelObject.ToPanelCommSettings(), null))
            {
                _logger.Error($"Failed to initialize Master Panel {PanelObject.ObjectID} Settings: {PanelObject.ToPanelCommSettings()} Cannot proceed.");
                return;
            }
            // start on task to (repeatedly) attempt to start ap and connect to panel via IMasterPanelDevice instance
            StartConnectionTask(() =>
            {
                // use the task to lock on start so that stop cannot interupt us
                lock (_lockObj)
                {
                    try
                    {
                        var result = false;
                        // Handlers are attached before the first device Start so status events
                        // raised while connecting are handled; the catch below detaches them on
                        // failure or cancellation.
                        AddEventHandlers();
                        // Each failed attempt stops the device, marks the panel offline and waits
                        // up to 10000 ms, so with instant failures attempts run about every 10
                        // seconds until success or Stop.
                        while (!result)
                        {
                            ThrowIfConnectCancelled();
                            result = _device.Start();
                            if (result)
                            {
                                _logger.Info($"Successfully started MasterPanel (ObjectID: {PanelObject.ObjectID})");
                            }
                            else
                            {
                                _device.Stop();
                                ThrowIfConnectCancelled();
                                _logger.Warn($"Failed to start MasterPanel (ObjectID: {PanelObject.ObjectID}) Settings: {PanelObject.ToPanelCommSettings()}");
                                UpdatePanelObjectCommsState(CommState.Offline);
                                // WaitOne returning true means Stop cancelled during the wait, and
                                // the following check throws to leave the loop.
                                if (WaitOnConnectCancelled(10000))
                                    ThrowIfConnectCancelled();
                            }
                        }

                        // On success the task clears its own reference, so a later Stop has no
                        // task to wait on and goes straight to teardown through _started.
                        _started = true;
                        _connectionTask = null;
                    }
                    catch (Exception e)
                    {
                        // Cancellation is the normal result of Stop, so only other exceptions are
                        // logged as errors.
                        if (!(e is OperationCanceledException))
                        {
                            _logger.Error(e, $"Exception thrown attempting to start MasterPanel (ObjectID: {PanelObject.ObjectID})");
                        }
                        RemoveEventHandlers();
                    }
                }
            });
        }

        public void Stop()
        {
            // Blocks until any running connection attempt has ended before tearing anything down.
            StopConnectionTask(); //cancel and clean up any connection attempts.

            if (_started)
            {
                _logger.Info($"Stopping controller for MasterPanel (ObjectID: {PanelObject.ObjectID})");
                
                
                RemoveEventHandlers();
                _synchronizer.Stop();
                _device.Stop();

                _started = false;
            }

            // Runs even when the controller was never started; the change is persisted only if the
            // comm state actually differs.
            UpdatePanelObjectCommsState(CommState.Offline);
        }

        /// <summary>
        /// Restarts the controller by stopping it, potentially updating the MasterPanel configuration, then re-starting.
        /// </summary>
        /// <param name="newSettings">The new MasterPanel object to use when restarting.</param>
        public void Restart(MasterPanel newSettings = null)
        {
            _logger.Info($"Restarting controller for MasterPanel (ObjectID: {PanelObject.ObjectID})");
            Stop();
            // A null argument keeps the current panel object, so Restart with no argument just
            // cycles the connection.
            PanelObject = newSettings ?? PanelObject; //note to developers: if your treatment of MasterPanel is a readonly that you give it's state to a client/etc then you'll need to restructure this class
            Start();
        }

        public bool ManagesObjectWithKey(ObjectKey objKey)
        {
            return PanelObject.ObjectKey.Equals(objKey);
        }

        /// <summary>
        /// Throws unless a start has completed; the zone and area ids are passed through to the
        /// synchronizer unchanged.
        /// </summary>
        public void BeginPanelSynchronization(int? zoneId = null, int? areaId = null)
        {
            if (!_started)
            {
                throw new InvalidOperationException("Controller not started. Synchronization cannot occur.");
            }

            _synchronizer.Start(_device, PanelObject, _lockObj, zoneId, areaId);
        }

        /// <summary>
        /// Attempts to set the date/time on panel.
        /// </summary>
        /// <param name="dateTime">Date/Time value to set.</param>
        /// <exception cref="InvalidOperationException">Controller has not been started.</exception>
        /// <exception cref="Exception">Exception from underlying panel device has occured.</exception>
        public void SetDateTime(DateTime dateTime)
        {
            if (!_started)
            {
                throw new InvalidOperationException($"Panel (ObjectID: {PanelObject.ObjectID}) Controller not started. Synchronization cannot occur.");
            }
            // Exceptions from the device are logged and rethrown; a false result is only logged.
            try
            {
                var success = _device.SetDateTime(dateTime);
                _logger.Info(success ?
                    $"Successfully sent Set date time to Panel (ObjectID: {PanelObject.ObjectID}) DateTime: {dateTime:O}" :
                    $"Failed to set date time to Panel (ObjectID: {PanelObject.ObjectID}) DateTime: {dateTime:O}");
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown attempting to set date and time to {dateTime:O}");
                throw;
            }
        }

        public bool ArmAreas(int[] areaIds = null)
        {
            if (!_started)
            {
                throw new InvalidOperationException($"Panel (ObjectID: {PanelObject.ObjectID}) Controller not started. Arming cannot occur.");
            }
            try
            {
                var success = false;
                // A null or empty array arms every area rather than none.
                if (areaIds == null || !areaIds.Any())
                {
                    success = _device.ArmAllAreas();
                    _logger.Info(success ?
                    $"Successfully issued ArmAll command to panel (ObjectID: {PanelObject.ObjectID})" :
                    $"Failed to issue ArmAll command to panel (ObjectID: {PanelObject.ObjectID})");
                }
                else
                {
                    success = _device.ArmAreas(areaIds);
                    _logger.Info(success ?
                    $"Successfully issued Arm command to panel (ObjectID: {PanelObject.ObjectID}) AreaIds: {string.Join(",", areaIds)} " :
                    $"Failed to issue Arm command to panel (ObjectID: {PanelObject.ObjectID}) AreaIds: {string.Join(",", areaIds)}");
                }

                return success;
            }
            catch (Exception e)
            {
                // An exception is logged and reported as false; null area ids are logged as an
                // empty list.
                _logger.Error(e, $"Exception thrown attempting to issue Arm command to panel (ObjectID: {PanelObject.ObjectID}). AreaIds: {string.Join(",", areaIds ?? new int[0])}");
                return false;
            }
        }

        public bool DisarmAreas(int[] areaIds = null)
        {
            if (!_started)
            {
                throw new InvalidOperationException($"Panel (ObjectID: {PanelObject.ObjectID}) Controller not started. Disarming cannot occur.");
            }
            try
            {
                var success = false;
                // As in ArmAreas, a null or empty array means disarm all areas.
                if (areaIds == null || !areaIds.Any())
                {
                    success = _device.DisarmAllAreas();
                    _logger.Info(success ?
                    $"Successfully issued DisarmAll command to panel (ObjectID: {PanelObject.ObjectID})" :
                    $"Failed to issue DisarmAll command to panel (ObjectID: {PanelObject.ObjectID})");
                }
                else
                {
                    success = _device.DisarmAreas(areaIds);
                    _logger.Info(success ?
                    $"Successfully issued Disarm command to panel (ObjectID: {PanelObject.ObjectID}) AreaIds: {string.Join(",", areaIds)} " :
                    $"Failed to issue Disarm command to panel (ObjectID: {PanelObject.ObjectID}) AreaIds: {string.Join(",", areaIds)}");
                }

                return success;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown attempting to issue Disarm command to panel (ObjectID: {PanelObject.ObjectID}). AreaIds: {string.Join(",", areaIds ?? new int[0])}");
                // Unlike ArmAreas, the exception is rethrown to the caller after logging.
                throw;
            }
        }

        public bool InhibitZone(int zoneId)
        {
            string message;
            // When not started this returns false with an error log instead of throwing.
            if (!_started)
            {
                message  = $"Panel (ObjectID: {PanelObject.ObjectID}) Controller not started. Inhibit Zone cannot occur.";
                _logger.Error(message);
                return false;
            }
            try
            {
                var success = _device.InhibitZone(zoneId);
                message = success ?
                    $"Successfully issued InhibitZone command to panel (ObjectID: {PanelObject.ObjectID}) ZoneId: {zoneId}" :
                    $"Failed to issue InhibitZone command to panel (ObjectID: {PanelObject.ObjectID}) ZoneId: {zoneId}";
                _logger.Info(message);

                return success;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown attempting to issue InhibitZone command to panel (ObjectID: {PanelObject.ObjectID}). ZoneId: {zoneId}");
                return false;
            }
        }

        public bool UninhibitZone(int zoneId)
        {
            // This one throws when not started, while device exceptions below are logged and
            // turned into false.
            if (!_started)
            {
                throw new InvalidOperationException($"Panel (ObjectID: {PanelObject.ObjectID}) Controller not started. Uninhibit Zone cannot occur.");
            }
            try
            {
                var success = _device.UninhibitZone(zoneId);
                _logger.Info(success ?
                    $"Successfully issued UninhibitZone command to panel (ObjectID: {PanelObject.ObjectID}) ZoneId: {zoneId}" :
                    $"Failed to issue UninhibitZone command to panel (ObjectID: {PanelObject.ObjectID}) ZoneId: {zoneId}");

                return success;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception thrown attempting to issue UninhibitZone command to panel (ObjectID: {PanelObject.ObjectID}). ZoneId: {zoneId}");
                return false;
            }
        }

        /// <summary>
        /// Each call adds one more subscription; the connection task calls it once per attempt and
        /// RemoveEventHandlers undoes it on failure or in Stop.
        /// </summary>
        private void AddEventHandlers()
        {
            _device.OnConnectionStatusChanged += OnPanelConnectionStatusChanged;
            _device.OnPanelEntityUpdated += OnPanelEntityUpdated;
        }

        private void RemoveEventHandlers()
        {
            _device.OnConnectionStatusChanged -= OnPanelConnectionStatusChanged;
            _device.OnPanelEntityUpdated -= OnPanelEntityUpdated;
        }

        /// <summary>
        /// Persists the state change without the journal entry that OnPanelConnectionStatusChanged
        /// writes.
        /// </summary>
        private void UpdatePanelObjectCommsState(CommState commState)
        {
            PropertyChanges pc = PanelObject.UpdateCommsAndOnlineStates(commState);
            if (pc != null)
            {
                CCurePersistence.UpdateObject(pc);
            }
        }
    }
}
