namespace TalvoNix.CostItemServices
{
	// Column names of the CostItems columns that CostItem refers to through constants (see CostItem.12.cs, CostItem.7.cs).
	public partial class CostItem
	{
		private const string mQuantityRollUpUIDPropertyName = "QuantityRollUpUID";
		private const string mQuantityRollUpDescriptionPropertyName = "QuantityRollUpDescription";
		private const string mCanBeDeletedPropertyName = "CanBeDeleted";
		private const string mScheduleIDPropertyName = "ScheduleID";
		private const string mIsScheduleWbsByUserPropertyName = "IsScheduleWbsByUser";
		private const string mIsScheduleWbsPropertyName = "IsScheduleWBS";
		private const string mWbsCodePropertyName = "WbsCode";
		private const string mReadableWbsCodePropertyName = "ReadableWbsCode";
		private const string mUniqueIdentifierPropertyName = "UniqueIdentifier";
		private const string mCodePropertyName = "Code";
		private const string mDescriptionPropertyName = "Description";
		private const string mHoursPropertyName = "Hours";
		private const string mCanHaveHoursPropertyName = "CanHaveHours";
		private const string mHoursQuantityPropertyName = "HoursQuantity";
		private const string mHoursSummaryPropertyName = "HoursSummary";
		private const string mHoursFactoredPropertyName = "HoursFactored";
		private const string mDefaultWorkHoursPropertyName = "DefaultWorkHours";
		private const string mDefaultPayHoursPropertyName = "DefaultPayHours";
		private const string mDefaultScale1CompositePropertyName = "DefaultScale1Composite";
		private const string mDefaultScale2CompositePropertyName = "DefaultScale2Composite";
		private const string mDefaultScale3CompositePropertyName = "DefaultScale3Composite";
		private const string mProductionDriverPropertyName = "ProductionDriver";
		private const string mLastChangedPropertyName = "LastChanged";
		private const string mLastChangedByPropertyName = "LastChangedBy";
		private const string mDefaultAccountDescriptionPropertyName = "DefaultAccountDescription";
		private const string mDefaultAccountUIDPropertyName = "DefaultAccountUID";
		private const string mDefaultAccount2UIDPropertyName = "DefaultAccount2UID";
		private const string mDefaultAccount3UIDPropertyName = "DefaultAccount3UID";
		private const string mIsScheduleTerminalPropertyName = "IsScheduleTerminal";
		private const string mQuantityDriverUIDPropertyName = "QuantityDriverUID";
		private const string mTakeOffQuantityPropertyName = "TakeOffQuantity";

		public const string DaysFactoredField = "DaysFactored";
		public const string DaysField = "Days";
		public const string DaysPerUMFactoredField = "DaysPerUMFactored";
		public const string DaysPerUMField = "DaysPerUM";
		public const string DaysPerUMQuantityField = "DaysPerUMQuantity";
		public const string DaysPerUMSummaryField = "DaysPerUMSummary";
		public const string DaysQuantityField = "DaysQuantity";
		public const string DaysSummaryField = "DaysSummary";
		public const string DefaultScale1CompositeField = "DefaultScale1Composite";
		public const string DefaultScale2CompositeField = "DefaultScale2Composite";
		public const string DefaultScale3CompositeField = "DefaultScale3Composite";
		public const string EquipHoursFactoredField = "EquipHoursFactored";
		public const string EquipHoursField = "EquipHours";
		public const string EquipHoursPerUMFactoredField = "EquipHoursPerUMFactored";
		public const string EquipHoursPerUMField = "EquipHoursPerUM";
		public const string EquipHoursPerUMQuantityField = "EquipHoursPerUMQuantity";
		public const string EquipHoursPerUMSummaryField = "EquipHoursPerUMSummary";
		public const string EquipHoursQuantityField = "EquipHoursQuantity";
		public const string EquipHoursSummaryField = "EquipHoursSummary";
		public const string HoursFactoredField = "HoursFactored";
		public const string HoursField = "Hours";
		public const string HoursPerUMFactoredField = "HoursPerUMFactored";
		public const string HoursPerUMField = "HoursPerUM";
		public const string HoursPerUMQuantityField = "HoursPerUMQuantity";
		public const string HoursPerUMSummaryField = "HoursPerUMSummary";
		public const string HoursQuantityField = "HoursQuantity";
		public const string HoursSummaryField = "HoursSummary";
		public const string ImmediateCostField = "ImmediateCost";
		public const string IsScheduleRolledUpField = "IsScheduleRolledUp";
		public const string IsScheduledField = "IsScheduled";
		public const string ManHoursFactoredField = "ManHoursFactored";
		public const string ManHoursField = "ManHours";
		public const string ManHoursMaintenanceField = "ManHoursMaintenance";
		public const string ManHoursPerUMFactoredField = "ManHoursPerUMFactored";
		public const string ManHoursPerUMField = "ManHoursPerUM";
		public const string ManHoursPerUMQuantityField = "ManHoursPerUMQuantity";
		public const string ManHoursPerUMSummaryField = "ManHoursPerUMSummary";
		public const string ManHoursQuantityField = "ManHoursQuantity";
		public const string ManHoursSummaryField = "ManHoursSummary";
		public const string ManHoursSummaryWithMaintenanceField = "ManHoursSummaryWithMaintenance";
		public const string PlugDaysField = "PlugDays";
		public const string RevenuePercentField = "RevenuePercent";
		public const string ShiftsFactoredField = "ShiftsFactored";
		public const string ShiftsField = "Shifts";
		public const string ShiftsPerUMFactoredField = "ShiftsPerUMFactored";
		public const string ShiftsPerUMField = "ShiftsPerUM";
		public const string ShiftsPerUMQuantityField = "ShiftsPerUMQuantity";
		public const string ShiftsPerUMSummaryField = "ShiftsPerUMSummary";
		public const string ShiftsQuantityField = "ShiftsQuantity";
		public const string ShiftsSummaryField = "ShiftsSummary";
		public const string UMPerDayFactoredField = "UMPerDayFactored";
		public const string UMPerDayField = "UMPerDay";
		public const string UMPerDayQuantityField = "UMPerDayQuantity";
		public const string UMPerDaySummaryField = "UMPerDaySummary";
		public const string UMPerEquipHourFactoredField = "UMPerEquipHourFactored";
		public const string UMPerEquipHourField = "UMPerEquipHour";
		public const string UMPerEquipHourQuantityField = "UMPerEquipHourQuantity";
		public const string UMPerEquipHourSummaryField = "UMPerEquipHourSummary";
		public const string UMPerHourFactoredField = "UMPerHourFactored";
		public const string UMPerHourField = "UMPerHour";
		public const string UMPerHourQuantityField = "UMPerHourQuantity";
		public const string UMPerHourSummaryField = "UMPerHourSummary";
		public const string UMPerManHourFactoredField = "UMPerManHourFactored";
		public const string UMPerManHourField = "UMPerManHour";
		public const string UMPerManHourQuantityField = "UMPerManHourQuantity";
		public const string UMPerManHourSummaryField = "UMPerManHourSummary";
		public const string UMPerShiftFactoredField = "UMPerShiftFactored";
		public const string UMPerShiftField = "UMPerShift";
		public const string UMPerShiftQuantityField = "UMPerShiftQuantity";
		public const string UMPerShiftSummaryField = "UMPerShiftSummary";
		public const string UnitCostField = "UnitCost";

		public const string ALTERNATE_UID_COLUMN = "AlternateUID";
		public const string COL_BondAdjustmentAmount = "BondAdjustmentAmount";
		public const string COL_CurrencyUID = "CurrencyUID";
		public const string COL_DefaultBondRateTable = "DefaultBondRateTable";
		public const string COL_TotalBusinessTaxRate = "TotalBusinessTaxRate";
		public const string COL_TotalCost = "TotalCost";
		public const string ColumnName_AlternateUID = "AlternateUID";
		public const string ColumnName_WbsCode = "WbsCode";
		public const string TOTAL_COST_COLUMN = "TotalCost";
		public const string kCostSegmentUIDPropertyName = "CostSegmentUID";
		public const string kIsLeafPropertyName = "IsLeaf";
		public const string kIsSuspendedPropertyName = "IsSuspended";

		public static class ColumnNames
		{
			public const string AllocationType = "AllocationType";
			public const string HiddenSort = "HiddenSort";
			public const string IsAllocated = "IsAllocated";
			public const string IsAllocationEnabled = "IsAllocationEnabled";
			public const string TakeOffQuantity = "TakeOffQuantity";
			public const string TotalCost = "TotalCost";
			public const string UnitCost = "UnitCost";
			public const string UnitOfMeasureUID = "UnitOfMeasureUID";
			public const string WbsCode = "WbsCode";
		}
	}
}
