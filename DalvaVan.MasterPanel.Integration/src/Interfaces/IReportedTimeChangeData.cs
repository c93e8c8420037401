/*
 * Carries a settable date and time reported for a change.
 */
using System;

namespace DalvaVan.MasterPanel.Integration.Interfaces {
    public interface IReportedTimeChangeData
    {
        DateTime ReportedDateTime { get; set; }
    }
}
