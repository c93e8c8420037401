/*
 * Turns panel-wide state changes into a SystemPanelEventData and passes it to the callback when
 * one is supplied. These cover restarts, program mode, network and communication failures,
 * management software connects, receiver link events and all-armed. The event holds only the
 * message id and reported time, and no message properties are read.
 */
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Panel;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.System
{
    class SystemEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Every listed id takes the same path; the raised event keeps message.Info.Id, which is
        /// how consumers tell them apart.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                        {
                            "change-of-state:auto-reset", "change-of-state:cpu-restart", 
                            "change-of-state:eng-reset-code-requested", "change-of-state:network-down",
                            "change-of-state:program-mode-entered", "change-of-state:program-mode-exited", 
                            "change-of-state:ats1806-hardware-fail", "change-of-state:ats1806-hardware-restore",
                            "change-of-state:ats1806-link-fail", "change-of-state:ats1806-link-restore",
                            "change-of-state:ats1806-receiver-fail", "change-of-state:ats1806-receiver-restore",
                            "change-of-state:ats1806-no-ack-detected", "change-of-state:ats1806-retry-attempt",
                            "change-of-state:ats1806-serial-comms-fail", "change-of-state:ats1806-serial-comms-restore",
                            "change-of-state:ats1806-receiver-station-fail", "change-of-state:ats1806-receiver-station-restore","change-of-state:management-software-connected",
                            "change-of-state:management-software-disconnected","change-of-state:failure-to-communicate-fail",
                            "change-of-state:failure-to-communicate-restore",
                            "change-of-state:am-offline","change-of-state:am-online",
                            "change-of-state:all-armed"
                            });

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            // Base time-based handling runs first, and ReportedTime is read only afterwards.
            base.HandleStateChange(message, onPanelEventData);

            // With no callback, the change is dropped without any logging here.
            if (onPanelEventData != null)
            {
                // Unlike the other handlers, this event carries nothing besides the id and time.
                onPanelEventData(new SystemPanelEventData(message.Info.Id)
                                     {
                                         ReportedDateTime = this.ReportedTime
                                     });
            }
        }
    }
}
