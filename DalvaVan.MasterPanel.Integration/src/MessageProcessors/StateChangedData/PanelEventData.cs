/*
 * Base data for panel events. Each records its message text and, as the received time, the UTC
 * time at which it was constructed; the reported-time variant adds a separately settable time.
 */
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using System;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData
{
    public abstract class ReportedTimePanelEventData : PanelEventData, IReportedTimeChangeData
    {
        /// <summary>
        /// This constructor leaves ReportedDateTime at default(DateTime) until it is assigned.
        /// </summary>
        protected ReportedTimePanelEventData(string msg) : base(msg) { }

        protected ReportedTimePanelEventData(string msg, DateTime reported) : base(msg)
        {
            ReportedDateTime = reported;
        }

        public DateTime ReportedDateTime { get; set; }
    }

    public abstract class PanelEventData : IPanelEventData
    {
        protected PanelEventData(string msg)
        {
            EventMessage = msg;
            ReceivedDateTime = DateTime.UtcNow;
        }

        public string EventMessage { get; }
        public abstract StateChangeCategory Category { get; }
        public DateTime ReceivedDateTime { get; }
    }
}
