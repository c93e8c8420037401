/*
 * Drives a Classic security panel over UDP: it opens the connection, runs arm, disarm, inhibit and
 * clock commands, and streams a full or partial configuration sync to subscribers. Each operation
 * builds a fresh command processor on the shared Panel and MessageFactory, fills its StateObject
 * with the ids or range it needs, calls Process, and then turns the filled state object into panel
 * data through a list builder. Start must run before any command, because
 * CreateCommsChannelAndPanel creates the Panel and registers the four listener fields that Stop
 * later removes. Panel events come in through the event listener and lead to fresh single-id info
 * and status queries before an update is fired. A lost connection is handed to the reconnection
 * processor, which delays the upstream disconnect notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace.Ats;
using Ace.Communication;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Area;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAllAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAreasUser;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Connect;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DateTime;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGP;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGPStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAllAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ExtraZoneStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ForceArmAllAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ForceArmAreas;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.InhibitZone;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Output;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.OutputStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RAS;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RASStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.UninhibitZone;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Words;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Area;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaUser;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaZone;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Output;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Panel;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Zone;
using DalvaVan.MasterPanel.Integration.Implementation.Listeners;
using DalvaVan.MasterPanel.Integration.Implementation.Reconnection;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic
{
    /// <summary>
    /// Classic-panel device built on the generic master panel base, with a UDP channel and an
    /// AtsClassicPanel as its transport and panel types.
    /// </summary>
    public class ClassicMasterPanelDevice :
        MasterPanelDevice<UdpCommunicationChannel, AtsClassicPanel>
    {
        /// <summary>
        /// Highest zone id read during a full sync; zones are read one at a time, from 1 up to this
        /// value.
        /// </summary>
        public const int MaxZone = 256;

        public const int ZoneChunkSize = 1;

        /// <summary>
        /// Chunk sizes of 1 mean one entity id per request.
        /// </summary>
        public const int RASChunkSize = 1;

        public const int DGPChunkSize = 1;

        public const int OutputChunkSize = 1;

        /// <summary>
        /// Outputs covered by one status request during a full sync; with MaxOutput 255 this gives
        /// four requests: 1-64, 65-128, 129-192 and 193-255.
        /// </summary>
        public const int OutputStatusChunkSize = 64;
        /// <summary>
        /// Highest area id; a full area sync loops 1..16 for info and requests status for the whole
        /// 1..16 range at once.
        /// </summary>
        public const int MaxArea = 16;

        public const int AreaChunkSize = 1;

        public const int MaxRAS = 16;
        /// <summary>
        /// DGP events with an id above this skip the info query in OnPanelStateChanged and carry
        /// only status.
        /// </summary>
        public const int MaxDGP = 15;
        public const int MaxOutput = 255;
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The four listener instances are created once in the constructor, attached to each new
        /// Panel in CreateCommsChannelAndPanel, and detached in Stop; RemoveListener needs these
        /// same instances, so they must not be replaced.
        /// </summary>
        private readonly DalvaVan.MasterPanel.Integration.Implementation.Listeners.ConnectionStateListener
            _connStateListener;

        private readonly DalvaVan.MasterPanel.Integration.Implementation.Listeners.ExceptionListener
            _exceptionListener;

        private readonly PanelEventListener _eventListener;

        private readonly DalvaVan.MasterPanel.Integration.Implementation.Listeners.CommsChannelListener
            _commsChannelListener;

        /// <summary>
        /// Built with this device in the constructor and passed to the area and zone info builders,
        /// so those lists can carry text resolved through the device.
        /// </summary>
        private readonly TextProvider.TextProvider _textProvider;

        /// <summary>
        /// Holds the reconnection timer that OnPanelConnectionStateChanged starts on Disconnected
        /// and stops on Connected, using the timeout given to the constructor.
        /// </summary>
        private readonly ReconnectionProcessor _reconProcessor;

        /// <summary>
        /// Reads one word record by asking for the range wordId..wordId and looking the id up in
        /// the returned dictionary. It returns an empty string both when the request fails and when
        /// the panel's reply lacks that id, so callers cannot tell a missing word from an empty
        /// one.
        /// </summary>
        public string GetWord(int wordId)
        {
            var cmdProcessor = new WordRecordCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = wordId,
                    Ending = wordId
                }
            };

            // A failed Process means the request could not be completed, so the dictionary is not
            // read at all.
            if (!cmdProcessor.Process())
            {
                _log.Warn($"Unable to send Word Record Request for word id {wordId}.");
                return string.Empty;
            }

            string word;
            // The reply is keyed by word id; a successful request can still leave out the
            // requested id.
            if (!cmdProcessor.StateObject.WordDictionary.TryGetValue(wordId, out word))
            {
                _log.Info($"Unable to retrieve word id {wordId} from panel.");
                return string.Empty;
            }

            return word;
        }

        /// <summary>
        /// Sends the user-level arm command for the given areas and returns whether Process
        /// succeeded; the ids are passed to the state object unchanged, with no range check here.
        /// </summary>
        private bool IssueArmAreasUser(IEnumerable<int> areaIds)
        {
            var cmdProcessor = new ArmAreasUserCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    AreaIds = areaIds
                }
            };

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Arm Areas Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Backs ArmAreas: the area ids go straight into the command state, and a failed Process is
        /// logged and reported as false.
        /// </summary>
        private bool IssueArmAreasCommand(IEnumerable<int> areaIds)
        {
            var cmdProcessor = new ArmAreasCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    AreaIds = areaIds
                }
            };

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Arm Areas Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Arms every area with one command that takes no ids; backs ArmAllAreas.
        /// </summary>
        private bool IssueArmAllAreasCommand()
        {
            var cmdProcessor = new ArmAllAreasCmdProcessor(Panel, MessageFactory);

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Arm All Areas Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as the other arm commands but returns the Process result directly, logging
        /// only on failure.
        /// </summary>
        private bool IssueForceArmAreasCommand(IEnumerable<int> areaIds)
        {
            var cmdProcessor = new ForceArmAreasCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    AreaIds = areaIds
                }
            };

            var success = cmdProcessor.Process();
            if (!success)
            {
                _log.Warn("Unable to send Arm Areas Panel command.");
            }

            return success;
        }

        private bool IssueForceArmAllAreasCommand()
        {
            var cmdProcessor = new ForceArmAllAreasCmdProcessor(Panel, MessageFactory);

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Force Arm All Areas Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Backs DisarmAreas; the ids go to the state object as given, and a failed send is logged
        /// and gives false.
        /// </summary>
        private bool IssueDisarmAreasCommand(IEnumerable<int> areaIds)
        {
            var cmdProcessor = new DisarmAreasCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    AreaIds = areaIds
                }
            };

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Disarm Areas Panel command.");
                return false;
            }

            return true;
        }

        private bool IssueDisarmAllAreasCommand()
        {
            var cmdProcessor = new DisarmAllAreasCmdProcessor(Panel, MessageFactory);

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Disarm All Areas Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns an incoming panel event into an updated-entity notification. For each category it
        /// casts the event to its concrete type, synchronously queries the panel again for the
        /// affected entity's current info and status by id, and fires the combined result. Any of
        /// those lookups may return null when the request fails or the entity is absent, and the
        /// null goes into the update unchanged. Categories with no case here are ignored.
        /// </summary>
        private void OnPanelStateChanged(IPanelEventData data)
        {
            switch (data.Category)
            {
                case StateChangeCategory.Area:
                    // The cast relies on Category matching the concrete event type; a mismatched
                    // pair throws InvalidCastException.
                    var areaEventData = (AreaPanelEventData) data;
                    var areaInfoPanelData = GetAreaInfo(areaEventData.AreaId);
                    var areaStatusPanelData = GetAreaStatus(areaEventData.AreaId);

                    FirePanelEntityUpdated(new AreaUpdatedPanelEntity(areaEventData, areaInfoPanelData,
                        areaStatusPanelData));
                    break;
                case StateChangeCategory.AreaUser:
                    var areaUserEventData = (AreaUserPanelEventData) data;
                    var areaUserInfoPanelData = GetAreaInfo(areaUserEventData.AreaId);
                    var areaUserStatusPanelData = GetAreaStatus(areaUserEventData.AreaId);

                    FirePanelEntityUpdated(new AreaUserUpdatedPanelEntity(areaUserEventData, areaUserInfoPanelData,
                        areaUserStatusPanelData));
                    break;
                // An area-zone event touches two entities, so both the area and the zone are
                // queried, four round trips in total.
                case StateChangeCategory.AreaZone:
                    var areaZoneEventData = (AreaZonePanelEventData) data;
                    var areaZoneInfoPanelData = GetAreaInfo(areaZoneEventData.AreaId);
                    var areaZoneStatusPanelData = GetAreaStatus(areaZoneEventData.AreaId);
                    var zoneInfoPanelData = GetZoneInfo(areaZoneEventData.ZoneId);
                    var zoneStatusPanelData = GetZoneStatus(areaZoneEventData.ZoneId);

                    FirePanelEntityUpdated(new AreaZoneUpdatedPanelEntity(areaZoneEventData, areaZoneInfoPanelData,
                        areaZoneStatusPanelData,
                        zoneInfoPanelData, zoneStatusPanelData));
                    break;
                case StateChangeCategory.DGP:
                    var dgpEventData = (DGPPanelEventData) data;
                    // Ids up to MaxDGP (15) get the full info-plus-status lookup; for example
                    // DGPId 20 logs a warning and sends an update with null info and only the
                    // status queried.
                    if (dgpEventData.DGPId <= MaxDGP)
                    {
                        var dgpInfoPanelData = GetDGPInfo(dgpEventData.DGPId);
                        var dgpStatusPanelData = GetDGPStatus(dgpEventData.DGPId);

                        FirePanelEntityUpdated(new DGPUpdatedPanelEntity(dgpEventData, dgpInfoPanelData,
                            dgpStatusPanelData));
                    }
                    else
                    {
                        _log.Warn($"Received DGP Panel Event data for Panel DgpID {dgpEventData.DGPId}");
                        var dgpStatusPanelData = GetDGPStatus(dgpEventData.DGPId);
                        FirePanelEntityUpdated(new DGPUpdatedPanelEntity(dgpEventData, null, dgpStatusPanelData));
                    }

                    break;
                case StateChangeCategory.Output:
                    var outputEventData = (OutputPanelEventData) data;
                    var outputInfoPanelData = GetOutputInfo(outputEventData.OutputId);
                    var outputStatusPanelData = GetOutputStatus(outputEventData.OutputId);

                    FirePanelEntityUpdated(new OutputUpdatedPanelEntity(outputEventData, outputInfoPanelData,
                        outputStatusPanelData));
                    break;
                // System events carry everything needed, so no panel query is made.
                case StateChangeCategory.Panel:
                    var systemPanelEventData = (SystemPanelEventData) data;
                    FirePanelEntityUpdated(new SystemUpdatedPanelEntity(systemPanelEventData));
                    break;
                case StateChangeCategory.RAS:
                    var rasEventData = (RASPanelEventData) data;
                    var rasInfoPanelData = GetRASInfo(rasEventData.RASId);
                    var rasStatusPanelData = GetRASStatus(rasEventData.RASId);

                    FirePanelEntityUpdated(new RASUpdatedPanelEntity(rasEventData, rasInfoPanelData,
                        rasStatusPanelData));
                    break;
                case StateChangeCategory.Zone:
                    var zoneEventData = (ZonePanelEventData) data;
                    var zoneInfoPanelData1 = GetZoneInfo(zoneEventData.ZoneId);
                    var zoneStatusPanelData1 = GetZoneStatus(zoneEventData.ZoneId);

                    FirePanelEntityUpdated(new ZoneUpdatedPanelEntity(zoneEventData, zoneInfoPanelData1,
                        zoneStatusPanelData1));
                    break;
            }
        }

        /// <summary>
        /// Reads one area's configuration by asking for the range areaId..areaId and taking the
        /// first built entry. Returns null when the request fails or the panel reports the area as
        /// not present. First throws if the builder returns an empty list.
        /// </summary>
        private AreaInfoPanelData GetAreaInfo(int areaId)
        {
            var areaCmdProcessor = new AreaRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = areaId,
                    Ending = areaId
                }
            };


            if (areaCmdProcessor.Process())
            {
                var listPanelData =
                    AreaListPanelDataBuilder.Build(areaCmdProcessor.StateObject, _textProvider).ListPanelData;
                
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-area status lookup for OnPanelStateChanged; null on request failure or when the
        /// entry is marked not present.
        /// </summary>
        private AreaStatusPanelData GetAreaStatus(int areaId)
        {
            var areaStatusCmdProcessor = new AreaStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = areaId,
                    Ending = areaId
                }
            };
            
            if (areaStatusCmdProcessor.Process())
            {
                var listPanelData =
                    AreaStatusListPanelDataBuilder.Build(areaStatusCmdProcessor.StateObject).ListPanelData;

                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-zone info lookup using the same one-id range; the text provider is passed so
        /// names can be filled in.
        /// </summary>
        private ZoneInfoPanelData GetZoneInfo(int zoneId)
        {
            var cmdProcessor = new ZoneInfoCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = zoneId,
                    Ending = zoneId
                }
            };

            if (cmdProcessor.Process())
            {
                var listPanelData =
                    ZoneInfoListPanelDataBuilder.Build(cmdProcessor.StateObject, _textProvider).ListPanelData;

                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-zone status needs two requests over the same one-zone range: the main status and
        /// the extra status. The extra request is passed as a delegate to the main request's
        /// Process, and the builder merges both state objects into one status entry.
        /// </summary>
        private ZoneStatusPanelData GetZoneStatus(int zoneId)
        {
            var cmdProcessor = new ZoneStatusCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = zoneId,
                    Ending = zoneId
                }
            };

            var extraStatusCmd = new ExtraZoneStatusCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = zoneId,
                    Ending = zoneId
                }
            };

            if (cmdProcessor.Process(() => extraStatusCmd.Process()))
            {
                var listPanelData =
                    ZoneStatusListPanelDataBuilder.Build(cmdProcessor.StateObject, extraStatusCmd.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-DGP info lookup with a different rule for absent entries: a not-present DGP is
        /// dropped (null) only when its Poll flag is set; a not-present DGP with Poll clear is
        /// still returned.
        /// </summary>
        private DGPInfoPanelData GetDGPInfo(int dgpId)
        {
            var dgpRequestCmdProcessor = new DGPRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = dgpId,
                    Ending = dgpId
                }
            };

            if (dgpRequestCmdProcessor.Process())
            {
                var listPanelData =
                    DGPInfoListPanelDataBuilder.Build(dgpRequestCmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    if (result.Poll)
                    {
                        return null;
                    }

                    return result;
                }

                return result;
            }

            return null;
        }

        private DGPStatusPanelData GetDGPStatus(int dgpId)
        {
            var cmdProcessor = new DGPStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = dgpId,
                    Ending = dgpId
                }
            };

            if (cmdProcessor.Process())
            {
                var listPanelData =
                    DGPStatusListPanelDataBuilder.Build(cmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-RAS info lookup; like GetDGPInfo, a not-present entry becomes null only when
        /// PolledSetting is true, otherwise it is returned.
        /// </summary>
        private RASInfoPanelData GetRASInfo(int rasId)
        {
            var rasRequestCmdProcessor = new RASRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = rasId,
                    Ending = rasId
                }
            };
            
            if (rasRequestCmdProcessor.Process())
            {
                var listPanelData =
                    RASInfoListPanelDataBuilder.Build(rasRequestCmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();

                if (!result.IsPresent)
                {
                    if (result.PolledSetting)
                    {
                        return null;
                    }

                    return result;

                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-RAS status lookup; null on request failure or when the entry is not present.
        /// </summary>
        private RASStatusPanelData GetRASStatus(int rasId)
        {
            var rasStatusRequestCmdProcessor = new RASStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = rasId,
                    Ending = rasId
                }
            };
            
            if (rasStatusRequestCmdProcessor.Process())
            {
                var listPanelData =
                    RASStatusListPanelDataBuilder.Build(rasStatusRequestCmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-output info lookup; null on request failure or when the output is not present.
        /// </summary>
        private OutputInfoPanelData GetOutputInfo(int outputId)
        {
            var outputRequestCmdProcessor = new OutputRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = outputId,
                    Ending = outputId
                }
            };

            
            if (outputRequestCmdProcessor.Process())
            {
                var listPanelData =
                    OutputInfoListPanelDataBuilder.Build(outputRequestCmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Single-output status lookup; null on request failure or when the entry is marked not
        /// present.
        /// </summary>
        private OutputStatusPanelData GetOutputStatus(int outputId)
        {
            var outputStatusRequestCmdProcessor = new OutputStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = outputId,
                    Ending = outputId
                }
            };
            
            if (outputStatusRequestCmdProcessor.Process())
            {
                var listPanelData =
                    OutputStatusListPanelDataBuilder.Build(outputStatusRequestCmdProcessor.StateObject).ListPanelData;
                var result = listPanelData.First();
                if (!result.IsPresent)
                {
                    return null;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Sends area info to sync subscribers one area per request. With no argument it walks ids
        /// 1..MaxArea; with an id, start and end are both that id, so the loop runs once. The first
        /// failed request fires an error item and stops the loop, and the method returns the result
        /// of the last request made.
        /// </summary>
        private bool RetrieveAreaInformation(int? requiredAreaId = null)
        {
            var result = false;

            for (var i = requiredAreaId ?? 1; i <= (requiredAreaId ?? MaxArea); i++)
            {
                var cmdProcessor = new AreaRequestCmdProcessor(Panel, MessageFactory)
                {
                    StateObject =
                    {
                        Starting = i,
                        Ending = i
                    }
                };
                // Checked before each request, so a cancelled sync stops between areas by throwing
                // rather than by returning false.
                ThrowIfSyncCancelled();
                result = cmdProcessor.Process();
                if (result)
                {
                    // Each successful single-area reply is sent as its own list item, so
                    // subscribers get up to 16 area lists in a full sync.
                    FireOnSyncDataEvent(AreaListPanelDataBuilder.Build(cmdProcessor.StateObject, _textProvider));
                }
                else
                {
                    // The error item goes through the same sync stream as the data, so subscribers
                    // learn of the failure in order before the completion signal.
                    FireOnSyncDataEvent(new ErrorPanelData
                    {
                        ErrorType = typeof(object),
                        Message = "Unable to retrieve Area Panel Information."
                    });
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike area info, area status is fetched in one request over the whole range: 1..MaxArea
        /// when no id is given, or id..id for a single area.
        /// </summary>
        private bool RetrieveAreaStatusInformation(int? requiredAreaId = null)
        {
            var cmdProcessor = new AreaStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = requiredAreaId ?? 1,
                    Ending = requiredAreaId ?? MaxArea
                }
            };
            ThrowIfSyncCancelled();
            var result = cmdProcessor.Process();
            if (result)
            {
                FireOnSyncDataEvent(AreaStatusListPanelDataBuilder.Build(cmdProcessor.StateObject));
                return true;
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve Area Status Information."
            });
            return false;
        }

        /// <summary>
        /// Full zone sync: each zone 1..MaxZone is queried for info, and status is requested only
        /// for ids the info reply marks present, so absent zones cost one request instead of three.
        /// It returns true whatever happens to the individual requests, so zone failures appear
        /// only as error items in the sync stream.
        /// </summary>
        private bool RetrieveZoneAndStatusInformation()
        {
            for (var i = 1; i <= MaxZone; i++)
            {
                var zoneIds = RetrieveZoneInformation(startZone: i, endZone: i);
                foreach (var zoneId in zoneIds)
                {
                    RetrieveZoneStatusInformation(startZone: zoneId, endZone: zoneId);
                }
            }

            return true;
        }
        /// <summary>
        /// Single-zone version used by StartSyncZone; status follows only if the info reply marks
        /// the zone present, and the result is always true.
        /// </summary>
        private bool RetrieveZoneAndStatusInformation(int zoneId)
        {
            var zoneIds = RetrieveZoneInformation(startZone: zoneId, endZone: zoneId);
            foreach (var id in zoneIds)
            {
                RetrieveZoneStatusInformation(startZone: id, endZone: id);
            }

            return true;
        }

        /// <summary>
        /// Sends one zone info list for the range to subscribers and returns the ids marked
        /// present, which the callers use to decide which status requests to send. On failure it
        /// fires an error item and returns an empty array, so no status request follows.
        /// </summary>
        private IEnumerable<int> RetrieveZoneInformation(int startZone, int endZone)
        {
            var cmdProcessor = new ZoneInfoCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startZone,
                    Ending = endZone
                }
            };
            ThrowIfSyncCancelled();
            if (cmdProcessor.Process())
            {
                var listPanelData = ZoneInfoListPanelDataBuilder.Build(cmdProcessor.StateObject, _textProvider);
                FireOnSyncDataEvent(listPanelData);
                // ToArray materialises the ids now, so the list is not re-evaluated when the
                // caller iterates.
                return listPanelData.ListPanelData.Where(z => z.IsPresent).Select(z => z.Id).ToArray();
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(ZoneStatusListPanelData),
                Message = "Unable to retrieve Zone Panel Information."
            });
            return new int[0];
        }

        /// <summary>
        /// Range zone status with the extra-status request chained in, as in GetZoneStatus; success
        /// sends the merged list, failure sends an error item and gives false.
        /// </summary>
        private bool RetrieveZoneStatusInformation(int startZone, int endZone)
        {
            var cmdProcessor = new ZoneStatusCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startZone,
                    Ending = endZone
                }
            };

            var extraStatusCmd = new ExtraZoneStatusCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startZone,
                    Ending = endZone
                }
            };

            ThrowIfSyncCancelled();
            var result = cmdProcessor.Process(() => extraStatusCmd.Process());

            if (result)
            {
                FireOnSyncDataEvent(ZoneStatusListPanelDataBuilder.Build(cmdProcessor.StateObject, extraStatusCmd.StateObject));
                return true;
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(ZoneStatusListPanelData),
                Message = "Unable to retrieve Zone Panel Information."
            });
            return false;
        }

        /// <summary>
        /// Reads RAS info one id at a time for 1..MaxRAS, then all RAS status in a single 1..MaxRAS
        /// request. Return values of the inner calls are ignored, so this stage always reports true
        /// and failures show only as error items.
        /// </summary>
        private bool RetrieveRASAndStatusInformation()
        {
            for (var i = 1; i <= MaxRAS; i++)
            {
                RetrieveRASInformation(startRAS: i, endRAS: i);
            }

            RetrieveRASStatusInformation(1, MaxRAS);

            return true;
        }

        /// <summary>
        /// Reads DGP info one id at a time for 1..MaxDGP, then status in one range request from 1
        /// to MaxArea. Like the RAS stage it always returns true.
        /// </summary>
        private bool RetrieveDGPAndStatusInformation()
        {
            for (var i = 1; i <= MaxDGP; i++)
            {
                RetrieveDGPInformation(startDGP: i, endDGP: i);
            }

            RetrieveDGPStatusInformation(startDGP: 1, endDGP: MaxArea);

            return true;
        }

        /// <summary>
        /// Output info is read one id per request (i to i + OutputChunkSize - 1, i.e. i..i), while
        /// status is read in blocks of OutputStatusChunkSize, with Math.Min clamping the final
        /// block to MaxOutput. Always returns true.
        /// </summary>
        private bool RetrieveOutputAndStatusInformation()
        {
            for (var i = 1; i <= MaxOutput; i++)
            {
                RetrieveOutputInformation(i, i + OutputChunkSize - 1);
            }

            for (var i = 1; i <= MaxOutput; i += OutputStatusChunkSize)
            {
                var end = System.Math.Min(MaxOutput, i + OutputStatusChunkSize - 1);
                RetrieveOutputStatusInformation(start: i, end: end);
            }

            return true;
        }

        /// <summary>
        /// Sends one RAS info list to subscribers and returns the ids marked present; on failure it
        /// sends an error item and returns an empty array. RetrieveRASAndStatusInformation does not
        /// use the returned ids.
        /// </summary>
        private IEnumerable<int> RetrieveRASInformation(int startRAS, int endRAS)
        {
            var rasRequestCmdProcessor = new RASRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startRAS,
                    Ending = endRAS
                }
            };
            ThrowIfSyncCancelled();
            if (rasRequestCmdProcessor.Process())
            {
                var listPanelData = RASInfoListPanelDataBuilder.Build(rasRequestCmdProcessor.StateObject);
                FireOnSyncDataEvent(listPanelData);
                return listPanelData.ListPanelData.Where(r => r.IsPresent).Select(r => r.Id).ToArray();
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve RAS panel information."
            });
            return new int[0];
        }

        /// <summary>
        /// Sends RAS status for the whole range as one list; false and an error item on failure.
        /// </summary>
        private bool RetrieveRASStatusInformation(int startRAS, int endRAS)
        {
            var rasStatusRequestCmdProcessor = new RASStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startRAS,
                    Ending = endRAS
                }
            };
            ThrowIfSyncCancelled();
            var result = rasStatusRequestCmdProcessor.Process();
            if (result)
            {
                FireOnSyncDataEvent(RASStatusListPanelDataBuilder.Build(rasStatusRequestCmdProcessor.StateObject));
                return true;
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve RAS status information."
            });
            return false;
        }

        /// <summary>
        /// Sends DGP info for the range and returns present ids, or an empty array after an error
        /// item. Unlike the other retrieve methods, it makes no cancellation check before its
        /// request.
        /// </summary>
        private IEnumerable<int> RetrieveDGPInformation(int startDGP, int endDGP)
        {
            var dgpRequestCmdProcessor = new DGPRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startDGP,
                    Ending = endDGP
                }
            };

            if (dgpRequestCmdProcessor.Process())
            {
                var listPanelData = DGPInfoListPanelDataBuilder.Build(dgpRequestCmdProcessor.StateObject);
                FireOnSyncDataEvent(listPanelData);
                return listPanelData.ListPanelData.Where(d => d.IsPresent).Select(d => d.Id).ToArray();
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve DGP status information."
            });
            return new int[0];
        }

        /// <summary>
        /// Sends DGP status for the range as one list; false plus an error item when the request
        /// fails.
        /// </summary>
        private bool RetrieveDGPStatusInformation(int startDGP, int endDGP)
        {
            var dgpStatusRequestCmdProcessor = new DGPStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startDGP,
                    Ending = endDGP
                }
            };

            ThrowIfSyncCancelled();
            var result = dgpStatusRequestCmdProcessor.Process();
            if (result)
            {
                FireOnSyncDataEvent(DGPStatusListPanelDataBuilder.Build(dgpStatusRequestCmdProcessor.StateObject));
                return true;
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve DGP status information."
            });
            return false;
        }

        /// <summary>
        /// Sends output info for the range and returns the present ids; the caller ignores the ids,
        /// so every output gets a status request regardless.
        /// </summary>
        private IEnumerable<int> RetrieveOutputInformation(int startOutput, int endOutput)
        {
            var outputRequestCmdProcessor = new OutputRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = startOutput,
                    Ending = endOutput
                }
            };
            ThrowIfSyncCancelled();
            if (outputRequestCmdProcessor.Process())
            {
                var listPanelData = OutputInfoListPanelDataBuilder.Build(outputRequestCmdProcessor.StateObject);
                FireOnSyncDataEvent(listPanelData);
                return listPanelData.ListPanelData.Where(d => d.IsPresent).Select(d => d.Id).ToArray();
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve outputs information."
            });
            return new int[0];
        }

        /// <summary>
        /// Sends output status for one block, such as 65..128; on failure it emits an error item
        /// and returns false, and the caller moves on to the next block.
        /// </summary>
        private bool RetrieveOutputStatusInformation(int start, int end)
        {
            var outputStatusRequestCmdProcessor = new OutputStatusRequestCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    Starting = start,
                    Ending = end
                }
            };
            ThrowIfSyncCancelled();
            var result = outputStatusRequestCmdProcessor.Process();
            if (result)
            {
                FireOnSyncDataEvent(OutputStatusListPanelDataBuilder.Build(outputStatusRequestCmdProcessor.StateObject));
                return true;
            }

            FireOnSyncDataEvent(new ErrorPanelData
            {
                ErrorType = typeof(object),
                Message = "Unable to retrieve Output status information."
            });
            return false;
        }


        /// <summary>
        /// Passes the base's cancellation token along with the result, so subscribers can tell a
        /// cancelled sync from one that ran to the end.
        /// </summary>
        private void SignalSyncCompletion(bool successful)
        {
            FireOnSyncDataEvent(new SyncCompletePanelData(successful, _syncCancelToken));
        }

        /// <summary>
        /// Marks the start of a sync so subscribers can reset before data arrives; every sync task
        /// sends this first.
        /// </summary>
        private void SignalSyncStart()
        {
            FireOnSyncDataEvent(new SyncStartPanelData());
        }
        protected override ILogger Log => _log;

        /// <summary>
        /// Applies the configured ping settings and turns off panel polling; it runs on every
        /// Connected transition, so each reconnect gets the same settings again. Failures are
        /// logged and rethrown to the caller.
        /// </summary>
        protected override void SetPollingBehaviour()
        {
            try
            {
                Log.Info("Setting Polling Behaviour.");
                Panel.PingSettings = PingSettings.ToPanelPingSettings();
                Panel.Polling = ClassicPollingMode.None;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occurred setting polling behaviour");
                throw;
            }
        }

        /// <summary>
        /// Connected: polling settings are applied first, then the reconnection timer stops, then
        /// the base raises the change. Disconnected: nothing goes upstream right away; the base
        /// call is handed to the reconnection processor as a callback. Other statuses are only
        /// logged.
        /// </summary>
        protected virtual void OnPanelConnectionStateChanged(ConnectionStatus newStatus)
        {
            Log.Info($"PanelConnectionStateChanged event received. Device: {CommSettings} NewStatus {newStatus}");

            switch (newStatus)
            {
                case ConnectionStatus.Connected:
                    SetPollingBehaviour();
                    _reconProcessor.StopReconnectionTimer();
                    base.OnPanelConnectionStateChanged(newStatus);
                    break;
                case ConnectionStatus.Disconnected:
                    _reconProcessor.StartReconnectionTimer(() =>
                        base.OnPanelConnectionStateChanged(ConnectionStatus.Disconnected));
                    break;
            }
        }

        /// <summary>
        /// Base start must succeed first; the channel and panel are then created and the
        /// open-connection command is sent with the configured password. The result of that command
        /// is returned, while any exception, including one from channel or panel creation, is
        /// logged and gives false.
        /// </summary>
        public override bool Start()
        {
            try
            {
                if (base.Start())
                {
                    CreateCommsChannelAndPanel();

                    // The password comes from CommSettings and is only copied into the command
                    // state.
                    var cmdProcessor = new OpenConnectionCmdProcessor(Panel, MessageFactory)
                    {
                        StateObject =
                        {
                            Password = CommSettings.Password
                        }
                    };

                    var success = cmdProcessor.Process();

                    if (success)
                    {
                        Log.Info($"Successfully opened connection to panel {CommSettings}");
                    }
                    else
                    {
                        Log.Warn($"Failed to open connection to panel {CommSettings}");
                    }

                    return success;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Exception occurred attempting to open comms channel {CommSettings} ");
            }

            return false;
        }

        /// <summary>
        /// Stops any running sync before tearing down, then detaches every listener from the panel
        /// and its channel before closing the panel, so no late events reach the handlers after
        /// Close. The connection listener is reset so it holds no state into the next Start.
        /// Returns true even when Start never ran and Panel is null.
        /// </summary>
        public override bool Stop()
        {
            if (Panel != null)
            {
                StopSync();
                Panel.RemoveListener(_connStateListener);
                Panel.RemoveListener(_exceptionListener);
                Panel.RemoveListener(_eventListener);

                Panel.Channel.RemoveListener(_commsChannelListener);
                Panel.Close();
                _connStateListener.Reset();
            }
            return true;
        }

        /// <summary>
        /// Sends a date/time command; a null time is passed on in the state object unchanged.
        /// Returns true without sending anything when no panel exists, and false only when a
        /// created command fails.
        /// </summary>
        public override bool SetDateTime(DateTime? time = null)
        {

            if (Panel != null)
            {
                var cmdProcessor = new DateTimeCmdProcessor(Panel, MessageFactory)
                {
                    StateObject = new DateTimeCmdStateObject
                    {
                        DateTime = time
                    }
                };

                if (!cmdProcessor.Process())
                {
                    _log.Warn("Unable to send Date Time command.");
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Runs the full sync as a task: area info, area status, zones, RAS, DGP, then outputs,
        /// each stage running only if the previous one returned true. Only the two area stages can
        /// return false, so an area failure skips everything after it. The finally block sends the
        /// completion signal even when a cancellation check throws, in which case it reports false.
        /// </summary>
        public override bool StartSync()
        {
            return StartSyncTask(() =>
            {
                var isSuccessful = false;
                try
                {
                    SignalSyncStart();
                    isSuccessful = RetrieveAreaInformation();
                    if (isSuccessful)
                    {
                        isSuccessful = RetrieveAreaStatusInformation();
                    }

                    if (isSuccessful)
                    {
                        isSuccessful = RetrieveZoneAndStatusInformation();
                    }

                    if (isSuccessful)
                    {
                        isSuccessful = RetrieveRASAndStatusInformation();
                    }

                    if (isSuccessful)
                    {
                        isSuccessful = RetrieveDGPAndStatusInformation();
                    }

                    if (isSuccessful)
                    {
                        isSuccessful = RetrieveOutputAndStatusInformation();
                    }
                }
                finally
                {
                    SignalSyncCompletion(isSuccessful);
                }
            });
        }

        /// <summary>
        /// The public arm, disarm and inhibit calls below forward straight to their Issue methods
        /// and return whether the command was sent.
        /// </summary>
        public override bool ArmAreas(IEnumerable<int> areas)
        {
            return IssueArmAreasCommand(areas);
        }

        public override bool ArmAllAreas()
        {
            return IssueArmAllAreasCommand();
        }

        public override bool ForceArmAreas(IEnumerable<int> areas)
        {
            return IssueForceArmAreasCommand(areas);
        }

        public override bool ForceArmAllAreas()
        {
            return IssueForceArmAllAreasCommand();
        }

        public override bool DisarmAreas(IEnumerable<int> areas)
        {
            return IssueDisarmAreasCommand(areas);
        }

        public override bool DisarmAllAreas()
        {
            return IssueDisarmAllAreasCommand();
        }

        public override bool InhibitZone(int zoneId)
        {
            return IssueInhibitZoneCommand(zoneId);
        }

        public override bool UninhibitZone(int zoneId)
        {
            return IssueUninhibitZoneCommand(zoneId);
        }

        /// <summary>
        /// Zone-only sync task; it still brackets the data with start and completion signals so
        /// subscribers handle it like a full sync.
        /// </summary>
        public override bool StartSyncZone(int zoneId)
        {
            return StartSyncTask(() =>
            {
                var isSuccessful = false;
                try
                {
                    SignalSyncStart();
                    isSuccessful = RetrieveZoneAndStatusInformation(zoneId);
                }
                finally
                {
                    SignalSyncCompletion(isSuccessful);
                }
            });
        }

        /// <summary>
        /// Area-only sync; the &amp;&amp; makes the status request run only after the info request
        /// succeeds.
        /// </summary>
        public override bool StartSyncArea(int areaId)
        {
            return StartSyncTask(() =>
            {
                var isSuccessful = false;
                try
                {
                    SignalSyncStart();
                    isSuccessful = RetrieveAreaInformation(areaId) && RetrieveAreaStatusInformation(areaId);
                }
                finally
                {
                    SignalSyncCompletion(isSuccessful);
                }
            });
        }

        /// <summary>
        /// Builds each listener around the matching handler and keeps them for the lifetime of the
        /// device. No channel or panel exists yet; those appear only in Start.
        /// reconnectTimeoutSeconds sets the reconnection processor's interval.
        /// </summary>
        public ClassicMasterPanelDevice(IMessageFactoryProvider msgFactoryProvider, int reconnectTimeoutSeconds)
            : base(msgFactoryProvider, "ats.classic.drv")
        {

            _connStateListener =
                new DalvaVan.MasterPanel.Integration.Implementation.Listeners.ConnectionStateListener(
                    OnPanelConnectionStateChanged);
            _exceptionListener =
                new DalvaVan.MasterPanel.Integration.Implementation.Listeners.ExceptionListener(
                    OnPanelExceptionReceived);
            _eventListener = new PanelEventListener(OnPanelStateChanged);
            _commsChannelListener =
                new DalvaVan.MasterPanel.Integration.Implementation.Listeners.CommsChannelListener(OnCommsChannelError);
            _textProvider = new TextProvider.TextProvider(this);
            _reconProcessor = new ReconnectionProcessor(this, TimeSpan.FromSeconds(reconnectTimeoutSeconds));

        }

        /// <summary>
        /// Creates a new UDP channel and panel on each call, passing the configured port for both
        /// port arguments of Open. The message factory is set on the panel before Open, and the
        /// connection listener gets CommSettings before it is registered, so its log output can
        /// name the device. Listeners are attached after Open.
        /// </summary>
        private void CreateCommsChannelAndPanel()
        {
            Log.Debug($"Creating Communication Channel and Panel device for Classic Panel at {CommSettings}");
            CommsChannel = new UdpCommunicationChannel();
            CommsChannel.Open(CommSettings.Address.ToString(), CommSettings.Port, CommSettings.Port);

            // The panel is addressed in sixteen-bit mode with the panel id from the settings.
            Panel = new AtsClassicPanel(ClassicAddressingMode.SixteenBit, CommSettings.PanelId)
            {
                EventMessageFactory = MessageFactory
            };

            Panel.Open(CommsChannel, true);
            _connStateListener.CommSettings = CommSettings;
            Panel.AddListener(_connStateListener);
            Panel.AddListener(_exceptionListener);
            Panel.AddListener(_eventListener);

            Panel.Channel.AddListener(_commsChannelListener);
        }

        /// <summary>
        /// Inhibits one zone by id; returns false and logs when Process fails.
        /// </summary>
        private bool IssueInhibitZoneCommand(int zoneId)
        {
            var cmdProcessor = new InhibitZoneCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    ZoneId = zoneId
                }
            };

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Inhibit Zone Panel command.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uninhibits one zone by id; returns false and logs when Process fails.
        /// </summary>
        private bool IssueUninhibitZoneCommand(int zoneId)
        {
            var cmdProcessor = new UninhibitZoneCmdProcessor(Panel, MessageFactory)
            {
                StateObject =
                {
                    ZoneId = zoneId
                }
            };

            if (!cmdProcessor.Process())
            {
                _log.Warn("Unable to send Uninhibit Zone Panel command.");
                return false;
            }

            return true;
        }
    }
}
