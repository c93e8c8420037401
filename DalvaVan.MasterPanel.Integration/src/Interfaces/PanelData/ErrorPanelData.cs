/*
 * Panel data carrying an error's type and its message text.
 */
using System;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class ErrorPanelData : IPanelData
    {
        public Type ErrorType { get; set; }
        public string Message { get; set; }
    }
}
