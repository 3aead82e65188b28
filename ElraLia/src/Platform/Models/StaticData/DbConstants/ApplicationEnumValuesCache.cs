/*
 * Holds seven named long constants as EnumValue<long> properties; the constructor feeds its
 * literal through the base Hydrate, which calls Set for each pair to fill the property of the same
 * name and the base dictionary behind the indexer and enumeration.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using ElraLia.Platform.Models.Enums;

namespace ElraLia.Platform.Models.StaticData.DbConstants
{
    public class ApplicationEnumValuesCache : EnumValuesObject<long>
    {
        public ApplicationEnumValuesCache()
        {
            // Numbers are taken exactly as written and need not be contiguous: 4 and 6 are absent
            // here, and (long)cache.Plan returns 8.
            Hydrate(new Dictionary<string, long>
                                {
                                    { "Platform", 3L },
                                    { "Library", 5L },
                                    { "Control", 7L },
                                    { "Plan", 8L },
                                    { "Inspect", 9L },
                                    { "InfinyD", 10L },
                                    { "Progress", 11L }
                                },
                                items => items.Key, items => items.Value);
        }

        public EnumValue<long> Platform { get; protected set; }

        public EnumValue<long> Library { get; protected set; }

        public EnumValue<long> Control { get; protected set; }

        public EnumValue<long> Plan { get; protected set; }

        public EnumValue<long> Inspect { get; protected set; }

        public EnumValue<long> InfinyD { get; protected set; }

        public EnumValue<long> Progress { get; protected set; }
    }
}
