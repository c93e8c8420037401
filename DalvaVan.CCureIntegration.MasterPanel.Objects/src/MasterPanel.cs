/*
 * Defines a persisted panel record that holds connection settings, communication and sync status,
 * and its placement in a hardware folder. The lifecycle overrides keep its related records
 * together: loading gathers action items and MasterPanelArea, MasterPanelZone, MasterPanelRAS,
 * MasterPanelDGP and MasterPanelOutput rows whose PanelId matches this ObjectID into the
 * container, and deleting gathers the same rows marked for deletion before the base delete runs.
 * Validate fills in a folder when none is set. The status methods turn a CommState into a matching
 * OnlineState, store both, and return a PropertyChanges list for the caller to pass on.
 * SetSyncStarted and SetSyncComplete add sync fields to that list, and only when the state
 * actually changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Shared;
using SoftwareHouse.CrossFire.Common.Objects;
using SoftwareHouse.NextGen.Common.SecurityObjects;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects
{
    [ClassDescription(typeof(MasterPanel), "DalvaVanMasterPanelObject")]
    [DefaultSelectionColumnsAttribute("Name,Description,Enabled,PanelType,IpAddress,Port,PollFreq,LastSyncTime,LastSyncSuccessful,OnlineState,CommunicationState", SelectedColumnsOnly = true)]
    [PersistentClass("MasterPanel", false)]
    [UserSelectable(UserSelectableParams.Always)]
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
    [GuidAttribute("E0042F96-7176-46E9-8F2A-3ADA9F1FD26E")]
    public class MasterPanel : BaseObject, SoftwareHouse.CrossFire.Common.Core.IHardwareObject, Interfaces.IMasterPanelObject
    {
        protected override void Validate()
        {
            // FolderID is read through the indexer so that a value that was never set shows as
            // null. A value of 0 or Int32.MinValue counts as set and is left alone.
            if (this["FolderID"] == null)
            {
                // The empty filter with no parameters asks for every hardware folder. Only the
                // first one returned is used.
                SoftwareHouse.CrossFire.Common.DataServiceLayer.IDataServiceCollection collection = ClientServerConnection.Instance.FindCollection(typeof(SoftwareHouse.CrossFire.Common.Objects.HardwareFolder), "", new object[0]) as IDataServiceCollection;
                // When no folder exists, FolderID stays unset and validation carries on with it
                // empty.
                if (collection.Count > 0)
                {
                    this["FolderID"] = collection[0]["ObjectID"];
                }
                collection.Dispose();
            }

            // The base validation runs after the default folder is chosen, so it checks the
            // filled-in value.
            base.Validate();
        }

        protected override void Initialize(bool loadContainer)
        {
            // A new object has no stored ObjectID or key yet, so the related-record queries are
            // skipped and only the base initialization runs.
            if (State != ObjectState.New)
            {
                if (loadContainer)
                {
                    // If either exception is thrown, the rest of the loads in this block are
                    // skipped. Whatever was already added stays in the container, and
                    // initialization still reaches base.Initialize.
                    try
                    {
                        // Action items are linked to this panel by SourceID, which is the first
                        // key value, and SourceType, which is the full class name. Each match is
                        // added to the container as it is.
                        using (var tmp = ClientServerConnection.Instance.FindCollection(typeof(SoftwareHouse.CrossFire.Common.Objects.ActionItem),
                            "SourceID = ? and SourceType = ?", new object[] { ObjectKey.Values[0], ObjectKey.ClassType.FullName }) as IDataServiceCollection)
                        {
                            if (tmp != null)
                            {
                                // Enumeration is told not to load each item's own container, so
                                // only the action items themselves are pulled in.
                                tmp.LoadContainerOnEnumeration = false;

                                foreach (IDataServiceObject t in tmp)
                                {
                                    Container.Add(t);
                                }
                            }
                        }

                        // Each child type is fetched by PanelId equal to this ObjectID. The order
                        // of these calls is only the order in which the groups are added to the
                        // container.
                        LoadIntoContainer<MasterPanelArea>("PanelId = ?", new object[] { ObjectID });
                        LoadIntoContainer<MasterPanelZone>("PanelId = ?", new object[] { ObjectID });
                        LoadIntoContainer<MasterPanelRAS>("PanelId = ?", new object[] { ObjectID });
                        LoadIntoContainer<MasterPanelDGP>("PanelId = ?", new object[] { ObjectID });
                        LoadIntoContainer<MasterPanelOutput>("PanelId = ?", new object[] { ObjectID });
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (DataServiceException)
                    {
                    }
                }
            }

            // This runs for every object, new or stored, whether or not the container was loaded.
            base.Initialize(loadContainer);
        }

        protected override void Delete()
        {
            // This uses the same SourceID and SourceType query as Initialize, so the action items
            // deleted here are the ones that were loaded there.
            IDataServiceCollection collection = SoftwareHouse.CrossFire.Common.ClientInterfaceLayer.ClientServerConnection.Instance.FindCollection(typeof(SoftwareHouse.CrossFire.Common.Objects.ActionItem),
                "SourceID = ? and SourceType = ?", new object[] { ObjectKey.Values[0], ObjectKey.ClassType.FullName }) as IDataServiceCollection;

            if (collection != null)
            {
                // Each action item is flagged and added to the container, so it is removed along
                // with the panel rather than on its own. This block has no try/catch, so a failing
                // query stops the delete.
                foreach (DataServiceObject actionItem in collection)
                {
                    actionItem.MarkForDeletion = true;
                    Container.Add(actionItem);
                }
                collection.Dispose();
            }

            // Passing true marks every child record with this PanelId for deletion. This has to
            // happen before base.Delete so the children are already in the container when it runs.
            LoadIntoContainer<MasterPanelArea>("PanelId = ?", new object[] { ObjectID }, true);
            LoadIntoContainer<MasterPanelZone>("PanelId = ?", new object[] { ObjectID }, true);
            LoadIntoContainer<MasterPanelRAS>("PanelId = ?", new object[] { ObjectID }, true);
            LoadIntoContainer<MasterPanelDGP>("PanelId = ?", new object[] { ObjectID }, true);
            LoadIntoContainer<MasterPanelOutput>("PanelId = ?", new object[] { ObjectID }, true);

            // The base delete comes last, after every related record is already queued in the
            // container.
            base.Delete();
        }

        /// <summary>
        /// Queries type T with the given filter and parameters, then adds each returned object to
        /// this object's container. The markForDeletion flag decides whether the objects are queued
        /// for removal or only loaded. If the result is not a DataServiceCollection, nothing is
        /// added.
        /// </summary>
        private void LoadIntoContainer<T>(string query, object[] parameters, bool markForDeletion = false) where T : BaseObject
        {
            using (var collection = SoftwareHouse.CrossFire.Common.ClientInterfaceLayer.ClientServerConnection.Instance.FindCollection(typeof(T), query, parameters) as DataServiceCollection)
            {
                if (collection != null)
                {
                    // Only when loading are the child containers left unloaded. When deleting, the
                    // collection's default enumeration behaviour is kept.
                    if (!markForDeletion)
                    {
                        collection.LoadContainerOnEnumeration = false;
                    }

                    foreach (DataServiceObject rasUser in collection)
                    {
                        // The flag is set on every object either way, so loading with false also
                        // clears any earlier deletion mark on that object.
                        rasUser.MarkForDeletion = markForDeletion;
                        Container.Add(rasUser);
                    }
                }
            }
        }

        public static readonly int PanelDGPId = 16;

        [PersistentProperty("CommunicationState", DbType.Int32, Nullable = true, IsIndex = false)]
        [UserSelectable(UserSelectableParams.ReadOnly | UserSelectableParams.Always)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox", QuickSearch = false)]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_CommState")]
        public virtual CommState CommunicationState
        {
            // A value that was never stored reads as CommState.Offline.
            get { return (CommState)GetIntPropertyVal("CommunicationState", (int)CommState.Offline); }
            set { SetIntPropertyVal("CommunicationState", (int)value); }
        }

        /// <summary>
        /// Returns null when commState already equals the stored state. In that case nothing is
        /// written, and callers should expect null. Otherwise it writes OnlineState first, then
        /// CommunicationState, and returns both new values keyed to this ObjectKey. For example,
        /// going from Offline to Synchronizing sets OnlineState to Online and returns
        /// CommunicationState=Synchronizing and OnlineState=Online.
        /// </summary>
        public DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers.PropertyChanges UpdateCommsAndOnlineStates(CommState commState)
        {
            if (this.CommunicationState != commState)
            {
                switch (commState)
                {
                    case CommState.Offline:
                    case CommState.Failed:
                    case CommState.Unknown:
                        this.OnlineState = DalvaVan.CCureIntegration.MasterPanel.Objects.OnlineState.Offline;
                        break;
                    case CommState.Normal:
                    case CommState.Synchronizing:
                        this.OnlineState = DalvaVan.CCureIntegration.MasterPanel.Objects.OnlineState.Online;
                        break;
                    // Any CommState value outside the five handled above throws, after the
                    // equality check has passed and before anything is written.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                this.CommunicationState = commState;

                // The tuples read the properties after they are assigned, so the list carries the
                // new values.
                return new Helpers.PropertyChanges(this.ObjectKey, new List<Tuple<string, object>>
                {
                    new Tuple<string, object>("CommunicationState", this.CommunicationState),
                    new Tuple<string, object>("OnlineState", this.OnlineState)
                });
            }

            return null;
        }
        
        /// <summary>
        /// Moves the panel to Synchronizing. It appends LastSyncTime as the current UTC time and
        /// LastSyncSuccessful as null to the change list. These two values are only reported in the
        /// list and are not written to this object's properties here. If the panel was already
        /// Synchronizing, the result is null and no sync time is reported.
        /// </summary>
        public DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers.PropertyChanges SetSyncStarted()
        {
            var result = this.UpdateCommsAndOnlineStates(CommState.Synchronizing);

            if (result != null)
            {
                result.PropertiesChanged.Add(new Tuple<string, object>("LastSyncTime", DateTime.UtcNow));
                // A null here means the outcome is not known yet. If it is stored, the
                // LastSyncSuccessful getter reads it as false.
                result.PropertiesChanged.Add(new Tuple<string, object>("LastSyncSuccessful", null));
            }

            return result;
        }

        /// <summary>
        /// Moves the panel back to Normal and reports the UTC completion time and the outcome. As
        /// with SetSyncStarted, a panel that is already Normal gets null back, so the successful
        /// flag is not reported for that call.
        /// </summary>
        public DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers.PropertyChanges SetSyncComplete(bool successful)
        {
            var result = this.UpdateCommsAndOnlineStates(CommState.Normal);

            if (result != null)
            {
                result.PropertiesChanged.Add(new Tuple<string, object>("LastSyncTime", DateTime.UtcNow));
                result.PropertiesChanged.Add(new Tuple<string, object>("LastSyncSuccessful", successful));
            }

            return result;
        }

        [UserSelectable(UserSelectableParams.Never)]
        [PersistentProperty("GUID", DbType.Guid, AutoGenerated = true, IsIndex = false)]
        public virtual System.Guid GUID
        {
            // Before a value is stored, this reads as Guid.Empty. The attribute marks the column
            // as generated by the store.
            get { return GetGuidPropertyVal("GUID", System.Guid.Empty); }
            set { SetGuidPropertyVal("GUID", value); }
        }

        [PersistentProperty("ObjectID", DbType.Int32, PrimaryKey = true, IsIndex = true, AutoGenerated = true)]
        [ControlIntegerRangeValidation(Int32.MinValue, Int32.MaxValue)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = false)]
        public virtual int ObjectID
        {
            // This is read-only and reads as Int32.MinValue until the store has given the object a
            // key. The child queries in Initialize and Delete filter on it.
            get { return GetIntPropertyVal("ObjectID", Int32.MinValue); }
        }

        [PersistentProperty("Name", DbType.String, IsIndex = false, Size = 100)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_Name")]
        public virtual string Name
        {
            // An unset name reads as null, not as an empty string.
            get { return GetStrPropertyVal("Name", null); }
            set { SetStrPropertyVal("Name", value); }
        }

        [PersistentProperty("Description", DbType.String, IsIndex = false, Size = 500, Nullable = true)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBoxMultiLine", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_Description")]
        public virtual string Description
        {
            get { return GetStrPropertyVal("Description", null); }
            set { SetStrPropertyVal("Description", value); }
        }

        [PersistentProperty("PanelType", DbType.Int32, Nullable = false, IsIndex = false, DefaultValue = 1)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_PanelType")]
        [Helpers.ChangeRequiresRestart]
        public virtual int PanelType
        {
            // The getter fallback of 1 matches the persistent DefaultValue, so an unset value and
            // a new row agree.
            get { return GetIntPropertyVal("PanelType", 1); }
            set { SetIntPropertyVal("PanelType", value); }
        }

        [PersistentProperty("Enabled", DbType.Boolean, Nullable = false, DefaultValue = false, IsIndex = false)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_Enabled")]
        [Helpers.ChangeRequiresRestart]
        public virtual bool Enabled
        {
            get { return GetBoolPropertyVal("Enabled", false); }
            set { SetBoolPropertyVal("Enabled", value); }
        }

        [PersistentProperty("IpAddress", System.Data.DbType.String, Nullable = false, IsIndex = false, Size = 50)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_IpAddress")]
        [Helpers.ChangeRequiresRestart]
        public virtual string IpAddress
        {
            get { return GetStrPropertyVal("IpAddress", null); }
            set { SetStrPropertyVal("IpAddress", value); }
        }

        [PersistentProperty("Port", DbType.Int32, IsIndex = false, Nullable = false, DefaultValue = 3001)]
        [ControlIntegerRangeValidation(int.MinValue, int.MaxValue)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_TransmitPort")]
        [Helpers.ChangeRequiresRestart]
        public virtual int Port
        {
            // An unset port reads as 3001, which matches the persistent default.
            get { return GetIntPropertyVal("Port", 3001); }
            set { SetIntPropertyVal("Port", value); }
        }

        [PersistentProperty("Password", DbType.String, Nullable = false, IsIndex = false, Size = 50)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_Password")]
        [Helpers.ChangeRequiresRestart]
        public virtual string Password
        {
            // An unset value reads as null, even though the column is declared non-nullable.
            get { return GetStrPropertyVal("Password", null); }
            set { SetStrPropertyVal("Password", value); }
        }

        [PersistentProperty("PanelId", DbType.Int32, Nullable = false, IsIndex = true, DefaultValue = 0)]
        [ControlIntegerRangeValidation(Int32.MinValue, Int32.MaxValue)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_PanelId")]
        [Helpers.ChangeRequiresRestart]
        public virtual int PanelId
        {
            // The getter falls back to 1, while the persistent DefaultValue is 0, so an unset
            // value reads differently from a freshly stored row.
            get { return GetIntPropertyVal("PanelId", 1); }
            set { SetIntPropertyVal("PanelId", value); }
        }

        [PersistentProperty("PollFreq", DbType.Int32, Nullable = false, IsIndex = false, DefaultValue = 10)]
        [ControlIntegerRangeValidation(Int32.MinValue, Int32.MaxValue)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_PollFreq")]
        [Helpers.ChangeRequiresRestart]
        public virtual int PollFreq
        {
            // An unset value reads as 10, which matches the persistent default.
            get { return GetIntPropertyVal("PollFreq", 10); }
            set { SetIntPropertyVal("PollFreq", value); }
        }

        [PersistentProperty("LastSyncTime", System.Data.DbType.DateTime, Nullable = true, IsIndex = false, DateTimeKind = DateTimeKind.Utc)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.DateTimePicker", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.ReadOnly)]
        [DynamicView(typeof(MasterPanel), DynamicViewColumnType.RealTime, DateTimeKind = DateTimeKind.Unspecified)]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_LastSyncTime")]
        public virtual DateTime LastSyncTime
        {
            // The column allows null but the property type does not, so a missing value reads as
            // the platform minimum date. It is stored as UTC.
            get { return GetDateTimePropertyVal("LastSyncTime", SoftwareHouse.CrossFire.Common.ObjectDefinitions.PlatformValues.MinDate); }
            set { SetDateTimePropertyVal("LastSyncTime", value); }
        }

        [PersistentProperty("LastSyncSuccessful", System.Data.DbType.Boolean, Nullable = true, IsIndex = false)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = true)]
        [UserSelectable(UserSelectableParams.Always)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_LastSyncSuccessful")]
        public virtual bool LastSyncSuccessful
        {
            // A stored null, as sent by SetSyncStarted, reads as false here. That cannot be told
            // apart from a failed sync.
            get { return GetBoolPropertyVal("LastSyncSuccessful", false); }
            set { SetBoolPropertyVal("LastSyncSuccessful", value); }
        }

        [PersistentProperty("OnlineState", DbType.Int32, Nullable = true, IsIndex = false)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.ReadOnly)]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_OnlineState")]
        public virtual OnlineState OnlineState
        {
            // A value that was never stored reads as Offline, the same fallback CommunicationState
            // uses.
            get { return (OnlineState)GetIntPropertyVal("OnlineState", (int)OnlineState.Offline); }
            set { SetIntPropertyVal("OnlineState", (int)value); }
        }

        [MonitorState]
        [PropertyCacheEnabled("Enabled,OnlineState,CommunicationState")]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_MonitorState")]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View)]
        public virtual MonitorState MonitorState
        {
            // This is worked out from CommunicationState each time and is never stored.
            // CommState.Unknown, and any value not listed, falls to MonitorState.Unknown instead
            // of throwing as UpdateCommsAndOnlineStates does.
            get
            {
                switch (this.CommunicationState)
                {
                    case CommState.Offline:
                        return MonitorState.Offline;
                    case CommState.Failed:
                        return MonitorState.Failed;
                    case CommState.Normal:
                        return MonitorState.Online;
                    case CommState.Synchronizing:
                        return MonitorState.Synchronizing;
                    default:
                        return MonitorState.Unknown;
                }
            }
        }

        [PersistentProperty("FolderID", DbType.Int32, IsIndex = false, Nullable = true)]
        [ControlIntegerRangeValidation(int.MinValue, int.MaxValue)]
        [UserSelectable(UserSelectableParams.Never)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_FolderId")]
        public virtual int FolderID
        {
            // An unset folder reads as Int32.MinValue. Validate tries to avoid that on save by
            // picking the first hardware folder.
            get { return GetIntPropertyVal("FolderID", Int32.MinValue); }
            set { SetIntPropertyVal("FolderID", value); }
        }

        [PersistentProperty("PartitionID", DbType.Int32, Nullable = true, IsIndex = false)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ObjectSelectionControl+SelectionParam", QuickSearch = false)]
        [UserSelectable(UserSelectableParams.ReadOnly)]
        [ToolTipText(typeof(MasterPanel), "ToolTip_Device_PartitionID")]
        [ControlIntegerRangeValidation(int.MinValue, int.MaxValue)]
        public virtual int PartitionID
        {
            // An unset partition reads as Int32.MinValue.
            get { return GetIntPropertyVal("PartitionID", Int32.MinValue); }
            set { SetIntPropertyVal("PartitionID", value); }
        }

        [UserSelectable(UserSelectableParams.Never)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.SelectionControl")]
        [PropertyCacheEnabled("FolderID")]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View)]
        public virtual SoftwareHouse.CrossFire.Common.Core.ObjectKey HardwareFolderObjectKey
        {
            // Any FolderID of zero or below, including the unset Int32.MinValue and -1, becomes
            // key value 0. For example, FolderID -1 gives a HardwareFolder key with value 0.
            get { return new SoftwareHouse.CrossFire.Common.Core.ObjectKey(typeof(SoftwareHouse.NextGen.Common.SecurityObjects.HardwareFolder), FolderID <= 0 ? 0 : FolderID); }
            set
            {
                // A null key, or a key with no Values, sets FolderID to 0. Otherwise the first key
                // value is cast to int, which throws if it is not a boxed int.
                if (value?.Values != null)
                {
                    FolderID = (int)value.Values[0];
                }
                else
                {
                    FolderID = 0;
                }
            }
        }

        [PropertyCacheEnabled("FolderID")]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View)]
        public virtual Type ParentObjectType
        {
            get
            {
                // Only FolderID of exactly -1 reports no parent type. An unset FolderID of
                // Int32.MinValue, or a 0, still reports HardwareFolder.
                if (this.FolderID == -1)
                    return null;
                return typeof(SoftwareHouse.NextGen.Common.SecurityObjects.HardwareFolder);
            }
            // The parent type follows only from FolderID, so assigned values are ignored.
            set { }
        }

        [PropertyCacheEnabled("FolderID")]
        [SoftwareHouse.CrossFire.Common.Core.NoAuditDetail(SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Add | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.Edit | SoftwareHouse.CrossFire.Common.Core.NoAuditDetailAttributeOptions.View)]
        public virtual int ParentObjectID
        {
            // Reads and writes pass straight through to FolderID, so changing ParentObjectID also
            // changes HardwareFolderObjectKey and ParentObjectType.
            get { return this.FolderID; }
            set { this.FolderID = value; }
        }
    }
}
