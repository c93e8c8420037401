/*
 * Runs as a CrossFire server component that keeps a MasterPanelController for each MasterPanel
 * object and turns object notifications and operator actions into calls on those controllers.
 * Connect registers client callbacks for panels, areas, zones, DGPs, RAS and outputs. It then
 * builds controllers for the MasterPanel objects returned by the persistence query and starts
 * them. Shutdown unregisters the same callbacks and stops the tracked controllers. Panel create,
 * change and delete notifications add, restart, stop or drop controllers, while content
 * notifications for the other object types are only logged. Operator actions pass through
 * HandleAction, which finds the controller of the owning panel, runs the command and records the
 * outcome in the journal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
using NLog;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    using DalvaVan.CCureIntegration.MasterPanel.Objects;

    /// <summary>
    /// The hosting service builds this class as a ServerComponent. Connect, Shutdown and Heartbeat
    /// are its lifecycle entry points. The private methods run either from those overrides or from
    /// a registered client callback.
    /// </summary>
    public class MasterPanelServer : ServerComponent
    {
        /// <summary>
        /// One static NLog logger for the class, used for diagnostic tracing. Entries meant for the
        /// event log go through _errorLogger instead.
        /// </summary>
        static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Controllers owned by this server. LoadDefinedPanels fills the list, AddAndStartNewDevice
        /// grows it and OnMasterPanelDeleted shrinks it. GetExistingControllerForDevice searches it
        /// by object key, and StartComms and StopComms act on every entry.
        /// </summary>
        private readonly List<MasterPanelController> _controllers;
        /// <summary>
        /// Event-log writer, obtained once in the constructor. Connect, shutdown and action
        /// failures are written here as well as to NLog.
        /// </summary>
        private readonly ErrorLogger _errorLogger;

        /// <summary>
        /// Subscribes the changing, changed, deleting and deleted notifications for
        /// MasterPanelOutput only, by passing that type's full name as the filter.
        /// UnregisterMasterPanelOutputCallbacks removes the same four delegates.
        /// </summary>
        void InitMasterPanelOutputCallbacks()
        {
            _logger.Info("Registering MasterPanelOutput callbacks");

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanelOutput).FullName },
                OnMasterPanelOutputChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanelOutput).FullName },
                OnMasterPanelOutputChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanelOutput).FullName },
                OnMasterPanelOutputDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanelOutput).FullName },
                OnMasterPanelOutputDeleted);
        }

        /// <summary>
        /// Reverses InitMasterPanelOutputCallbacks, removing each handler by its event-args type
        /// and delegate. UnregisterCallbacks calls it during Shutdown.
        /// </summary>
        void UnregisterMasterPanelOutputCallbacks()
        {
            _logger.Info("Unregistering master panel are client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelOutputChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelOutputChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelOutputDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelOutputDeleted);
            _logger.Info("Done");
        }

        /// <summary>
        /// Logging only: a MasterPanelOutput sender is recorded with its ObjectID, and any other
        /// sender type produces a warning. Nothing is passed to a controller.
        /// </summary>
        void OnMasterPanelOutputChanging(object sender, EventArgs e)
        {
            MasterPanelOutput masterPanelOutput = sender as MasterPanelOutput;
            if (masterPanelOutput != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanelOutput ObjectId: {0}",
                    masterPanelOutput.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanelOutput instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Checks the sender type and warns on a mismatch. A matching MasterPanelOutput change
        /// causes no further work here.
        /// </summary>
        void OnMasterPanelOutputChanged(object sender, EventArgs e)
        {
            var objectChanged = sender as MasterPanelOutput;
            if (objectChanged == null)
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanelOutput",
                    sender.GetType()));
                return;
            }
        }

        /// <summary>
        /// Logging-only hook that runs before an output is deleted. A wrong sender type is logged
        /// as a warning.
        /// </summary>
        void OnMasterPanelOutputDeleting(object sender, EventArgs e)
        {
            MasterPanelOutput masterPanelOutput = sender as MasterPanelOutput;
            if (masterPanelOutput != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanelOutput ObjectId: {0}",
                    masterPanelOutput.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanelOutput instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logging-only hook that runs after an output is deleted. Unlike the changing and deleting
        /// hooks, a wrong sender type is logged at Error level.
        /// </summary>
        void OnMasterPanelOutputDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanelOutput;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format(
                          "OnObjectDeleted called for MasterPanelOutput object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanelOutput. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Registers the same four content subscriptions as the output set, filtered to
        /// MasterPanelRAS. No action callbacks are registered for this type.
        /// </summary>
        void InitMasterPanelRASCallbacks()
        {
            _logger.Info("Registering MasterPanelRAS callbacks");

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanelRAS).FullName },
                OnMasterPanelRASChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanelRAS).FullName },
                OnMasterPanelRASChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanelRAS).FullName },
                OnMasterPanelRASDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanelRAS).FullName },
                OnMasterPanelRASDeleted);
        }

        /// <summary>
        /// Removes the four MasterPanelRAS content handlers that InitMasterPanelRASCallbacks
        /// registered.
        /// </summary>
        void UnregisterMasterPanelRASCallbacks()
        {
            _logger.Info("Unregistering master panel are client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelRASChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelRASChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelRASDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelRASDeleted);
            _logger.Info("Done");
        }

        /// <summary>
        /// Logs the ObjectID of a MasterPanelRAS that is about to change, or warns with the actual
        /// sender type.
        /// </summary>
        void OnMasterPanelRASChanging(object sender, EventArgs e)
        {
            MasterPanelRAS masterPanelRAS = sender as MasterPanelRAS;
            if (masterPanelRAS != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanelRAS ObjectId: {0}",
                    masterPanelRAS.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanelRAS instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Type check only: a MasterPanelRAS change is accepted and then ignored.
        /// </summary>
        void OnMasterPanelRASChanged(object sender, EventArgs e)
        {
            var objectChanged = sender as MasterPanelRAS;
            if (objectChanged == null)
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanelRAS",
                    sender.GetType()));
                return;
            }
        }

        /// <summary>
        /// Logs a pending MasterPanelRAS deletion and takes no controller action.
        /// </summary>
        void OnMasterPanelRASDeleting(object sender, EventArgs e)
        {
            MasterPanelRAS masterPanelRAS = sender as MasterPanelRAS;
            if (masterPanelRAS != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanelRAS ObjectId: {0}",
                    masterPanelRAS.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanelRAS instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logs a completed MasterPanelRAS deletion, or logs an error naming the unexpected sender
        /// type.
        /// </summary>
        void OnMasterPanelRASDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanelRAS;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format(
                          "OnObjectDeleted called for MasterPanelRAS object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanelRAS. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Content subscriptions for MasterPanelDGP, the type that CreatePanelDGP saves alongside
        /// each new panel. These callbacks lead only to logging.
        /// </summary>
        void InitMasterPanelDGPCallbacks()
        {
            _logger.Info("Registering MasterPanelDGP callbacks");

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanelDGP).FullName },
                OnMasterPanelDGPChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanelDGP).FullName },
                OnMasterPanelDGPChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanelDGP).FullName },
                OnMasterPanelDGPDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanelDGP).FullName },
                OnMasterPanelDGPDeleted);
        }

        /// <summary>
        /// Removes the four MasterPanelDGP content handlers.
        /// </summary>
        void UnregisterMasterPanelDGPCallbacks()
        {
            _logger.Info("Unregistering master panel are client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelDGPChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelDGPChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelDGPDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelDGPDeleted);
            _logger.Info("Done");
        }

        /// <summary>
        /// Logs a MasterPanelDGP that is about to change. A wrong sender type is logged as a
        /// warning.
        /// </summary>
        void OnMasterPanelDGPChanging(object sender, EventArgs e)
        {
            MasterPanelDGP masterPanelDGP = sender as MasterPanelDGP;
            if (masterPanelDGP != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanelDGP ObjectId: {0}",
                    masterPanelDGP.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanelDGP instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Type check only: DGP changes are not forwarded to any controller.
        /// </summary>
        void OnMasterPanelDGPChanged(object sender, EventArgs e)
        {
            var objectChanged = sender as MasterPanelDGP;
            if (objectChanged == null)
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanelDGP",
                    sender.GetType()));
                return;
            }
        }

        /// <summary>
        /// Logs a pending DGP deletion. The parent panel's controller is not touched.
        /// </summary>
        void OnMasterPanelDGPDeleting(object sender, EventArgs e)
        {
            MasterPanelDGP masterPanelDGP = sender as MasterPanelDGP;
            if (masterPanelDGP != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanelDGP ObjectId: {0}",
                    masterPanelDGP.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanelDGP instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logs a completed DGP deletion, or logs an error naming the unexpected sender type.
        /// </summary>
        void OnMasterPanelDGPDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanelDGP;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format(
                          "OnObjectDeleted called for MasterPanelDGP object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanelDGP. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Shared pipeline for every operator action. It casts the sender and args, finds the
        /// controller of the panel that owns the sender, and calls controllerAction with that
        /// controller. SenderT must implement IObject so that its ObjectID can be logged, and ArgsT
        /// must be a class so the as-cast can be used. Exceptions from the lookup or from the
        /// action are logged to NLog and to the event log, and are not rethrown.
        /// </summary>
        void HandleAction<SenderT, ArgsT>(object sender, EventArgs eventArgs, string actionName, Action<MasterPanelController, ArgsT> controllerAction)
            where SenderT : class, IObject
            where ArgsT : class
        {
            // Both casts use as, so a type mismatch yields null instead of throwing; the check
            // below handles that case.
            var senderObj = sender as SenderT;
            var args = eventArgs as ArgsT;
            // Either mismatch ends the action before any controller lookup, and nothing is
            // journalled.
            if (senderObj == null || args == null)
            {
                _logger.Error($"{actionName} - Unexpected types for action. sender and eventArgs are {sender.GetType()} and {eventArgs.GetType()} respectively.");
                return;
            }

            // The lookup and the controller's own command run under one catch. A failure in either
            // is logged here rather than passed back to the callback dispatcher.
            try
            {
                _logger.Info($"{actionName} received for {typeof(SenderT)} (ObjectId) {senderObj.ObjectID}");

                // Determine the panel object
                var masterPanel = sender as MasterPanel;
                // Panel-level actions arrive with the MasterPanel itself as the sender, so no
                // persistence lookup is needed. GetExistingControllerForDevice returns null when
                // no tracked controller matches, and the action then receives that null.
                if (masterPanel != null)
                {
                    // The sender passed is a MasterPanel so find the controller
                    controllerAction(GetExistingControllerForDevice(masterPanel), args);
                }
                else
                {
                    // Get the MasterPanel and then the controller
                    var panelKey = ((IHasMasterPanelObjectKey)senderObj).MasterPanelObjectKey;
                    // Zone and area senders carry their panel's key through
                    // IHasMasterPanelObjectKey; a SenderT without that interface fails the cast
                    // and ends in the catch. The panel fetched by key is used only to find the
                    // controller, and the using block disposes it after the action returns.
                    using (var panel = CCurePersistence.FindObjectByKey(typeof(MasterPanel), panelKey) as MasterPanel)
                    {
                        controllerAction(GetExistingControllerForDevice(panel), args);
                    }
                }
            }
            catch (Exception exc)
            {
                // The message names the sender's ObjectID. NLog receives the exception object,
                // while the event-log copy has the exception text appended.
                var eventLoggerMessage = $"{actionName} - Exception thrown attempting to process notification MasterPanel (ObjectId) {senderObj.ObjectID}";
                _logger.Error(exc, eventLoggerMessage);
                _errorLogger.WriteLogEntry($"{eventLoggerMessage} {exc}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Registers the four content subscriptions plus the bypass and unbypass actions for
        /// MasterPanelZone. The zone sync action is registered separately, in
        /// InitMasterPanelCallbacks.
        /// </summary>
        void InitMasterPanelZoneCallbacks()
        {
            _logger.Info("Registering MasterPanelZone callbacks");

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanelZone).FullName },
                OnMasterPanelZoneChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanelZone).FullName },
                OnMasterPanelZoneChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanelZone).FullName },
                OnMasterPanelZoneDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanelZone).FullName },
                OnMasterPanelZoneDeleted);

            // The action args type acts as the event key. For example, a
            // MasterPanelZoneBypassActionArgs raised on a MasterPanelZone reaches
            // HandleZoneBypassAction.
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelZoneBypassActionArgs),
                new[] { typeof(MasterPanelZone).FullName },
                HandleZoneBypassAction);

            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelZoneUnbypassActionArgs),
                new[] { typeof(MasterPanelZone).FullName },
                HandleZoneUnbypassAction);
        }

        /// <summary>
        /// Removes all six zone handlers, one for each registration in
        /// InitMasterPanelZoneCallbacks. The zone sync handler is removed in
        /// UnregisterMasterPanelCallbacks.
        /// </summary>
        void UnregisterMasterPanelZoneCallbacks()
        {
            _logger.Info("Unregistering master panel are client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelZoneChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelZoneChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelZoneDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelZoneDeleted);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelZoneBypassActionArgs), HandleZoneBypassAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelZoneUnbypassActionArgs), HandleZoneUnbypassAction);
            _logger.Info("Done");
        }

        /// <summary>
        /// Logs a MasterPanelZone that is about to change; no controller work is done.
        /// </summary>
        void OnMasterPanelZoneChanging(object sender, EventArgs e)
        {
            MasterPanelZone masterPanelZone = sender as MasterPanelZone;
            if (masterPanelZone != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanelZone ObjectId: {0}",
                    masterPanelZone.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanelZone instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Type check only: zone edits are not forwarded to a controller here.
        /// </summary>
        void OnMasterPanelZoneChanged(object sender, EventArgs e)
        {
            var objectChanged = sender as MasterPanelZone;
            if (objectChanged == null)
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanelZone",
                    sender.GetType()));
                return;
            }
        }

        /// <summary>
        /// Logs a pending zone deletion.
        /// </summary>
        void OnMasterPanelZoneDeleting(object sender, EventArgs e)
        {
            MasterPanelZone masterPanelZone = sender as MasterPanelZone;
            if (masterPanelZone != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanelZone ObjectId: {0}",
                    masterPanelZone.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanelZone instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logs a completed zone deletion, or logs an error naming the unexpected sender type.
        /// </summary>
        void OnMasterPanelZoneDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanelZone;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format(
                          "OnObjectDeleted called for MasterPanelZone object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanelZone. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Inhibits one zone through the owning panel's controller. The boolean returned by
        /// InhibitZone selects the journal text, so a false result is recorded as an error message
        /// rather than thrown.
        /// </summary>
        void HandleZoneBypassAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelZone, MasterPanelZoneBypassActionArgs>(
                sender,
                eventArgs,
                nameof(HandleZoneBypassAction),
                (ctlr, args) =>
                {
                    // Casts the captured outer sender again. HandleAction has already confirmed it
                    // is a MasterPanelZone, so zone is not null here.
                    MasterPanelZone zone = sender as MasterPanelZone;
                    // check the result of the ctlr.InhibitZone(args.ZoneId)
                    string journalMessage = ctlr.InhibitZone(args.ZoneId)
                        ? "Zone inhibited successfully"
                        : "Error inhibiting zone.";

                    // The entry is written against the zone, with a UTC timestamp and the zone's
                    // Name as the source text. An exception from the journal write is caught by
                    // HandleAction.
                    JournalWriter.Write(zone, DateTime.UtcNow, "TextMessage", zone.Name, journalMessage);
                });
        }

        /// <summary>
        /// Mirror of HandleZoneBypassAction that calls UninhibitZone. args.ZoneId again identifies
        /// the target zone.
        /// </summary>
        void HandleZoneUnbypassAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelZone, MasterPanelZoneUnbypassActionArgs>(
                sender,
                eventArgs,
                nameof(HandleZoneUnbypassAction),
                (ctlr, args) =>
                {
                    MasterPanelZone zone = sender as MasterPanelZone;
                    // check the result of the ctlr.UninhibitZone(args.ZoneId)
                    string journalMessage = ctlr.UninhibitZone(args.ZoneId)
                        ? "Zone uninhibited successfully"
                        : "Error uninhibiting zone.";

                    JournalWriter.Write(zone, DateTime.UtcNow, "TextMessage", zone.Name, journalMessage);
                });
        }

        /// <summary>
        /// Registers content notifications for MasterPanelArea plus the single-area arm and disarm
        /// actions. The area sync action is registered in InitMasterPanelCallbacks.
        /// </summary>
        void InitMasterPanelAreaCallbacks()
        {
            _logger.Info("Registering MasterPanelArea callbacks");

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanelArea).FullName },
                OnMasterPanelAreaChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanelArea).FullName },
                OnMasterPanelAreaChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanelArea).FullName },
                OnMasterPanelAreaDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanelArea).FullName },
                OnMasterPanelAreaDeleted);

            // MasterPanelAreaRamActionArgs is the arm request for one area and goes to
            // HandleArmAreaAction. The panel-wide variant uses MasterPanelRamActionArgs on
            // MasterPanel.
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelAreaRamActionArgs),
                new[] { typeof(MasterPanelArea).FullName },
                HandleArmAreaAction);

            // Disarm request for one area; its panel-wide counterpart is
            // MasterPanelDisramActionArgs.
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelAreaDisramActionArgs),
                new[] { typeof(MasterPanelArea).FullName },
                HandleDisarmAreaAction);
        }

        /// <summary>
        /// Removes the six area handlers added by InitMasterPanelAreaCallbacks.
        /// </summary>
        void UnregisterMasterPanelAreaCallbacks()
        {
            _logger.Info("Unregistering master panel are client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelAreaChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelAreaChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelAreaDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelAreaDeleted);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelAreaRamActionArgs), HandleArmAreaAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelAreaDisramActionArgs), HandleDisarmAreaAction);
            _logger.Info("Done");
        }

        /// <summary>
        /// Logs a MasterPanelArea that is about to change.
        /// </summary>
        void OnMasterPanelAreaChanging(object sender, EventArgs e)
        {
            MasterPanelArea masterPanelArea = sender as MasterPanelArea;
            if (masterPanelArea != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanelArea ObjectId: {0}",
                    masterPanelArea.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanelArea instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Type check only: area edits are not forwarded to a controller here.
        /// </summary>
        void OnMasterPanelAreaChanged(object sender, EventArgs e)
        {
            var objectChanged = sender as MasterPanelArea;
            if (objectChanged == null)
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanelArea",
                    sender.GetType()));
                return;
            }
        }

        /// <summary>
        /// Logs a pending area deletion.
        /// </summary>
        void OnMasterPanelAreaDeleting(object sender, EventArgs e)
        {
            MasterPanelArea masterPanelArea = sender as MasterPanelArea;
            if (masterPanelArea != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanelArea ObjectId: {0}",
                    masterPanelArea.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanelArea instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logs a completed area deletion, or logs an error naming the unexpected sender type.
        /// </summary>
        void OnMasterPanelAreaDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanelArea;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format(
                          "OnObjectDeleted called for MasterPanelArea object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanelArea. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Arms a single area by wrapping args.AreaId in a one-element array; this is the same
        /// ArmAreas call that the panel-wide arm makes with null. For example, AreaId 3 produces
        /// either success or error text naming area 3, journalled against the area object.
        /// </summary>
        void HandleArmAreaAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelArea, MasterPanelAreaRamActionArgs>(
                sender,
                eventArgs,
                nameof(HandleArmAreaAction),
                (ctlr, args) =>
                {
                    // HandleAction has already checked the sender type, so area is not null when
                    // this lambda runs.
                    MasterPanelArea area = sender as MasterPanelArea;
                    // check the result of the ctlr.ArmAreas(args.AreaId)
                    string journalMessage = ctlr.ArmAreas(new[] { args.AreaId })
                        ? $"Arm Areas command successfully issued for area {args.AreaId}"
                        : $"Error issuing Arm Areas command for area {args.AreaId}";

                    JournalWriter.Write(area, DateTime.UtcNow, "TextMessage", area.Name, journalMessage);
                });
        }

        /// <summary>
        /// Disarm counterpart of HandleArmAreaAction. It passes a one-element array built from
        /// args.AreaId, and the boolean result selects the journal text.
        /// </summary>
        void HandleDisarmAreaAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelArea, MasterPanelAreaDisramActionArgs>(
                sender,
                eventArgs,
                nameof(HandleDisarmAreaAction),
                (ctlr, args) =>
                {
                    MasterPanelArea area = sender as MasterPanelArea;
                    // check the response from ctlr.DisarmAreas(args.AreaId)
                    string journalMessage = ctlr.DisarmAreas(new[] { args.AreaId })
                        ? $"Disarm Areas command successfully issued for area {args.AreaId}"
                        : $"Error issuing Disarm Areas command for area {args.AreaId}";

                    JournalWriter.Write(area, DateTime.UtcNow, "TextMessage", area.Name, journalMessage);
                });
        }

        /// <summary>
        /// Starts with no controllers. Controllers appear only after Connect loads panels or after
        /// a panel is created.
        /// </summary>
        public MasterPanelServer()
        {
            _controllers = new List<MasterPanelController>();
            _errorLogger = ErrorLoggerProvider.GetErrorLogger();
        }

        /// <summary>
        /// The getter returns a fixed service name and writes the current process name to Trace
        /// each time it is read.
        /// </summary>
        public override string WindowsSerivceName
        {
            get
            {
                Trace.WriteLine("Get service name: " + Process.GetCurrentProcess().ProcessName);
                return "DalvaVan.CCureIntegration.MasterPanel.Server.Service";
            }
        }

        /// <summary>
        /// Fixed to true, so this component is hosted as a Windows service.
        /// </summary>
        public override bool RunAsWindowsSerivce
        {
            get { return true; }
        }

        /// <summary>
        /// Callbacks are registered first, then controllers are built for the stored panels.
        /// StartComms runs last because it only starts controllers already in _controllers. Any
        /// exception writes failure entries to NLog, the event log and the journal, then calls
        /// Shutdown to undo as much of the start as Shutdown reaches.
        /// </summary>
        public override void Connect()
        {
            try
            {
                // Writes the connect entry to the event log. The journal line below records the
                // server start with a null object and MasterPanelServer as the source.
                _errorLogger.WriteLogEntry("Connected to CrossFire Service");
                _logger.Info("Connected to the CrossFire Service");
                // Log the start of the server
                JournalWriter.Write(null, DateTime.UtcNow,
                    "TextMessage", "MasterPanelServer", "Starting Master Panel Server Process");

                InitCallbacks();
                LoadDefinedPanels();
                StartComms();
            }
            catch (Exception e)
            {
                _errorLogger.WriteLogEntry($"Exception thrown attempting to connect to the CrossFire Service and starting comms. {e}", EventLogEntryType.Error);
                _logger.Error(e, "Exception thrown attempting to connect to CrossFire service and starting comms.");
                JournalWriter.Write(null, DateTime.UtcNow,
                    "TextMessage", "MasterPanelServer", "Error starting Master Panel Server");
                // Shutdown unregisters every callback set and stops any controllers loaded before
                // the failure.
                Shutdown();
            }
        }

        /// <summary>
        /// Callbacks are removed before controllers are stopped, so no new action is dispatched to
        /// a controller while it stops. An exception in either step skips the rest, including the
        /// shutdown journal entry. The list is not cleared, so stopped controllers stay in
        /// _controllers.
        /// </summary>
        public override void Shutdown()
        {
            try
            {
                UnregisterCallbacks();
                StopComms();

                // Log shutting down
                JournalWriter.Write(null,
                        DateTime.UtcNow,
                         "TextMessage",
                         "MasterPanelServer",
                         "Shutting down Master Panel Process");
            }
            catch (Exception exc)
            {
                // Logged to NLog, the event log and the journal, as a failed connect is; the
                // exception is not rethrown.
                _logger.Error(exc, "Exception thrown shutting down server instance.");
                _errorLogger.WriteLogEntry($"Exception thrown shutting down server instance. {exc}", EventLogEntryType.Error);

                // Log exception shutting down
                JournalWriter.Write(null, DateTime.UtcNow,
                    "TextMessage", "MasterPanelServer", "Exception thrown shutting down Master Panel Server Process");
            }
        }

        /// <summary>
        /// Always returns true and logs at Info on every call. It does not check the controllers or
        /// the connection.
        /// </summary>
        public override bool Heartbeat()
        {
            _logger.Info("Heartbeat call received from service. Responding true.");
            return true;
        }

        /// <summary>
        /// Registers the panel set first, then areas, zones, DGPs, RAS and outputs.
        /// UnregisterCallbacks removes them in the same order.
        /// </summary>
        private void InitCallbacks()
        {
            InitMasterPanelCallbacks();
            InitMasterPanelAreaCallbacks();
            InitMasterPanelZoneCallbacks();
            InitMasterPanelDGPCallbacks();
            InitMasterPanelRASCallbacks();
            InitMasterPanelOutputCallbacks();
            _logger.Info("Done.");
        }

        private void UnregisterCallbacks()
        {
            UnregisterMasterPanelCallbacks();
            UnregisterMasterPanelAreaCallbacks();
            UnregisterMasterPanelZoneCallbacks();
            UnregisterMasterPanelDGPCallbacks();
            UnregisterMasterPanelRASCallbacks();
            UnregisterMasterPanelOutputCallbacks();
        }

        /// <summary>
        /// Fills _controllers from the MasterPanel objects returned by the persistence query. If
        /// ConnectToServer returns false, the method returns without logging and _controllers stays
        /// empty, so Connect then starts nothing.
        /// </summary>
        void LoadDefinedPanels()
        {
            if (!ClientServerConnection.Instance.ConnectToServer())
            {
                return;
            }

            //load exclisting devices from the database
            _logger.Info("Retrieving all MasterPanel object instances from the server.");
            // The returned collection is disposed when this block ends.
            using (DataServiceCollection devices = CCurePersistence.FindObjects(typeof(MasterPanel), null, null))
            {
                // A null result is logged as no instances and leaves _controllers unchanged.
                if (devices != null)
                {
                    _logger.Info($"Retrieved {devices.Count} items.");
                    // ToList builds every controller before AddRange runs. If
                    // GetNewControllerForDevice rethrows for one panel, no controller from this
                    // query is added and the exception reaches Connect's catch. Disabled panels
                    // are not filtered out here: each returned panel gets a controller.
                    _controllers.AddRange(devices.Cast<MasterPanel>().Select(GetNewControllerForDevice).ToList());
                }
                else
                {
                    _logger.Info("No MasterPanel instances retrieved from the database.");
                }
            }
        }

        /// <summary>
        /// Calls Start on each tracked controller in list order. An exception from one controller
        /// ends the loop and propagates to Connect.
        /// </summary>
        private void StartComms()
        {
            _controllers.ForEach(p => p.Start());
        }

        /// <summary>
        /// Calls Stop on each tracked controller. An exception from one controller skips the rest
        /// and goes to Shutdown's catch.
        /// </summary>
        private void StopComms()
        {
            _controllers.ForEach(c => c.Stop());
        }

        /// <summary>
        /// Resolves a new controller from the service locator and binds it to the panel. The
        /// controller is neither started nor added to _controllers here; the callers do that.
        /// </summary>
        private MasterPanelController GetNewControllerForDevice(MasterPanel newDevice)
        {
            try
            {
                _logger.Debug("Resolving DeviceController from autofac scope.");
                // Every controller is resolved with MasterPanelType.Classic; no property of the
                // panel object is consulted.
                var controller = ServiceLocator.Resolve<MasterPanelController, MasterPanelType>(MasterPanelType.Classic);
                controller.PanelObject = newDevice;
                return controller;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Exception thrown creating DeviceController and setting Device property.");
                // Rethrown after logging so that LoadDefinedPanels or AddAndStartNewDevice sees
                // the failure.
                throw;
            }
        }

        /// <summary>
        /// Finds the tracked controller for a panel by passing its ObjectKey to
        /// ManagesObjectWithKey; the first match wins. When nothing matches, it logs an error and
        /// returns null, so callers either null-check the result or pass the null on.
        /// </summary>
        private MasterPanelController GetExistingControllerForDevice(MasterPanel device)
        {
            var controller = _controllers.FirstOrDefault(c => c.ManagesObjectWithKey(device.ObjectKey));
            if (controller == null)
            {
                _logger.Error($"Unable to find controller for DeviceObject with ObjectId: {device.ObjectID}");
            }

            return controller;
        }

        /// <summary>
        /// Handles a newly created panel. If a controller already matches its key, that controller
        /// is restarted with the new object; otherwise a new controller is resolved, started and
        /// then tracked.
        /// </summary>
        private void AddAndStartNewDevice(MasterPanel newDevice)
        {
            var controller = GetExistingControllerForDevice(newDevice);
            // The device already exists for some reason
            if (controller != null)
            {
                _logger.Info($"The supplied DeviceObject instance ObjectId: {newDevice.ObjectID} is already present. Restarting it with new settings.");
                // Restart receives the newly created object rather than the one the controller
                // already held.
                controller.Restart(newDevice);
            }
            else
            {
                // This is a complete new device so start it
                _logger.Info($"Generating and starting a new controller for DeviceObject (ObjectId: {newDevice.ObjectID}");
                var ctrlr = GetNewControllerForDevice(newDevice);
                // Start runs before Add, so a controller whose Start throws is not kept in
                // _controllers.
                ctrlr.Start();
                // Keep track of it
                _controllers.Add(ctrlr);
            }
        }

        /// <summary>
        /// Creates and saves the DGP object that accompanies each new panel, linking it to the
        /// panel through both ParentObjectID and PanelId. For a panel named North, the DGP is named
        /// North DGP16.
        /// </summary>
        private void CreatePanelDGP(MasterPanel newPanel)
        {
            CCurePersistence.CreateAndSave<MasterPanelDGP>(dgp =>
            {
                dgp.ParentObjectID = newPanel.ObjectID;
                dgp.Name = newPanel.Name + " DGP16";
                dgp.PanelId = newPanel.ObjectID;
                // DGPId comes from the static MasterPanel.PanelDGPId value, so it is not computed
                // per panel.
                dgp.DGPId = MasterPanel.PanelDGPId;
                dgp.DGPType = DGPType.Unknown; // -1
            });
        }

        /// <summary>
        /// Registers panel content notifications, including creation, which no other type
        /// subscribes to. It also registers four panel actions filtered on MasterPanel, plus the
        /// zone and area sync actions filtered on MasterPanelZone and MasterPanelArea.
        /// </summary>
        private void InitMasterPanelCallbacks()
        {
            _logger.Info("Registering MasterPanel callbacks.");

            // OBJECT_CONTENT_CREATED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectCreatedEventArgs),
                new[] { typeof(MasterPanel).FullName },
                OnMasterPanelCreated);

            // OBJECT_CONTENT_CHANGING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangingEventArgs),
                new[] { typeof(MasterPanel).FullName },
                OnMasterPanelChanging);

            // OBJECT_CONTENT_CHANGED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectChangedEventArgs),
                new[] { typeof(MasterPanel).FullName },
                OnMasterPanelChanged);

            // OBJECT_CONTENT_DELETING
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletingEventArgs),
                new[] { typeof(MasterPanel).FullName },
                OnMasterPanelDeleting);

            // OBJECT_CONTENT_DELETED
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(ObjectDeletedEventArgs),
                new[] { typeof(MasterPanel).FullName },
                OnMasterPanelDeleted);

            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelSyncActionArgs),
                new[] { typeof(MasterPanel).FullName },
                HandlePanelSyncAction);

            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelSetDateTimeActionArgs),
                new[] { typeof(MasterPanel).FullName },
                HandlePanelDateTimeAction);

            // Panel-wide arm and disarm use MasterPanelRamActionArgs and
            // MasterPanelDisramActionArgs, which are separate from the per-area args types
            // registered in InitMasterPanelAreaCallbacks.
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelRamActionArgs),
                new[] { typeof(MasterPanel).FullName },
                HandlePanelArmAction);

            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelDisramActionArgs),
                new[] { typeof(MasterPanel).FullName },
                HandlePanelDisarmAction);

            // Sync requests for a zone or an area are keyed on the child type, but HandleAction
            // routes them to the owning panel's controller.
            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelSyncZoneActionArgs),
                new[] { typeof(MasterPanelZone).FullName },
                HandlePanelSyncZoneAction);

            ClientServerConnection.Instance.RegisterTypeClientCallback(
                typeof(MasterPanelSyncAreaActionArgs),
                new[] { typeof(MasterPanelArea).FullName },
                HandlePanelSyncAreaAction);
        }

        /// <summary>
        /// Removes all eleven handlers added by InitMasterPanelCallbacks, including the zone and
        /// area sync actions.
        /// </summary>
        private void UnregisterMasterPanelCallbacks()
        {
            _logger.Info("Unregistering master panel client callbacks");
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectCreatedEventArgs), OnMasterPanelCreated);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangingEventArgs), OnMasterPanelChanging);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectChangedEventArgs), OnMasterPanelChanged);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletingEventArgs), OnMasterPanelDeleting);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(ObjectDeletedEventArgs), OnMasterPanelDeleted);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelSyncActionArgs), HandlePanelSyncAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelSetDateTimeActionArgs), HandlePanelDateTimeAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelRamActionArgs), HandlePanelArmAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelDisramActionArgs), HandlePanelDisarmAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelSyncZoneActionArgs), HandlePanelSyncZoneAction);
            ClientServerConnection.Instance
                .UnregisterClientCallback(typeof(MasterPanelSyncAreaActionArgs), HandlePanelSyncAreaAction);
            _logger.Info("Done");
        }

        /// <summary>
        /// On panel creation, first saves the companion DGP, then starts or restarts a controller
        /// for the panel. This handler has no catch, so an exception from CreatePanelDGP leaves the
        /// handler before any controller work.
        /// </summary>
        void OnMasterPanelCreated(object sender, EventArgs e)
        {
            MasterPanel masterPanel = sender as MasterPanel;
            if (masterPanel != null)
            {
                _logger.Info(string.Format("OnObjectCreated called MasterPanel ObjectId: {0}",
                    masterPanel.ObjectID));

                // Create the DGP for the panel
                CreatePanelDGP(masterPanel);
                // start new device
                AddAndStartNewDevice(masterPanel);
            }
            else
            {
                _logger.Warn(string.Format("OnObjectCreated called but sender is of type {0} not a MasterPanel instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Logging-only hook before a panel changes. The restart decision happens in the changed
        /// notification.
        /// </summary>
        void OnMasterPanelChanging(object sender, EventArgs e)
        {
            MasterPanel masterPanel = sender as MasterPanel;
            if (masterPanel != null)
            {
                _logger.Info(string.Format("OnObjectChanging called MasterPanel ObjectId: {0}",
                    masterPanel.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectChanging called but sender is of type {0} not a MasterPanel instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Acts on a saved panel change only when RequiresRestart reports that the change needs it.
        /// An enabled panel's controller is restarted with the new object. A disabled panel's
        /// controller is stopped but stays in _controllers, so a later enabled change restarts that
        /// same controller. A panel with no tracked controller is left as it is.
        /// </summary>
        void OnMasterPanelChanged(object sender, EventArgs e)
        {
            if (!(sender is MasterPanel objectChanged))
            {
                _logger.Warn(string.Format("OnObjectChanged called, but sender is of type {0} not a MasterPanel",
                    sender.GetType()));
                return;
            }

            // The as-cast to ObjectChangedEventArgs matches the args type this handler was
            // registered for in InitMasterPanelCallbacks.
            if ((e as ObjectChangedEventArgs).RequiresRestart<MasterPanel>())
            {
                _logger.Info($"Changes to MasterPanel objectId {objectChanged.ObjectID} require restart.");
                var controllerForDevice = GetExistingControllerForDevice(objectChanged);
                // Enabled
                if (objectChanged.Enabled)
                {
                    controllerForDevice?.Restart(objectChanged);
                }
                else
                {
                    // underlying panel has been disabled so stop comms
                    controllerForDevice?.Stop();
                }
            }
        }

        /// <summary>
        /// Logging-only hook before a panel is deleted; the controller is stopped once the deletion
        /// has happened.
        /// </summary>
        void OnMasterPanelDeleting(object sender, EventArgs e)
        {
            MasterPanel masterPanel = sender as MasterPanel;
            if (masterPanel != null)
            {
                _logger.Info(string.Format("OnObjectDeleting called MasterPanel ObjectId: {0}",
                    masterPanel.ObjectID));

            }
            else
            {
                _logger.Warn(string.Format("OnObjectDeleting called, but sender is of type {0} not a MasterPanel instance.",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Removes the panel's controller from tracking, then stops it. If no controller matches,
        /// List.Remove with null returns false and changes nothing, and the null-conditional skips
        /// Stop, so only logging happens.
        /// </summary>
        void OnMasterPanelDeleted(object sender, EventArgs e)
        {
            var objectDeleted = sender as MasterPanel;
            if (objectDeleted != null)
            {
                _logger.Info(string.Format("OnObjectDeleted called for MasterPanel object with ObjectId: {0}. ",
                          objectDeleted.ObjectID));
                // Remove the controller and stop comms
                var controllerForDevice = GetExistingControllerForDevice(objectDeleted);
                // device no longer exists so stop it
                _controllers.Remove(controllerForDevice);
                controllerForDevice?.Stop();
            }
            else
            {
                _logger.Error(string.Format("OnObjectDeleted called but sender was not an instance of MasterPanel. It is {0}",
                    sender.GetType()));
            }
        }

        /// <summary>
        /// Starts a full synchronization of the panel. Success here means BeginPanelSynchronization
        /// did not throw, whereas the arm and inhibit handlers use a boolean result. The exception
        /// is caught and journalled here and never reaches HandleAction's catch, so no event-log
        /// entry is written for it.
        /// </summary>
        void HandlePanelSyncAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanel, MasterPanelSyncActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelSyncAction),
                (ctlr, args) =>
                {
                    MasterPanel panel = sender as MasterPanel;
                    try
                    {
                        ctlr.BeginPanelSynchronization();
                        // success
                        JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", panel.Name,
                            $"Synchronization of panel {panel.PanelId} successfully begun");
                    }
                    catch (Exception)
                    {
                        // fail
                        JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", panel.Name,
                            $"Error beginning Synchronization of panel {panel.PanelId}");
                    }
                });
        }

        /// <summary>
        /// Zone-scoped sync that passes args.ZoneId as the zoneId argument and journals against the
        /// zone. Failures are caught and journalled as in the panel sync.
        /// </summary>
        void HandlePanelSyncZoneAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelZone, MasterPanelSyncZoneActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelSyncZoneAction),
                (ctlr, args) =>
                {
                    MasterPanelZone zone = sender as MasterPanelZone;
                    try
                    {
                        // The success text names both the panel and the zone, while the failure
                        // text below names only the panel.
                        ctlr.BeginPanelSynchronization(zoneId: args.ZoneId);
                        // success
                        JournalWriter.Write(zone, DateTime.UtcNow, "TextMessage", zone.Name, $"Synchronization of panel {zone.PanelId} zone {args.ZoneId} successfully begun");
                    }
                    catch (Exception)
                    {
                        // fail
                        JournalWriter.Write(zone, DateTime.UtcNow, "TextMessage", zone.Name, $"Error beginning Synchronization of panel {zone.PanelId}");
                    }
                });
        }

        /// <summary>
        /// Area-scoped sync that passes args.AreaId as the areaId argument; otherwise it matches
        /// the zone sync.
        /// </summary>
        void HandlePanelSyncAreaAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanelArea, MasterPanelSyncAreaActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelSyncAreaAction),
                (ctlr, args) =>
                {
                    MasterPanelArea area = sender as MasterPanelArea;
                    try
                    {
                        ctlr.BeginPanelSynchronization(areaId: args.AreaId);
                        // success
                        JournalWriter.Write(area, DateTime.UtcNow, "TextMessage", area.Name, $"Synchronization of panel {area.PanelId} area {args.AreaId} successfully begun");
                    }
                    catch (Exception)
                    {
                        // fail
                        JournalWriter.Write(area, DateTime.UtcNow, "TextMessage", area.Name, $"Error beginning Synchronization of panel {area.PanelId}");
                    }
                });
        }

        /// <summary>
        /// Sets the panel clock from args.DateTime. No journal entry is written on either outcome;
        /// an exception is logged by HandleAction.
        /// </summary>
        void HandlePanelDateTimeAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanel, MasterPanelSetDateTimeActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelDateTimeAction),
                (ctlr, args) =>
                {
                    ctlr.SetDateTime(args.DateTime);
                });
        }

        /// <summary>
        /// Panel-wide arm: ArmAreas receives null instead of an id list, and the journal text calls
        /// this ArmAllAreas. The boolean result selects between success and error text, both naming
        /// the panel.
        /// </summary>
        void HandlePanelArmAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanel, MasterPanelRamActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelArmAction),
                (ctlr, args) =>
                {
                    MasterPanel panel = sender as MasterPanel;
                    // check the result of the ctlr.ArmAreas()
                    string journalMessage = ctlr.ArmAreas(null)
                        ? "Successfully issued ArmAllAreas command to panel " + panel.Name
                        : "Error issuing ArmAllAreas command to panel " + panel.Name;

                    JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", panel.Name, journalMessage);
                });
        }

        /// <summary>
        /// Panel-wide disarm through DisarmAreas(null), journalled against the panel with success
        /// or error text selected by the result.
        /// </summary>
        void HandlePanelDisarmAction(object sender, EventArgs eventArgs)
        {
            HandleAction<MasterPanel, MasterPanelDisramActionArgs>(
                sender,
                eventArgs,
                nameof(HandlePanelDisarmAction),
                (ctlr, args) =>
                {
                    MasterPanel panel = sender as MasterPanel;
                    // check the response from ctlr.DisarmAreas()
                    string journalMessage = ctlr.DisarmAreas(null)
                        ? "Successfully issued DisarmAllAreas command to panel " + panel.Name
                        : "Error issuing DisarmAllAreas command to panel " + panel.Name;

                    JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", panel.Name, journalMessage);
                });
        }
    }
}
