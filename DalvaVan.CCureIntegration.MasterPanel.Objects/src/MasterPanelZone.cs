/*
 * Models one alarm zone on a master panel as a persistent framework object. Every stored property
 * reads and writes a named value through the base class's typed get and set helpers, and each
 * getter passes its own fallback value. ZoneState, MasterPanelObjectKey, ParentObjectType and
 * ParentObjectID are computed from Disabled, LatchedStatus and PanelId instead of being stored.
 * Action items whose SourceID and SourceType match this zone are pulled into the object's
 * Container in two places: in Initialize when loadContainer is true, and in Delete, where they are
 * flagged first, so the related rows are handled together with the zone.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using SoftwareHouse.CrossFire.Common.Shared;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects
{
	/// <summary>
	/// A Zone is a device that when operated creates an alarm, for example a door contact device.  They are specifically created to be 
	/// part of a MasterPanel device.
	/// </summary>
	[DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
	[PersistentClass("MasterPanelZone", false)]
	[LookUpID(typeof(MasterPanel), "MasterPanelObjectKey", "PanelId", "ObjectID", "Name")]
	[ClassDescriptionAttribute(typeof(MasterPanelZone), "DalvaVanMasterPanelZoneObject")]
	[DefaultSelectionColumns("Name,MasterPanelObjectKey,ZoneId,ZoneType,CurrentStatus,LatchedStatus,SupervisionState,AlarmGroup,AssignedAreas,TestType,WalkTestExcluded,DisableInhibit,SoakTestSetting,UserWalkTest,AntiMaskSetting,PerimeterZone,TamperWhenArmed,AlarmReported,Disabled,Inhibited,SoakTest,Changed,AntiMask", SelectedColumnsOnly = true)]
	[UserSelectable(UserSelectableParams.NotSelectable)]
	[Guid("6BC10066-3CC0-4E15-AE94-E01B021D7656")]
	public class MasterPanelZone : BaseObject, IHardwareObject, IMasterPanelZoneObject, IHasMasterPanelObjectKey
	{
		public MasterPanelZone() : base()
		{ }

		/// <summary>
		/// No zone-specific checks are added; validation is left entirely to the base class.
		/// </summary>
		protected override void Validate()
		{
			base.Validate();
		}

		#region Property Overrides

		/// <summary>
		/// Action items are added to Container before base.Initialize runs, so the base step
		/// already sees them in the container.
		/// </summary>
		protected override void Initialize(bool loadContainer)
		{
			// A detached object skips the lookup and goes straight to base.Initialize.
			if (this.State != ObjectState.Detached)
			{
				if (loadContainer)
				{
					try
					{
						// The query matches action items on two values. SourceID is the first
						// value of this zone's ObjectKey, and SourceType is the full name of the
						// key's class type. For example, a zone with key value 42 finds action
						// items with SourceID 42 whose SourceType is this class's full name. The
						// 'as' cast gives null if FindCollection returns another type, and a using
						// block with a null resource simply disposes nothing.
						using (IDataServiceCollection dataServiceCollection = ClientServerConnection.Instance.FindCollection(
							typeof(ActionItem), "SourceID = ? and SourceType = ?", new object[] { this.ObjectKey.Values[0], this.ObjectKey.ClassType.FullName }) as IDataServiceCollection)
						{
							if (dataServiceCollection != null)
							{
								// This flag is set before the foreach because it controls how the
								// collection behaves while it is being enumerated.
								dataServiceCollection.LoadContainerOnEnumeration = false;
								// Each found item is added to Container as it is read, so with no
								// matches the container is left unchanged.
								foreach (var item in dataServiceCollection)
									this.Container.Add(item);
							}
						}
					}
					catch (ArgumentException)
					{
						//Ignore this error as it will only be raised when the MasterPanelZone object is being used on a Finder Client.
					}
					catch (DataServiceException)
					{
					}
				}
			}

			// This runs on every path, including the detached case, the loadContainer false case
			// and both caught exceptions.
			base.Initialize(loadContainer);
		}

		/// <summary>
		/// When deleting a Zone we need to ensure that any associated action items are flagged for deletion.
		/// </summary>
		protected override void Delete()
		{
			// The query is the same as the one in Initialize. Unlike Initialize, nothing is caught
			// here, so a failing lookup propagates and base.Delete is never reached.
			using (IDataServiceCollection zoneActions = ClientServerConnection.Instance.FindCollection(
				typeof(ActionItem), "SourceID = ? and SourceType = ?", new object[] { this.ObjectKey.Values[0], this.ObjectKey.ClassType.FullName }) as IDataServiceCollection)
			{
				if (zoneActions != null)
				{
					// The foreach casts each element to DataServiceObject, so an element of any
					// other type would throw InvalidCastException partway through the loop.
					foreach (DataServiceObject item in zoneActions)
					{
						// The flag is set before the item is added, so each item is already marked
						// when it enters the container.
						item.MarkForDeletion = true;
						// Items are added even if Initialize loaded them already; whether the
						// container accepts duplicates depends on Container.Add.
						this.Container.Add(item);
					}
				}
			}
			// The base deletion runs last, after every matching action item has been marked and
			// placed in Container.
			base.Delete();
		}

		#endregion

		#region Properties

		#region Internal DB Properties

		[PersistentProperty("ObjectID", System.Data.DbType.Int32, IsIndex = true, AutoGenerated = true, PrimaryKey = true)]
		[ControlIntegerRangeValidation(int.MinValue, int.MaxValue)]
		[UserInterfaceProperty(ControlType = SoftwareHouse.CrossFire.Common.Shared.ControlTypes.TextBox, QuickSearch = false)]
		public virtual int ObjectID
		{
			get
			{
				return GetIntPropertyVal("ObjectID", int.MinValue);
			}
		}

		[PersistentProperty("GUID", System.Data.DbType.Guid, IsIndex = false, AutoGenerated = true)]
		[UserSelectable(UserSelectableParams.Selectable)]
		public virtual Guid GUID
		{
			get { return GetGuidPropertyVal("GUID", Guid.Empty); }
			set { SetGuidPropertyVal("GUID", value); }
		}

		#endregion

		/// <summary>
		/// Free text of up to 500 characters; the column allows null.
		/// </summary>
		[PersistentProperty("Description", System.Data.DbType.String, Size = 500, IsIndex = false, Nullable = true)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_Description")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBoxMultiLine, QuickSearch = false)]
		public virtual string Description
		{
			get
			{
				return GetStrPropertyVal("Description");
			}
			set
			{
				SetStrPropertyVal("Description", value);
			}
		}

		/// <summary>
		/// This is the parent panel's ID and the single source for MasterPanelObjectKey,
		/// ParentObjectType and ParentObjectID.
		/// </summary>
		[PersistentProperty("PanelId", System.Data.DbType.Int32, IsIndex = true, Nullable = false, DefaultValue = 0)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_PanelId")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual int PanelId
        {
			get
			{
				// The getter falls back to 0, which matches the column's declared default.
				return GetIntPropertyVal("PanelId", 0);
			}
			set
			{
				SetIntPropertyVal("PanelId", value);
			}
		}

		/// <summary>
		/// The zone number is kept separately from the ObjectID primary key and falls back to 0.
		/// </summary>
		[PersistentProperty("ZoneId", System.Data.DbType.Int32, IsIndex = false, Nullable = false, DefaultValue = 0)]
		[ToolTipText(typeof(MasterPanelArea), "ToolTip_Zone_ZoneId")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual int ZoneId
		{
			get
			{
				return GetIntPropertyVal("ZoneId", 0);
			}
			set
			{
				SetIntPropertyVal("ZoneId", value);
			}
		}

		[PersistentProperty("Name", System.Data.DbType.String, Size = 100, IsIndex = false)]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_Name")]
		public virtual string Name
		{
			get
			{
				return GetStrPropertyVal("Name");
			}
			set
			{
				SetStrPropertyVal("Name", value);
			}
		}

		/// <summary>
		/// The zone type is stored as a raw int; this class gives it no meaning.
		/// </summary>
		[PersistentProperty("ZoneType", System.Data.DbType.Int32, IsIndex = false, Nullable = false, DefaultValue = 0)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_ZoneType")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual int ZoneType
		{
			get
			{
				return GetIntPropertyVal("ZoneType", 0);
			}
			set
			{
				SetIntPropertyVal("ZoneType", value);
			}
		}

		[PersistentProperty("AlarmGroup", System.Data.DbType.Int32, IsIndex = false, Nullable = false, DefaultValue = 0)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_AlarmGroup")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual int AlarmGroup
		{
			get
			{
				return GetIntPropertyVal("AlarmGroup", 0);
			}
			set
			{
				SetIntPropertyVal("AlarmGroup", value);
			}
		}

		/// <summary>
		/// The string may be up to 128 characters and may be null. It is stored as given, without
		/// parsing.
		/// </summary>
		[PersistentProperty("AssignedAreas", System.Data.DbType.String, Size = 128, IsIndex = false, Nullable = true)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_AssignedAreas")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual string AssignedAreas
		{
			get
			{
				return GetStrPropertyVal("AssignedAreas");
			}
			set
			{
				SetStrPropertyVal("AssignedAreas", value);
			}
		}

		/// <summary>
		/// The test type is a raw int with a fallback of 0.
		/// </summary>
		[PersistentProperty("TestType", System.Data.DbType.Int32, IsIndex = false, Nullable = true, DefaultValue = 0)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_TestType")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.TextBox, QuickSearch = true)]
		public virtual int TestType
		{
			get
			{
				return GetIntPropertyVal("TestType", 0);
			}
			set
			{
				SetIntPropertyVal("TestType", value);
			}
		}

		/// <summary>
		/// From here through AntiMask, every flag is a nullable boolean column that reads as false
		/// when no value is stored.
		/// </summary>
		[PersistentProperty("WalkTestExcluded", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_WalkTestExcluded")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool WalkTestExcluded
		{
			get
			{
				return GetBoolPropertyVal("WalkTestExcluded", false);
			}
			set
			{
				SetBoolPropertyVal("WalkTestExcluded", value);
			}
		}

		[PersistentProperty("DisableInhibit", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_DisableInhibit")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool DisableInhibit
		{
			get
			{
				return GetBoolPropertyVal("DisableInhibit", false);
			}
			set
			{
				SetBoolPropertyVal("DisableInhibit", value);
			}
		}

		[PersistentProperty("SoakTestSetting", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_SoakTestSetting")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool SoakTestSetting
		{
			get
			{
				return GetBoolPropertyVal("SoakTestSetting", false);
			}
			set
			{
				SetBoolPropertyVal("SoakTestSetting", value);
			}
		}

		[PersistentProperty("UserWalkTest", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_UserWalkTest")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool UserWalkTest
		{
			get
			{
				return GetBoolPropertyVal("UserWalkTest", false);
			}
			set
			{
				SetBoolPropertyVal("UserWalkTest", value);
			}
		}

		[PersistentProperty("AntiMaskSetting", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_AntiMaskSetting")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool AntiMaskSetting
		{
			get
			{
				return GetBoolPropertyVal("AntiMaskSetting", false);
			}
			set
			{
				SetBoolPropertyVal("AntiMaskSetting", value);
			}
		}

		[PersistentProperty("PerimeterZone", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_PerimeterZone")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool PerimeterZone
		{
			get
			{
				return GetBoolPropertyVal("PerimeterZone", false);
			}
			set
			{
				SetBoolPropertyVal("PerimeterZone", value);
			}
		}

		[PersistentProperty("TamperWhenArmed", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_TamperWhenArmed")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool TamperWhenArmed
		{
			get
			{
				return GetBoolPropertyVal("TamperWhenArmed", false);
			}
			set
			{
				SetBoolPropertyVal("TamperWhenArmed", value);
			}
		}

		[PersistentProperty("AlarmReported", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_AlarmReported")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool AlarmReported
		{
			get
			{
				return GetBoolPropertyVal("AlarmReported", false);
			}
			set
			{
				SetBoolPropertyVal("AlarmReported", value);
			}
		}

		/// <summary>
		/// This flag outranks every latched state when ZoneState is worked out.
		/// </summary>
		[PersistentProperty("Disabled", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_Disabled")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool Disabled
		{
			get
			{
				return GetBoolPropertyVal("Disabled", false);
			}
			set
			{
				SetBoolPropertyVal("Disabled", value);
			}
		}

		/// <summary>
		/// This flag and the three status values below carry NoAuditDetail for both options; the
		/// other flags do not.
		/// </summary>
		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[PersistentProperty("Inhibited", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_Inhibited")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool Inhibited
		{
			get
			{
				return GetBoolPropertyVal("Inhibited", false);
			}
			set
			{
				SetBoolPropertyVal("Inhibited", value);
			}
		}

		[PersistentProperty("SoakTest", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_SoakTest")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool SoakTest
		{
			get
			{
				return GetBoolPropertyVal("SoakTest", false);
			}
			set
			{
				SetBoolPropertyVal("SoakTest", value);
			}
		}

		[PersistentProperty("Changed", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_Changed")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool Changed
		{
			get
			{
				return GetBoolPropertyVal("Changed", false);
			}
			set
			{
				SetBoolPropertyVal("Changed", value);
			}
		}

		[PersistentProperty("AntiMask", System.Data.DbType.Boolean, IsIndex = false, Nullable = true, DefaultValue = false)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_AntiMask")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.CheckBox, QuickSearch = true)]
		public virtual bool AntiMask
		{
			get
			{
				return GetBoolPropertyVal("AntiMask", false);
			}
			set
			{
				SetBoolPropertyVal("AntiMask", value);
			}
		}

		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[PersistentProperty("CurrentStatus", DbType.Int32, IsIndex = false, Nullable = true, DefaultValue = (int)DalvaVan.CCureIntegration.MasterPanel.Objects.CurrentZoneState.Unknown)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_CurrentStatus")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.ComboBox, QuickSearch = true)]
		public virtual CurrentZoneState CurrentStatus
		{
			get
			{
				// Casting an int to an enum does not check the value, so a stored number that
				// matches no CurrentZoneState member comes back unchanged as that number.
				return (CurrentZoneState)GetIntPropertyVal("CurrentStatus", (int)CurrentZoneState.Unknown);
			}
			set
			{
				SetIntPropertyVal("CurrentStatus", (int)value);
			}
		}

		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[PersistentProperty("LatchedStatus", DbType.Int32, IsIndex = false, Nullable = true, DefaultValue = (int)DalvaVan.CCureIntegration.MasterPanel.Objects.ZoneLatchedState.Inactive)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_LatchedStatus")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.ComboBox, QuickSearch = true)]
		public virtual ZoneLatchedState LatchedStatus
		{
			get
			{
				// The fallback is Inactive. ZoneState reads this value, and the same caveat about
				// unchecked casts applies to stored numbers.
				return (ZoneLatchedState)GetIntPropertyVal("LatchedStatus", (int)ZoneLatchedState.Inactive);
			}
			set
			{
				SetIntPropertyVal("LatchedStatus", (int)value);
			}
		}

		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[PersistentProperty("SupervisionState", DbType.Int32, IsIndex = false, Nullable = true, DefaultValue = (int)DalvaVan.CCureIntegration.MasterPanel.Objects.ZoneSupervisionState.Unknown)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_SupervisionState")]
		[UserSelectable(UserSelectableParams.NotSelectable)]
		[UserInterfaceProperty(ControlType = ControlTypes.ComboBox, QuickSearch = true)]
		public virtual ZoneSupervisionState SupervisionState
		{
			get
			{
				// The fallback is Unknown, which matches the column's declared default.
				return (ZoneSupervisionState)GetIntPropertyVal("SupervisionState", (int)ZoneSupervisionState.Unknown);
			}
			set
			{
				SetIntPropertyVal("SupervisionState", (int)value);
			}
		}

		/// <summary>
		/// "Calculated" property that determines how MasterPanelZone states should be rendered - uses data from Disabled and LatchedStatus to determine that value
		/// </summary>
		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[MonitorState]
		[PropertyCacheEnabled("LatchedStatus")]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_ZoneState")]
		public virtual ZoneState ZoneState
        {
			// The result is computed on every read and is never stored, which is why this property
			// has no setter.
			get
			{
				// Disabled is checked first. For example, a zone with Disabled true and
				// LatchedStatus InAlarm reports Disabled, not InAlarm.
				if (Disabled)
					return ZoneState.Disabled;

				// Each named latched state maps to the ZoneState member of the same name, one to
				// one.
				switch (LatchedStatus)
				{
					case ZoneLatchedState.Tamper: return ZoneState.Tamper;
					case ZoneLatchedState.InAlarm: return ZoneState.InAlarm;
					case ZoneLatchedState.Inactive: return ZoneState.Inactive;
					case ZoneLatchedState.NightHoldup: return ZoneState.NightHoldup;
					case ZoneLatchedState.LocalAlarm: return ZoneState.LocalAlarm;
					case ZoneLatchedState.Inhibited: return ZoneState.Inhibited;
					// Unknown and any stored number that matches no listed member both fall
					// through to ZoneState.Unknown. For example, a raw value cast from an unmapped
					// int lands here.
					case ZoneLatchedState.Unknown:
					default:
						return ZoneState.Unknown;
				}
			}
		}

		[UserInterfaceProperty(ControlType = ControlTypes.SelectionControl)]
		[UserSelectable(UserSelectableParams.Selectable)]
		[PropertyCacheEnabled("PanelId")]
		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_MasterPanelObjectKey")]
		public virtual ObjectKey MasterPanelObjectKey
		{
			// PanelId values below 1 are clamped to key value 0. For example, PanelId 0 or -1
			// gives a MasterPanel key of 0, and PanelId 7 gives key 7.
			get { return new ObjectKey(typeof(MasterPanel), this.PanelId < 1 ? 0 : this.PanelId); }
			// A null key stores 0. Otherwise the key's first value is cast to int, which throws if
			// that value is not a boxed int.
			set { this.PanelId = (int)(value?.Values[0] ?? 0); }
		}

		/// <summary>
		/// Selectable but read-only in the UI. The getter falls back to int.MinValue when no value
		/// is stored.
		/// </summary>
		[PersistentProperty("PartitionID", DbType.Int32, IsIndex = false, Nullable = true)]
		[ToolTipText(typeof(MasterPanelZone), "ToolTip_Zone_PartitionId")]
		[UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ObjectSelectionControl+SelectionParam", QuickSearch = false)]
		[UserSelectable(UserSelectableParams.SelectableReadOnly)]
		[ControlIntegerRangeValidation(int.MinValue, int.MaxValue)]
		public virtual int PartitionID
        {
			get
			{
				return GetIntPropertyVal("PartitionID", int.MinValue);
			}
			set
			{
				SetIntPropertyVal("PartitionID", value);
			}
		}

		[PropertyCacheEnabled("PanelId")]
		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		public virtual Type ParentObjectType
		{
			// Only -1 yields null. For PanelId 0, the getter still reports MasterPanel as the
			// parent type, even though MasterPanelObjectKey then points at key 0.
			get { return this.PanelId == -1 ? null : typeof(MasterPanel); }
			// Assignments are accepted and discarded, so the parent type is always derived from
			// PanelId.
			set { }
		}

		[PropertyCacheEnabled("PanelId")]
		[NoAuditDetail(NoAuditDetailAttributeOptions.Both)]
		public virtual int ParentObjectID
		{
			// This passes PanelId through without clamping. For example, PanelId -1 gives
			// ParentObjectID -1, while MasterPanelObjectKey gives 0. The setter writes PanelId, so
			// it also changes both other parent properties.
			get { return this.PanelId; }
			set { this.PanelId = value; }
		}
		#endregion
	}
}
