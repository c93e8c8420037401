/*
 * Runs the integration as a Windows service whose lifetime depends on both the
 * CrossFireServerComponentFramework service and the client connection to the server. OnStart
 * starts a 30-second health poll of that service and then calls ConnectAndStartProcess. That
 * method either connects, enables the heartbeat, subscribes to lost communication and creates the
 * MasterPanelServer, or starts a one-second retry timer that calls it again until it succeeds.
 * When the framework is not running at start, stops running at a poll, or the connection is lost,
 * the code calls OnStop and then Stop. OnStart, OnStop, the retry callback and the
 * lost-communication handler all take _lock, which guards the two timers and _server.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using NLog;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Server
{
    internal partial class DeviceService : ServiceBase
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Monitor locks are re-entrant, so the retry callback can call ConnectAndStartProcess, and
        /// the lost-communication handler can call OnStop, while each already holds this lock.
        /// </summary>
        private readonly object _lock = new object();

        private readonly ErrorLogger _errorLogger;
        /// <summary>
        /// Polls the framework service; it is created only when the framework is running at start.
        /// </summary>
        private Timer _checkServiceTimer;
        /// <summary>
        /// Non-null while connection retries are pending. That is what stops a failed retry from
        /// creating a second timer.
        /// </summary>
        private Timer _connectTimer;
        /// <summary>
        /// Created only after a successful connection, so it stays null if the service stops before
        /// connecting; OnStop calls it through a null-conditional for that case.
        /// </summary>
        private Integration.MasterPanelServer _server;

        public DeviceService(ErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _logger.Info($"Service - {nameof(OnStart)} called.");
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Enter:  MyDriverService.MyDriver.OnStart()"));

            lock (_lock)
            {
                try
                {
                    // Check if the service component framework is running
                    if (IsComponentFrameworkRunning())
                    {
                        _logger.Info("Setting up service check poll function.");
                        // Due time 0 and period 30000 ms: the first check runs at once and then
                        // every 30 seconds on a thread-pool thread, until OnStop disposes the
                        // timer.
                        _checkServiceTimer = new Timer(state =>
                        {
                            _logger.Info("ComponentFramework Service check starting.");
                            if (!IsComponentFrameworkRunning())
                            {
                                OnStop();
                                Stop();
                            }
                        }, null, 0, 30000);

                        // The result is ignored here; a failed first attempt is handled inside the
                        // method by starting the retry timer.
                        ConnectAndStartProcess();
                    }
                    else
                    {
                        _logger.Error("Component Framework Service is not running.");
                        OnStop();
                        Stop();
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged to NLog and the error logger but not rethrown, so
                    // OnStart returns normally.
                    _logger.Error(e, "Exception thrown attempting to start the service.");
                    _errorLogger.WriteLogEntry(string.Format("Exception thrown attempting to start the service. {0}", e), EventLogEntryType.Error);
                }
            }
        }

        protected override void OnStop()
        {
            lock (_lock)
            {
                try
                {
                    _logger.Info("OnStop called. Tearing down resources.");
                    // Timers are disposed and nulled before the connection is torn down, so no
                    // poll or retry starts new work against it. A retry callback already queued
                    // takes the lock after this, sees the null timer and returns.
                    _checkServiceTimer?.Dispose();
                    _checkServiceTimer = null;

                    _connectTimer?.Dispose();
                    _connectTimer = null;

                    _server?.Shutdown();

                    // ClientServerConnection.Instance is disposed on every call, even when no
                    // connection was ever made.
                    ClientServerConnection.Instance.Dispose();
                    _errorLogger.WriteLogEntry("Service stopped.");
                    _logger.Info("Service stopped");
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Exception thrown attempting to stop the service.");
                    _errorLogger.WriteLogEntry(string.Format("Exception thrown attempting to stop the service. {0}", e), EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Returns true after a successful connect and setup. On failure it starts the retry timer
        /// if none exists and returns false. The retry callback calls this method again, so first
        /// and later attempts follow the same path.
        /// </summary>
        private bool ConnectAndStartProcess()
        {
            if (ClientServerConnection.Instance.ConnectToServer())
            {
                _logger.Info("Successfully connected to the server.");
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Enter:  MyDriverService.MyDriver.OnStop()"));

                // Enables the connection heartbeat
                ClientServerConnection.Instance.HeartBeat = true;
                // Losing communication stops the whole service instead of reconnecting; the
                // handler runs under _lock and only logs its own failures.
                ClientServerConnection.LostServerCommunication += (s, e) =>
                {
                    lock (_lock)
                    {
                        try
                        {
                            _logger.Info("Connection to server lost. Stopping the service.");
                            OnStop();
                            Stop();
                        }
                        catch (Exception logEx)
                        {
                            _logger.Error(logEx, "Exception thrown attempting to handle lost servier communcation");
                            _errorLogger.WriteLogEntry(
                                string.Format("Exception thrown attempting to handle lost server communication. {0}", logEx));
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                "Exception:  MyDriverService.MyDriver.OnStop().  Exception Details: {0}", logEx.Message));
                        }
                    }
                };

                // Panel-side integration starts only after the client connection is up.
                _server = new DalvaVan.CCureIntegration.MasterPanel.Server.Integration.MasterPanelServer();
                _server.Connect();

                return true;
            }

            lock (_lock)
            {
                // If we couldn't connect to the server, wait and keep trying until connected.
                if (_connectTimer == null)
                {
                    _logger.Info("Couldn't connect to the server. Setting up retries.");
                    // The first retry runs one second after creation, then one runs every second.
                    // A failing retry finds _connectTimer already set and creates no new timer, so
                    // three failed retries still leave a single timer running.
                    _connectTimer = new Timer(state =>
                    {
                        lock (_lock)
                        {
                            // OnStop or a successful retry may have cleared the timer while this
                            // callback was queued; returning avoids touching a null or disposed
                            // timer.
                            if (_connectTimer == null)
                            {
                                return;
                            }

                            _logger.Info("ConnectTimer fired - attempting to connect to the server.");
                            if (ConnectAndStartProcess())
                            {
                                _logger.Info("Connection secured. Cancelling retries");
                                // Setting both times to Infinite halts further firings before the
                                // timer is disposed and cleared.
                                _connectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                _connectTimer.Dispose();
                                _connectTimer = null;
                            }
                        }
                    }, null, 1000, 1000);
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the service name case-insensitively and requires Running status, so a stopped,
        /// paused or still-starting framework counts as not running.
        /// </summary>
        private bool IsComponentFrameworkRunning()
        {
            _logger.Info("Checking if CrossFireServerComponentFramework is running.");
            var result = ServiceController.GetServices().Any(s =>
                s.ServiceName.Equals("CrossFireServerComponentFramework", StringComparison.InvariantCultureIgnoreCase) &&
                s.Status == ServiceControllerStatus.Running);
            _logger.Info($"Service is {(result ? "running" : "not running")}");
            return result;
        }
    }
}
