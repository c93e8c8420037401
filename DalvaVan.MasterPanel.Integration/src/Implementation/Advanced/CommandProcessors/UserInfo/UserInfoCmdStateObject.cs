/*
 * Reads a return.UserInfo reply into an index, an id, a name, a language and a combined UserRights
 * value. Plain values come straight from named properties and the language comes through
 * PanelLanguageConverter. The rights are built by OR-ing in one flag for each true SESSM_
 * property. Any other reply id gives false, and exceptions are logged and rethrown.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.UserInfo
{
    public class UserInfoCmdStateObject : CommandStateObject
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ReturnUserMsg = "return.UserInfo";

        public int Index { get; private set; }
        public int UserId { get; private set; }
        public string UserName { get; private set; }
        public PanelLanguage UserLanguage { get; private set; }

        public UserRights UserRights { get; private set; }


        public override bool SetFromMessage(IMessage msg)
        {
            try
            {
                // A wrong id returns false without logging, unlike the other state objects here,
                // and leaves earlier values in place.
                if (msg.Info.Id != ReturnUserMsg)  {
                    return false;
                }

                // Properties are set in this order, so an exception partway through leaves the
                // earlier ones already overwritten.
                Index = GetProperty<int>(msg, PropertyNames.Index);
                UserId = GetProperty<int>(msg, PropertyNames.UserId);
                UserName = GetStringProperty(msg, PropertyNames.UserName);
                UserLanguage = PanelLanguageConverter.ToPanelLanguage(GetProperty<int>(msg, PropertyNames.UserLang));
                UserRights = BuildUserRightsFromMessage(msg);

                return true;
            }
            catch (Exception ex)  {
                _log.Error(ex, "Exception thrown attempting to set state object properties.");
                throw;
            }
        }

        /// <summary>
        /// Each right adds its flag or None. Example: if SESSM_UPLOAD and SESSM_LOGREAD are true
        /// and the rest are false, the result is Upload | LogView, value 33.
        /// </summary>
        private UserRights BuildUserRightsFromMessage(IMessage msg)  {
             return GetRight(msg, PropertyNames.CanUpload, UserRights.Upload)
                | GetRight(msg, PropertyNames.CanDownload, UserRights.Download) 
                | GetRight(msg, PropertyNames.CanControl, UserRights.Control) 
                | GetRight(msg, PropertyNames.CanMonitor, UserRights.Monitor) 
                | GetRight(msg, PropertyNames.CanReadLog, UserRights.LogView) 
                | GetRight(msg, PropertyNames.CanGetDiagnostics, UserRights.Diagnostics);
        }

        /// <summary>
        /// A false property yields None, which adds nothing to the OR.
        /// </summary>
        private UserRights GetRight(IMessage msg, string propName, UserRights toApply)  {
            if (!GetProperty<bool>(msg, propName))  {
                    return UserRights.None;
            }
            return toApply;
        }

        private static class PropertyNames
        {
            public static readonly string Index = "index";
            public static readonly string UserId = "userID";
            public static readonly string UserName = "userName";
            public static readonly string UserLang = "userLang";
            /// <summary>
            /// These SESSM_ names differ from the userAction_ names used at login, though both sets
            /// map onto the same UserRights flags.
            /// </summary>
            public static readonly string CanUpload = "SESSM_UPLOAD";
            public static readonly string CanDownload = "SESSM_DOWNLOAD";
            public static readonly string CanControl = "SESSM_CTRL";
            public static readonly string CanMonitor = "SESSM_MONITOR";
            public static readonly string CanGetDiagnostics = "SESSM_DIAG";
            public static readonly string CanReadLog = "SESSM_LOGREAD";
        }

    }
}
