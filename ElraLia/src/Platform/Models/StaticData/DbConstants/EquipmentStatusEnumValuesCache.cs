using System.Collections.Generic;
using ElraLia.Platform.Models.Enums;

namespace ElraLia.Platform.Models.StaticData.DbConstants
{
    /// <summary>
    /// Enum bank of equipment statuses (table I8Core.EquipmentStatus); the values are those of the
    /// obsolete enum EquipmentStatuses.
    /// </summary>
    public class EquipmentStatusEnumValuesCache : EnumValuesObject<long>
    {
        public EquipmentStatusEnumValuesCache()
        {
            Hydrate(new Dictionary<string, long>
                                {
                                    { "Available", 1L },
                                    { "Unavailable", 2L }
                                },
                                items => items.Key, items => items.Value);
        }

        public EnumValue<long> Available { get; protected set; }

        public EnumValue<long> Unavailable { get; protected set; }
    }
}
