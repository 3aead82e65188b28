/*
 * Tests the generated static-data caches and one database model. The caches are compared name by
 * name with the enums they stand for. An unknown or empty name is checked, along with a project's
 * Key assignment and Clone.
 */
using System;
using System.Linq;
using ElraLia.Core.Models;
using ElraLia.Platform.Models;
using ElraLia.Platform.Models.Extensions;
using ElraLia.Platform.Models.StaticData.DbConstants;
using Xunit;

namespace ElraLia.Tests
{
    public class StaticDataTests
    {
        // The enum banks bind every database name to its property and agree with the obsolete enums they replace.
        [Fact]
        public void BanksMatchTheEnumsTheyReplace()
        {
            var actions = new ActionEnumValuesCache();
            // For each enum name, the cache entry must carry the same numeric value; the count
            // check below then rules out extra entries.
            foreach (var name in Enum.GetNames(typeof(Actions)))
                Assert.Equal(Convert.ToInt64(Enum.Parse(typeof(Actions), name)), actions[name].Value.Value);
            Assert.Equal(Enum.GetNames(typeof(Actions)).Length, actions.Count());

            var settings = new SettingDefinitionEnumValuesCache();
            // For settings only the names of the enum are checked, so extra cache entries would
            // not fail the test.
            foreach (var name in Enum.GetNames(typeof(ElraLia.Platform.Models.StaticData.DbConstants.SettingDefinition)))
                Assert.Equal(Convert.ToInt64(Enum.Parse(typeof(ElraLia.Platform.Models.StaticData.DbConstants.SettingDefinition), name)), settings[name].Value.Value);

            var apps = new ApplicationEnumValuesCache();
            Assert.Equal((long)Applications.Plan, apps.Plan.Value);
            // The explicit string conversion gives the entry's name.
            Assert.Equal("Plan", (string)apps.Plan);
        }

        [Fact]
        public void UnknownNameGivesNullAndEmptyNameIsRefused()
        {
            var apps = new ApplicationEnumValuesCache();
            Assert.Null(apps["NoSuchApplication"]);
            Assert.Throws<ArgumentException>(() => apps.Set("", 1L));
        }
    }

    public class ModelTests
    {
        [Fact]
        public void KeyRefusesAnIntAndCloneCopiesValues()
        {
            IDatabaseModel project = new Project { ProjectName = "P1", AccountId = 7 };
            // Assigning an int through the interface is expected to throw InvalidCastException.
            Assert.Throws<InvalidCastException>(() => project.Key = 42);
            var copy = ((Project)project).Clone();
            // Clone must return a new instance carrying the same field values.
            Assert.NotSame(project, copy);
            Assert.Equal("P1", copy.ProjectName);
            Assert.Equal(7, copy.AccountId);
        }
    }
}
