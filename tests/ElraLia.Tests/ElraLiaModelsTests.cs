using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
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
            foreach (var name in Enum.GetNames(typeof(Actions)))
                Assert.Equal(Convert.ToInt64(Enum.Parse(typeof(Actions), name)), actions[name].Value.Value);
            Assert.Equal(Enum.GetNames(typeof(Actions)).Length, actions.Count());

            var settings = new SettingDefinitionEnumValuesCache();
            foreach (var name in Enum.GetNames(typeof(ElraLia.Platform.Models.StaticData.DbConstants.SettingDefinition)))
                Assert.Equal(Convert.ToInt64(Enum.Parse(typeof(ElraLia.Platform.Models.StaticData.DbConstants.SettingDefinition), name)), settings[name].Value.Value);

            var apps = new ApplicationEnumValuesCache();
            Assert.Equal((long)Applications.Plan, apps.Plan.Value);
            Assert.Equal("Plan", (string)apps.Plan);
        }

        [Fact]
        public void UnknownNameGivesNullAndEmptyNameIsRefused()
        {
            var apps = new ApplicationEnumValuesCache();
            Assert.Null(apps["NoSuchApplication"]);
            Assert.Throws<ArgumentException>(() => apps.Set("", 1L));
        }

        [Fact]
        public void NewEquipmentStartsAvailable()
        {
            var equipment = new Equipment();
            Assert.Equal((long)ElraLia.Platform.Models.Enums.EquipmentStatuses.Available, equipment.EquipmentStatusId);
            Assert.Empty(equipment.EquipmentQualifications);
        }
    }

    public class ModelTests
    {
        // Through IDatabaseModel the untyped Key reads and writes the [Key] property of each single-key model.
        [Fact]
        public void KeyIsTheKeyColumn()
        {
            var models = typeof(Project).Assembly.GetTypes()
                .Where(t => typeof(IDatabaseModel).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract).ToList();
            Assert.NotEmpty(models);
            foreach (var type in models)
            {
                var keys = type.GetProperties().Where(p => p.GetCustomAttribute<KeyAttribute>() != null).ToList();
                if (keys.Count != 1) continue;
                var model = (IDatabaseModel)Activator.CreateInstance(type);
                model.Key = 42L;
                Assert.Equal(42L, keys[0].GetValue(model));
                Assert.Equal(42L, model.Key);
            }
        }

        [Fact]
        public void KeyRefusesAnIntAndCloneCopiesValues()
        {
            IDatabaseModel project = new Project { ProjectName = "P1", AccountId = 7 };
            Assert.Throws<InvalidCastException>(() => project.Key = 42);
            var copy = ((Project)project).Clone();
            Assert.NotSame(project, copy);
            Assert.Equal("P1", copy.ProjectName);
            Assert.Equal(7, copy.AccountId);
        }
    }
}
