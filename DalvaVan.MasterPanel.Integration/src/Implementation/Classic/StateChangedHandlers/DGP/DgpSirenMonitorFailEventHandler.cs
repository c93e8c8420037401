/*
 * Turns DGP siren monitor fail and restore state changes into DGPPanelSirenMonitorFailEventData
 * holding the DGP number, the siren type and the reported time, and passes it to the callback when
 * one is given. The base time-based handling runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.DGP
{
    class DgpSirenMonitorFailEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Fail and restore share one event type, and message.Info.Id tells them apart.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                "change-of-state:dgp-siren-monitor-fail",
                                "change-of-state:dgp-siren-monitor-restore"
                            });

        private const string Siren = "siren";
        private const string DGP = "dgp";

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEvent)
        {
            base.HandleStateChange(message, onPanelEvent);

            int dgpId = GetProperty<int>(message, DGP, 0);
            // A missing siren value is turned into 0 at once, so the log and the DGPSirenType cast
            // both see 0 rather than null.
            int sirenId = GetIntOrNullableProperty(message, Siren, 0) ?? 0;

            Log.Info(String.Format("Retrieved DGP {0} Siren # {1} from incoming state change message", dgpId, sirenId));

            if (onPanelEvent != null)
            {
                onPanelEvent(new DGPPanelSirenMonitorFailEventData(message.Info.Id)
                {
                    ReportedDateTime = ReportedTime,
                    DGPId = dgpId,
                    SirenType = (DGPPanelSirenMonitorFailEventData.DGPSirenType) sirenId
                });
            }
        }
    }
}
