/*
 * Defines MasterClassic message 2: one TextMessage item, shown as-is by its default format string.
 */
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using System.Collections.Generic;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling
{
    public class MasterClassicTextFormatMessage : MasterClassicJournalFormatBase
    {
        public override int MessageId => 2;
        public override string FormatKey => "MasterClassicJournalFormatString_2";
        /// <summary>
        /// Doubled braces escape, so this evaluates to "{0}", the placeholder for the one tag
        /// below.
        /// </summary>
        public override string DefaultFormatString => string.Format("{{{0}}}", "0");
        public override FormatTagData[] MessageItemTags
        {
            get
            {
                return new List<FormatTagData>()
                {
                    new FormatTagData("TextMessage")
                }.ToArray();
            }
        }
    }
}
