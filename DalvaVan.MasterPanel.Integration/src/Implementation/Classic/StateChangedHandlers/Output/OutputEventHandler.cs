/*
 * Turns output-active and output-reset state changes into OutputPanelEventData with the output
 * number and reported time, then passes it to the callback if one is supplied. The base time-based
 * handling runs before the output property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Output;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.Output
{
    class OutputEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Both ids produce the same event type, and message.Info.Id records which one arrived.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                "change-of-state:output-reset", 
                                "change-of-state:output-active"        
                            });

        private const string Output = "output";

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            // Read at index 0; a failed read propagates before any event is built.
            int outputId = GetProperty<int>(message, Output, 0);
            Log.Info(String.Format("Retrieved Output {0} from incoming state change message", outputId));

            // The event object is built whether or not a callback exists, but it is delivered only
            // when one does.
            OutputPanelEventData outputPanelEventData = new OutputPanelEventData(message.Info.Id)
                                         {
                                             ReportedDateTime = ReportedTime,
                                             OutputId = outputId
                                         };

            if (onPanelEventData != null)
            {
                onPanelEventData(outputPanelEventData);
            }
        }
    }
}
