using System;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors
{
    public static class PanelLanguageConverter
    {
        /// <summary>
        /// Converts the panel's language number to a <see cref="PanelLanguage"/>; numbers the panel doesn't define give Unknown.
        /// </summary>
        public static PanelLanguage ToPanelLanguage(int language)
        {
            return Enum.IsDefined(typeof(PanelLanguage), language) ? (PanelLanguage) language : PanelLanguage.Unknown;
        }
    }
}
