using ElraLia.Platform.Models.StaticData.DbConstants;

namespace ElraLia.Platform.Models.StaticData
{
    /// <summary>
    /// Holder of the core enum banks, which replace the obsolete enums.
    /// </summary>
    public static class CoreStaticData
    {
        public static EquipmentStatusEnumValuesCache EquipmentStatuses { get; } = new EquipmentStatusEnumValuesCache();
    }
}
