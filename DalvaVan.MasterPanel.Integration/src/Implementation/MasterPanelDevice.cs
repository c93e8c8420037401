/*
 * Base for panel device drivers typed by their channel and panel classes. It loads a message
 * factory through a provider at construction, stores settings in Init, and refuses Start until
 * Init has run. Arming, zone and sync commands are left to subclasses. One background sync run at
 * a time is started by StartSyncTask with a fresh cancellation source and ended by StopSyncTask,
 * which cancels it, waits for it and clears it. Subclasses push results through
 * FireOnSyncDataEvent, which checks cancellation first, and raise connection and entity events
 * through the protected helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ace.Communication;
using DalvaVan.MasterPanel.Integration.Interfaces;
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation
{
    public abstract class MasterPanelDevice<ChannelT,PanelT> : IMasterPanelDevice
        where ChannelT : AbstractCommunicationChannel
        where PanelT : ISender
    {
        /// <summary>
        /// A new source is created for each sync run by SetSyncCancellationToken and is disposed
        /// when StopSyncTask finishes.
        /// </summary>
        protected CancellationTokenSource _tokenSource;
        protected CancellationToken _syncCancelToken;
        /// <summary>
        /// This is non-null while a sync run exists. StartSyncTask refuses to start another run
        /// until StopSyncTask sets it back to null.
        /// </summary>
        protected Task _syncTask;

        public PanelT Panel { get; set; }

        public IMessageFactory MessageFactory { get; }
        public MasterPanelCommSettings CommSettings { get; set; }

        protected ChannelT CommsChannel { get; set; }
        protected MasterPanelPingSettings PingSettings { get; set; }

        public virtual bool Init(MasterPanelCommSettings commSettings, MasterPanelPingSettings pingSettings = null)
        {
            Log.Info(string.Format("Initializing Master Panel Device with {0}", commSettings));
            CommSettings = commSettings;
            // Default ping settings are used when none are passed.
            PingSettings = pingSettings ?? MasterPanelPingSettings.Default();
            return true;
        }

        /// <summary>
        /// This only checks that Init has stored comm settings and returns false if it has not.
        /// </summary>
        public virtual bool Start()
        {
            if (CommSettings == null)
            {
                Log.Error("Cannot Start the device before it has been initialized.");
                return false;
            }

            return true;
        }

        public abstract bool Stop();

        public abstract bool SetDateTime(DateTime? time);

        public abstract bool StartSync();

        public abstract bool ArmAreas(IEnumerable<int> areaIds);
        public abstract bool ArmAllAreas();
        public abstract bool ForceArmAreas(IEnumerable<int> areaIds);
        public abstract bool ForceArmAllAreas();
        public abstract bool DisarmAreas(IEnumerable<int> areaIds);
        public abstract bool DisarmAllAreas();

        public abstract bool InhibitZone(int zoneId);
        public abstract bool UninhibitZone(int zoneId);

        public abstract bool StartSyncZone(int zoneId);
        public abstract bool StartSyncArea(int areaId);
        public virtual bool StopSync()
        {
            return StopSyncTask();
        }

        /// <summary>
        /// Throws once StopSyncTask has cancelled the token, so a sync loop that calls this stops
        /// at its next item instead of raising more data.
        /// </summary>
        protected void FireOnSyncDataEvent(IPanelData panelData)
        {
            ThrowIfSyncCancelled();
            OnSyncDataAvailable?.Invoke(panelData);
        }

        protected abstract NLog.ILogger Log { get; }
        public event ConnectionStatusChanged OnConnectionStatusChanged;
        public event SyncDataAvailable OnSyncDataAvailable;
        public event PanelEntityUpdated OnPanelEntityUpdated;

        protected abstract void SetPollingBehaviour();

        protected virtual void SetSyncCancellationToken()
        {
            _tokenSource = new CancellationTokenSource();
            _syncCancelToken = _tokenSource.Token;
        }

        protected virtual void ThrowIfSyncCancelled()
        {
            var _ = _syncCancelToken;
            _syncCancelToken.ThrowIfCancellationRequested();
        }

        protected virtual void CreateSyncTask(Action syncTask)
        {
            // The token passed to StartNew means the task never runs if cancellation was requested
            // before it starts. If the action throws on that token, the task ends as Canceled.
            _syncTask = Task.Factory.StartNew(syncTask, _syncCancelToken);
        }

        protected virtual bool StartSyncTask(Action syncTask)
        {
            if (syncTask == null)
            {
                throw new ArgumentNullException(nameof(syncTask));
            }

            // Sync output would have no receiver without a subscriber, so the run is refused
            // rather than started.
            if (OnSyncDataAvailable == null)
            {
                Log.Error("Cannot initiate Synchronization when OnSyncDataAvailable is not bound.");
                return false;
            }
            
            if (_syncTask != null)
            {
                Log.Error("Cannot initiate Synchronization while it is ongoing.");
                return false;
            }

            // The token must exist before CreateSyncTask runs, because that method hands it to the
            // new task.
            SetSyncCancellationToken();

            CreateSyncTask(syncTask);

            return true;
        }

        protected virtual bool StopSyncTask()
        {
            if (_syncTask == null)
            {
                return true;
            }

            // Cancellation is cooperative. The task ends only when its action checks the token,
            // for example through FireOnSyncDataEvent.
            _tokenSource.Cancel();

            try
            {
                // This blocks the caller until the task ends. Waiting on a cancelled task raises
                // an AggregateException holding a TaskCanceledException, which the second catch
                // treats as a normal stop.
                Task.WaitAll(_syncTask);
            }
            catch (TaskCanceledException)
            {
                Log.Info("SyncTask thread cancelled.");
            }
            catch (AggregateException ex)
            {
                if (ex.InnerExceptions.FirstOrDefault(e => e is TaskCanceledException) != null)
                {
                    Log.Info("Sync Task Cancelled.");
                }
                else
                {
                    // Any other failure in the sync action is logged and reported as false, but
                    // the finally block still clears the task.
                    Log.Error(ex);
                    return false;
                }
            }
            finally
            {
                // This runs on every path, so a later StartSyncTask can begin a new run even after
                // a stop that failed.
                _syncTask = null;
                _tokenSource.Dispose();
            }

            return true;
        }

        protected virtual void OnPanelConnectionStateChanged(ConnectionStatus newStatus)
        {
            Log.Info(string.Format("PanelConnectionStateChanged event received from panel {0}. NewStatus {1}", CommSettings, newStatus));
            OnConnectionStatusChanged?.Invoke(newStatus);
        }

        protected virtual void OnPanelExceptionReceived(Exception x)
        {
            Log.Error(x);
        }

        protected virtual void OnCommsChannelError(object exceptionObject, bool isTerminating)
        {
            Log.Info(string.Format("Comms Channel Error encountered for panel {0}", CommSettings));
        }

        protected virtual void FirePanelEntityUpdated(Interfaces.UpdatedPanelEntity.IUpdatedPanelEntity updatedEntity)
        {
            OnPanelEntityUpdated?.Invoke(updatedEntity);
        }

        protected MasterPanelDevice(IMessageFactoryProvider msgFactoryProvider, string driverName)
        {
            // A device cannot work without a message factory, so a null result from the provider
            // aborts construction with an ArgumentException.
            MessageFactory = msgFactoryProvider.ForDriver(driverName);
            if (MessageFactory == null)
            {
                throw new ArgumentException(nameof(driverName));
            }
        }
    }
}
