/*
 * Language codes for panel users. UserInfoCmdStateObject gets one from the userLang integer
 * through PanelLanguageConverter. Unknown is 0, which is the default value.
 */
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors
{
    public enum PanelLanguage
    {
        Unknown = 0,
        ENGLISH_UK = 1,
        ENGLISH_EIRE = 2,
        GERMAN = 3,
        DANISH = 4,
        ITALIAN = 5,
        SPANISH = 6,
        FRENCH = 7,
        DUTCH = 8,
        NORWEGIAN_BOKMAL = 9,
        PORTUGUESE = 10,
        SWEDISH = 11,
        POLISH = 12,
        DUTCH_BELG = 13,
        FRENCH_BELG = 14,
        SLOVAK = 15,
        FINNISH = 16,
        CZECH = 17,
        TURKISH = 18,
        CATALAN = 19,
        HUNGARIAN = 20
    }
}
