/*
 * Schedules a one-shot restart of a panel device after a fixed delay. When the timer fires, it
 * stops the panel, runs an optional callback and starts the panel again. If Start fails, the timer
 * is re-armed for another delay; once Start succeeds, the timer is removed. Every use of the timer
 * happens under one lock, so at most one timer exists per processor.
 */
using System;
using System.Threading;
using DalvaVan.MasterPanel.Integration.Interfaces;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Reconnection
{
    public class ReconnectionProcessor
    {
        private readonly IMasterPanelDevice _panel;
        private readonly TimeSpan _delay;
        private Timer _reconTimer;
        private readonly object _lock = new object();

        public ReconnectionProcessor(IMasterPanelDevice panel, TimeSpan delay)
        {
            _panel = panel;
            _delay = delay;
        }

        public void StartReconnectionTimer(Action onElapsed)
        {
            lock (_lock)
            {
                if (_reconTimer != null)
                {
                    _log.Info($"Cannot start a Reconnection Timer for panel {_panel.CommSettings}. One already exists.");
                    return;
                }

                _log.Info($"Starting Reconnection Timer for panel {_panel.CommSettings}");
                // A period of Timeout.Infinite makes the timer fire only once, and ResetTimer
                // re-arms it. The callback travels as the timer state, and the delay is cut to
                // whole milliseconds.
                _reconTimer = new Timer(OnTimerElapsed, onElapsed, (int) _delay.TotalMilliseconds,
                    Timeout.Infinite);
            }
        }

        public void StopReconnectionTimer()
        {
            lock (_lock)
            {
                if (_reconTimer == null)
                {
                    _log.Info($"Cannot stop a Reconnection Timer for panel {_panel.CommSettings}. None started.");
                    return;
                }

                RemoveTimer();
            }
        }

        private void OnTimerElapsed(object state)
        {
            lock (_lock)
            {
                // The timer can fire after StopReconnectionTimer has removed it under the lock.
                // This check makes such a late call do nothing.
                if (_reconTimer == null)
                {
                    return;
                }

                _log.Info($"Reconnection Timer Elapsed for panel {_panel.CommSettings}. Restarting Panel.");
                _panel.Stop();
                var onElapsed = state as Action;
                onElapsed?.Invoke();

                // Stop and Start run while the lock is held, so calls to start or stop the timer
                // wait until this restart attempt finishes.
                if (!_panel.Start())
                {
                    ResetTimer();
                    return;
                }

                RemoveTimer();
            }
        }

        private void RemoveTimer()
        {
            _log.Info($"Stopping Reconnection Timer for panel {_panel.CommSettings}");
            // The timer is disabled before it is disposed so it schedules no further callbacks.
            _reconTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _reconTimer.Dispose();
            _reconTimer = null;
        }

        private void ResetTimer()
        {
            _log.Info($"Resetting timer for panel {_panel.CommSettings} for 5 seconds");
            _reconTimer.Change((int) _delay.TotalMilliseconds, Timeout.Infinite);
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
