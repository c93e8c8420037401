/*
 * Turns a dgp-fuse-fail state change into DGPPanelFuseFailEventData carrying the DGP number, the
 * fuse type and the reported time, and passes it to the callback when one is given. The base
 * time-based handling runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.DGP
{
    class DgpFuseFailEventHandler : TimeBasedEventHandler
    {
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                "change-of-state:dgp-fuse-fail"
                            });

        /// <summary>
        /// Property names, each read at index 0.
        /// </summary>
        private const string DGP = "dgp";
        private const string Fuse = "fuse";

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            int dgpId = GetProperty<int>(message, DGP, 0);
            // The fuse number is read as nullable. A null value becomes 0 before the cast to
            // DGPFuseType, so the event always has a fuse type, while the log line shows the raw
            // value, which is blank when null.
            int? fuseId = GetIntOrNullableProperty(message, Fuse, 0);

            Log.Info(String.Format("Retrieved DGP {0} and Fuse # {1} from incoming state change message", dgpId, fuseId));

            if (onPanelEventData != null)
            {
                onPanelEventData(new DGPPanelFuseFailEventData(message.Info.Id)
                {
                    ReportedDateTime = ReportedTime,
                    DGPId = dgpId,
                    FuseType = (DGPPanelFuseFailEventData.DGPFuseType) (fuseId ?? 0)
                });
            }
        }
    }
}
