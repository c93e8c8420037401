/*
 * Handles DGP state changes for battery, mains, power unit, fuse restore, siren monitor restore,
 * tamper, inhibit, polling and online status. It reads the DGP number and raises a
 * DGPPanelEventData with that number and the reported time. The base time-based handling runs
 * first, and the event is raised only when a callback is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.DGP
{
    class DgpEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Each id here needs only the dgp property; fuse fail is listed instead by
        /// DgpFuseFailEventHandler, which also reads the fuse number.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                                        "change-of-state:dgp-batt-low",
                        "change-of-state:dgp-batt-missing-restore",
                        "change-of-state:dgp-batt-missing",
                        "change-of-state:dgp-batt-restore",
                        "change-of-state:dgp-cpu-reset",
                        "change-of-state:dgp-fuse-restore",
                        "change-of-state:dgp-inhibited",
                        "change-of-state:dgp-mains-fail",
                        "change-of-state:dgp-mains-restore",
                        "change-of-state:dgp-offline",
                        "change-of-state:dgp-online",
                        "change-of-state:dgp-power-unit-failure",
                        "change-of-state:dgp-power-unit-restore",
                        "change-of-state:dgp-siren-monitor-restore",
                        "change-of-state:dgp-tamper-inhibit-restore",
                        "change-of-state:dgp-tamper-inhibit",
                        "change-of-state:dgp-tamper-restore",
                        "change-of-state:dgp-tamper",
                        "change-of-state:dgp-uninhibited","change-of-state:dgp-de-polled","change-of-state:dgp-polled"   
                            });

        /// <summary>
        /// Name of the property holding the DGP number, read at index 0.
        /// </summary>
        private const string DGP = "dgp";

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            int dgpId = GetProperty<int>(message, DGP, 0);

            Log.Info(String.Format("Retrieved DGP {0} from incoming state change message", dgpId));

            // Without a callback, the number is only logged.
            if (onPanelEventData != null)
            {
                // The event keeps message.Info.Id, so consumers tell the listed changes apart by
                // that id.
                onPanelEventData(new DGPPanelEventData(message.Info.Id)
                {
                    ReportedDateTime = ReportedTime,
                    DGPId = dgpId,
                });
            }
        }
    }
}
