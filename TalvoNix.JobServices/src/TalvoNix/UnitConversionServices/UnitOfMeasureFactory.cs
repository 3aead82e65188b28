using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

using TalvoNix.JobServices;
using static TalvoNix.CommonStrings.Tokens;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UnitConversionServices
{
	/// <summary>
	/// Singleton factory for the UnitsOfMeasure table. Initialize must run before GetFactory is
	/// used, because it binds the factory to its table and registers localized display names.
	/// </summary>
	public class UnitOfMeasureFactory : BusinessObjectFactory, IBareBonesFactory, IMergeableFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory";

		private static readonly UnitOfMeasureFactory mInstance = new UnitOfMeasureFactory();

		private static string[] mDefaultUnitsOfMeasure;
		private static string[] mAlternateUnitsOfMeasure;

		public static void Initialize()
		{
			mInstance.Init(new UnitOfMeasure(), "UnitsOfMeasure");
			// Pairs are stored name followed by localized text. These stored names, such as
			// "Each", "Hour" and "Lump Sum", are the keys the lookups and upgrades below search
			// for, so renaming one here breaks that match.
			mInstance.AddLocalizedColumnValues("Name",
				new string[]
				{
					"Acre", UIContent.UnitOfMeasureBaseNameAcre,
					"Cubic Meter", UIContent.UnitOfMeasureBaseNameCubicMeter,
					"Cubic Yard", UIContent.UnitOfMeasureBaseNameCubicYard,
					"Each", UIContent.UnitOfMeasureBaseNameEach,
					"Gallon", UIContent.UnitOfMeasureBaseNameGallon,
					"Gram", UIContent.UnitOfMeasureBaseNameGram,
					"Hectares", UIContent.UnitOfMeasureBaseNameHectares,
					"Horsepower", UIContent.UnitOfMeasureBaseNameHorsepower,
					"Hour", UIContent.UnitOfMeasureBaseNameHour,
					"Inch Feet", UIContent.UnitOfMeasureBaseNameInchFeet,
					"Kilogram", UIContent.UnitOfMeasureBaseNameKilogram,
					"Kiloliter", UIContent.UnitOfMeasureBaseNameKiloliter,
					"Kilometer", UIContent.UnitOfMeasureBaseNameKilometer,
					"Kilowatt", UIContent.UnitOfMeasureBaseNameKilowatt,
					"Linear Feet", UIContent.UnitOfMeasureBaseNameLinearFeet,
					"Lump Sum", UIContent.UnitOfMeasureBaseNameLumpSum,
					"Meter", UIContent.UnitOfMeasureBaseNameMeter,
					"Mile", UIContent.UnitOfMeasureBaseNameMile,
					"Millimeter Meter", UIContent.UnitOfMeasureBaseNameMillimeterMeter,
					"Month", UIContent.UnitOfMeasureBaseNameMonth,
					"Ounce", UIContent.UnitOfMeasureBaseNameOunce,
					"Pound", UIContent.UnitOfMeasureBaseNamePound,
					"Square Feet", UIContent.UnitOfMeasureBaseNameSquareFeet,
					"Square Meter", UIContent.UnitOfMeasureBaseNameSquareMeter,
					"Square Yard", UIContent.UnitOfMeasureBaseNameSquareYard,
					"Ton", UIContent.UnitOfMeasureBaseNameTon,
					"Yard", UIContent.UnitOfMeasureBaseNameYard
				}
			);

			// BaseName holds a different set from Name: each type's base unit plus "NA", which
			// unit-type rows such as Hour and Each carry.
			mInstance.AddLocalizedColumnValues("BaseName",
				new string[]
				{
					"Square Meter", UIContent.UnitOfMeasureBaseNameSquareMeter,
					"Cubic Meter", UIContent.UnitOfMeasureBaseNameCubicMeter,
					"NA", UIContent.UnitOfMeasureBaseNameNotAvailable,
					"Kiloliter", UIContent.UnitOfMeasureBaseNameKiloliter,
					"Gram", UIContent.UnitOfMeasureBaseNameGram,
					"Kilowatt", UIContent.UnitOfMeasureBaseNameKilowatt,
					"Millimeter Meter", UIContent.UnitOfMeasureBaseNameMillimeterMeter,
					"Meter", UIContent.UnitOfMeasureBaseNameMeter
				}
			);
		}

		private UnitOfMeasureFactory()
		{
		}

		private class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(string name)
			{
				mColumnValues["Name"] = name;
			}
		}

		private class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mName;
			private MeasurementSystem mSystem;
			private MeasurementType mType;
			private double mFactor;
			private UnitOfMeasure mDefaultAlternate;
			private string mAgency;

			public CreateCommand(Job job, string name, MeasurementSystem system, MeasurementType type, double factor,
				UnitOfMeasure defaultAlternate, string agency)
			{
				mJob = job;
				mName = name;
				mSystem = system;
				mType = type;
				mFactor = factor;
				mDefaultAlternate = defaultAlternate;
				mAgency = agency;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new UnitOfMeasure(mJob, mName, mSystem, mType, mFactor, mDefaultAlternate, (UnitOfMeasureFactory)factory, mAgency);
			}
		}

		public static UnitOfMeasureFactory GetFactory()
		{
			return mInstance;
		}

		protected override void CacheColumnIndices()
		{
			// The index must be cached before base.CacheColumnIndices so UnitOfMeasure can read
			// the type column directly from row values.
			UnitOfMeasure.mMeasurementTypeUIDColumnIndex = (int)mColumnValueIndices["MeasurementTypeUID"];

			base.CacheColumnIndices();
		}

		// Overriding the default functionality to implement a custom dialog that doesn't put up an error dialog when a user
		// tries to register a new UOM with the same name as a deleted UOM.
		public override Type GetRegisterDialogType()
		{
			return typeof(JobServices.GUI.StandardRegisterDialog);
		}

		// Overriding the default functionality to implement a custom dialog that doesn't put up an error dialog when a user
		// tries to register a new UOM with the same name as a deleted UOM.
		// This that gets used when doing register details while making a new UOM instead of the normal GetRegisterDialogType(),
		// so the dialogs are different. Since UOMs are filtered by MeasurementTypeUID, this type must
		// be able to find the units given MeasurementTypeUID and Name. 
		public override Type GetRegisterDialogTypeForEditing()
		{
			// The dialog type is resolved by name from another assembly. If that type cannot be
			// found, Type.GetType returns null rather than throwing.
			return Type.GetType("TalvoNix.MainInterface.GUI.FoundationDataDialog, " + FoldersAndFiles.EstimateAssemblyName);
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		/// <summary>
		/// These three shortcuts are kept per job and filled together by BuildCachedUms.
		/// HandleJobClosing only checks mEachUMs, so the three must always be added and removed as
		/// a set.
		/// </summary>
		private ListDictionary mHourUMs = new ListDictionary();
		private ListDictionary mEachUMs = new ListDictionary();
		private ListDictionary mLumpSumUMs = new ListDictionary();

		public UnitOfMeasure GetUnitOfMeasure(Job job, string name)
		{
			return (UnitOfMeasure)GetBusinessObject(job, "Name", name);
		}

		public UnitOfMeasure GetUnitOfMeasure(Job job, Guid UID)
		{
			return (UnitOfMeasure) GetBusinessObject(job, UID);
		}

		public UnitOfMeasure GetBaseUnitOfMeasure(Job job, MeasurementType type)
		{
			if (type == null) { return null; }
			return (UnitOfMeasure)GetBusinessObject(job, "Name", type.BaseName);
		}

		public UnitOfMeasure GetBaseUnitOfMeasure(Job job, string typeName)
		{
			return GetBaseUnitOfMeasure(job, MeasurementTypeFactory.GetFactory().GetMeasurementType(job, typeName));
		}

		public ArrayList GetUnitsOfMeasure(Job job, MeasurementType type)
		{
			return GetBusinessObjects(job, "MeasurementTypeUID", type.UID);
		}

		public ArrayList GetUnitsOfMeasure(Job job, MeasurementSystem system)
		{
			return GetBusinessObjects(job, "MeasurementSystemUID", system.UID);
		}

		public UnitOfMeasure GetEachUM(Job job)
		{
			// A missing unit is cached as null, and Contains still reports the job, so the lookup
			// is not retried until the job closes.
			if (!mEachUMs.Contains(job))
			{
				BuildCachedUms(job);
			}

			return (UnitOfMeasure)mEachUMs[job];
		}

		public UnitOfMeasure GetHourUM(Job job)
		{
			if (!mHourUMs.Contains(job))
			{
				BuildCachedUms(job);
			}

			return (UnitOfMeasure)mHourUMs[job];
		}

		public UnitOfMeasure GetLumpSumUM(Job job)
		{
			if (!mLumpSumUMs.Contains(job))
			{
				BuildCachedUms(job);
			}

			return (UnitOfMeasure)mLumpSumUMs[job];
		}

		private void BuildCachedUms(Job job)
		{
			mEachUMs[job] = GetUnitOfMeasure(job, "Each");
			mHourUMs[job] = GetUnitOfMeasure(job, "Hour");
			mLumpSumUMs[job] = GetUnitOfMeasure(job, "Lump Sum");
		}

		protected override System.Collections.Generic.IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
		{
			if (bareBones)
			{
				// A bare-bones copy takes only rows with CanBeDeleted false, which are the
				// protected defaults such as the base units, Each, Hour and Lump Sum.
				return GetBusinessObjects(sourceJob, "CanBeDeleted", false).OfType<BusinessObject>().ToList();
			}
			else
			{
				return GetBusinessObjects(sourceJob).OfType<BusinessObject>().ToList();
			}
		}

		public override void HandleJobClosing(Job job)
		{
			if (mEachUMs.Contains(job))
			{
				mEachUMs.Remove(job);
				mHourUMs.Remove(job);
				mLumpSumUMs.Remove(job);
			}

			base.HandleJobClosing(job);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			MeasurementType type = MeasurementTypeFactory.GetFactory().GetMeasurementType(job, "Unit");
			return CreateUnitOfMeasure(job, string.Empty, null, type, 1.0, null);
		}

		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags action = InsertActionFlags.None;

			if (source is UnitOfMeasure)
			{
				// A unit from the same job is copied; one from another job is moved.
				if (((UnitOfMeasure)source).JobAttachedTo == job)
				{
					action = InsertActionFlags.Copy;
				}
				else
				{
					action = InsertActionFlags.Move;
				}
			}

			return action;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			object o = null;
			ArrayList result = new ArrayList();

			BeginBatchOperation(job);

			foreach (object obj in objects)
			{
				if (obj is UnitOfMeasure)
				{
					// Any non-zero Copy bit asks CloneTo for a copy. A null result is dropped, so
					// the returned list can be shorter than the input.
					o = ((UnitOfMeasure)obj).CloneTo(job, (action & InsertActionFlags.Copy) > 0);

					if (o != null)
					{
						result.Add(o);
					}
				}
			}

			EndBatchOperation(job);

			return result;
		}

		public UnitOfMeasure CreateUnitOfMeasure(Job job, string name, MeasurementSystem system, 
			MeasurementType type, double factor, UnitOfMeasure defaultAlternate)
		{
			return (UnitOfMeasure)CreateBusinessObject(job, 
				new CreateCommand(job, name, system, type, factor, defaultAlternate, string.Empty), 
				new GetCommand(name));
		}

		public UnitOfMeasure CreateUnitOfMeasure(Job job, string name, string agency)
		{
			// This overload always creates a "Unit"-type unit in the "Both" system with factor 1,
			// and its default alternate is "Each".
			MeasurementType type = MeasurementTypeFactory.GetFactory().GetMeasurementType(job, "Unit");
			MeasurementSystem system = MeasurementSystemFactory.GetFactory().GetMeasurementSystem(job, "Both");
			UnitOfMeasure defaultAlternate = GetUnitOfMeasure(job, "Each");

			return (UnitOfMeasure)CreateBusinessObject(job, 
				new CreateCommand(job, name, system, type, 1.0, defaultAlternate, agency), 
				new GetCommand(name));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{			
			return new UnitOfMeasure(job, columnValues, this);
		}

		protected override Hashtable UpgradedColumnNames
		{
			get
			{
				Hashtable hash = new Hashtable();

				hash.Add("MeasurementTypeUID", "Type");
				hash.Add("MeasurementSystemUID", "System");

				return hash;
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			//BidBuildVersion.IsVersionOlder implementation handles blank/null/empty values, so no need to check those situations here.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1"))
			{
				// Files older than 2004.1 get every unit-type row pointing its default alternate
				// at itself.
				DataRow[] rows = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName].Select("Name=" + DataAccessManager.PrepForSql("Unit"));
				if (rows.Length != 0)
				{					
					Guid typeUID = (Guid)rows[0][this.KeyColumnName];
					foreach(DataRow row in table.Select("MeasurementTypeUID=" + DataAccessManager.PrepForSql(typeUID.ToString())))
					{
						row["DefaultAlternateUID"] = row[this.KeyColumnName];
					}
				}
			}

			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.1"))
			{
				ClearCachedUpgradeUnitOfMeasureRows();
				DataTable types = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName];

				// See if there are any duplicate names because FBT695187 allows them and FBT695257 doesn't. Delete the
				// duplicates and make sure the foreign key references to them in other tables are adjusted properly.
				foreach (DataRow row in table.Rows)
				{
					string unitName = DataAccessManager.GetSafeDbString(row["Name"]);

					// Since we wasted the two resources in the 2005.1 release, we now have default baseName values that aren't
					// actually base names.  In order to make things work nicely with all the 2005.2 code changes, check the
					// type to make sure the baseName value is valid and reset as necessary.
					string baseName = DataAccessManager.GetSafeDbString(row["BaseName"]);
					Guid measurementTypeUID = (Guid)row["MeasurementTypeUID"];
					DataRow[] measurementTypes = types.Select("UID='" + measurementTypeUID + "'");
					if(measurementTypes.Length != 0)
					{
						baseName = DataAccessManager.GetSafeDbString(measurementTypes[0]["BaseName"]);
						// Comparing string to object uses string.Equals(object). A DBNull cell
						// therefore never matches, and the cell is rewritten.
						if(!baseName.Equals(row["BaseName"]))
						{
							row["BaseName"] = baseName;
						}
					}

					// make the basenames non-deletable as necessary - this must come last after changing the baseName
					if (String.Compare(unitName, baseName, true) == 0)
					{
						row["CanBeDeleted"] = 0;
					}
					else if (String.Compare(unitName, "Each", true) != 0 &&
						String.Compare(unitName, "Hour", true) != 0 &&
						String.Compare(unitName, "Lump Sum") != 0)
					{
						row["CanBeDeleted"] = 1;
					}

					//DefaultValues.csv for UOMs has an incorrect space in the Agency field for one special case
					//the space causes comparison problems when creating/comparing additional UOM accepted values
					//"HEC" has an agency of "CSI , Inc."
					string agency = DataAccessManager.GetSafeDbString(row["Agency"]);
					if (agency != null)
					{
						agency = agency.Trim();

						if (!agency.Equals(row["Agency"]))
						{
							row["Agency"] = agency;
						}
					}
				}

				// Adding code to detect non-existent default UOMs and add them back by 
				// creating the UOM and the default alternate UOM which is an actual row
				RestoreMissingDefaultUnitsOfMeasure(table);

				Hashtable duplicateKeyMap = new Hashtable();
				ArrayList deletedRows = new ArrayList();

				foreach (DataRow row in table.Rows)
				{
					// Only check rows that aren't already flagged for deletion.
					if (!deletedRows.Contains(row))
					{
						string unitName = DataAccessManager.GetSafeDbString(row["Name"]);
						DataRow[] rowsWithMatchingName = table.Select("Name=" + DataAccessManager.PrepForSql(unitName));

						// Rows are deleted only after this scan. A pass over the first matching row
						// maps every other duplicate onto it, so each key appears at most
						// once in the map.
						if (rowsWithMatchingName.Length > 1 && rowsWithMatchingName[0] == row)
						{
							//always keep the first one, mark subsequent ones for deletion
							for (int i = 1; i < rowsWithMatchingName.Length; i++)
							{
								DataRow deletedRow = rowsWithMatchingName[i];
								deletedRows.Add(deletedRow);
								duplicateKeyMap.Add(deletedRow[this.KeyColumnName], row[this.KeyColumnName]);
							}
						}
					}
				}

				//2005.1 beta had a typo of "Calenday-Day" instead of "Calendar Day" which may slip past the check above if there is only one of each UOM
				//so specifically look for just that one row
				DataRow[] badColDayRows = table.Select("Name='Calenday-Day'");
				if (badColDayRows.Length != 0)
				{
					DataRow[] priorRowCheck = table.Select("Name='Calendar Day'");

					foreach (DataRow row in priorRowCheck)
					{
						if (!deletedRows.Contains(row))
						{
							deletedRows.Add(badColDayRows[0]);
							duplicateKeyMap.Add(badColDayRows[0][this.KeyColumnName], row[this.KeyColumnName]);
							break;
						}
					}
				}

				foreach (DataRow row in deletedRows)
				{
					row.Delete();
				}

				// Foreign keys to deleted duplicates are remapped to the kept row's key. Only
				// database columns are touched, and the Job table is skipped.
				if (duplicateKeyMap.Count > 0)
				{
					//get the column names for each child relation of this type (skipping self-relations and children only used in memory, and combine multiple relation issues into one for a given column of a given type)
					Hashtable foreignKeysFromTables = new Hashtable();
					foreach (BusinessObjectRelation relation in ChildRelations)
					{
						//don't worry about keys in memory
						if (relation.ChildTableName != JobFactory.GetFactory().TableName && BusinessObjectManager.Instance.GetFactory(relation.ChildTableName).GetColumnInfo(relation.ChildColumnName).IsDatabaseColumn)
						{
							ArrayList table_columns = (ArrayList)foreignKeysFromTables[relation.ChildTableName];
							if (table_columns == null)
							{
								table_columns = new ArrayList();
								foreignKeysFromTables.Add(relation.ChildTableName, table_columns);
							}
							table_columns.Add(relation.ChildColumnName);
						}
					}

					foreach (DictionaryEntry entry in foreignKeysFromTables)
					{
						DataTable foreignTable = table.DataSet.Tables[(string)entry.Key];
						if (foreignTable != null)
						{
							//the Table.BeginLoadData and Table.EndLoadData are being used instead of simply using ConstraintEnforcement because when using DataAdapters, ConstraintEnforcement doesn't exist so our code would accidentally fork based on version of BidBuild so instead we do this wrapper.
							ArrayList columns = (ArrayList)entry.Value;
							// BeginLoadData suspends constraint checks while keys are rewritten.
							foreignTable.BeginLoadData();
							foreach (DataRow row in foreignTable.Rows)
							{
								if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
								{
									foreach (string column in columns)
									{
										if (duplicateKeyMap.ContainsKey(row[column]))
										{
											row[column] = duplicateKeyMap[row[column]];
										}
									}
								}
							}
							foreignTable.EndLoadData();
						}
					}
				}
			}

			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2008.1"))
			{
				DataRow[] weightMeasurementTypes = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName].Select("Name = 'Weight'");
				if (weightMeasurementTypes.Length > 0)
				{
					Guid weightMeasurementTypeUid = DataAccessManager.GetSafeDbGuid(weightMeasurementTypes[0][this.KeyColumnName]);

					DataRow[] kilogramUnitsOfMeasure = table.Select(string.Format("Name = 'Kilogram' AND MeasurementTypeUID = {0}",
						DataAccessManager.PrepForSql(weightMeasurementTypeUid)));
					if (kilogramUnitsOfMeasure.Length > 0)
					{
						Guid kilogramUnitUid = DataAccessManager.GetSafeDbGuid(kilogramUnitsOfMeasure[0][this.KeyColumnName]);

						// A weight-type 'TN' row whose alternate is not Kilogram gets Kilogram as
						// its alternate. Only the first match is changed.
						DataRow[] tonUnitsOfMeasure = table.Select(String.Format("Name = 'TN' AND MeasurementTypeUID = {0} AND DefaultAlternateUID <> {1}",
							DataAccessManager.PrepForSql(weightMeasurementTypeUid),
							DataAccessManager.PrepForSql(kilogramUnitUid)));
						if (tonUnitsOfMeasure.Length > 0)
						{
							tonUnitsOfMeasure[0]["DefaultAlternateUID"] = kilogramUnitUid;
						}
					}
				}
			}

			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2008.2"))
			{
				//FBT 345063 - There are some column values that are supposed to be one way depending on the version the file was created at.
				//This will be done for all types here.
				//make "default" units of measure unable to be deleted when using an English system (the came out in version "2008.1" and were causing many problems)
				MakeDefaultUnitsOfMeasureReadOnly(table);
			}

			//2010.0 upgrade
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0"))
			{
				//Upgrades before 10.0 used to allow Hour/Each/Lump Sum UOMs to have incorrectly set CanBeDeleted flags, so make sure the UOMs consistently have those set to read only.
				foreach (DataRow row in table.Select("CanBeDeleted = 1"))
				{
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						string name = DataAccessManager.GetSafeDbString(row["Name"]);
						if (string.Compare(name, "Hour", true) == 0 ||
							string.Compare(name, "Each", true) == 0 ||
							string.Compare(name, "Lump Sum", true) == 0)
						{
							row["CanBeDeleted"] = 0;
						}
					}
				}

				//There was a rare case where "Each" or "Hour" cold have gone missing, so ensure that they exist now
				{
					// Empty GUIDs mean "not yet looked up". Passing them by ref lets the lookup
					// run once across all three names.
					Guid unitMeasurementTypeUid = Guid.Empty;
					Guid bothMeasurementSystemUid = Guid.Empty;
					foreach (string uomName in new string[] { "Each", "Hour", "Lump Sum" })
					{
						RestoreMissingCriticalUnitsOfMeasure(table, uomName, ref unitMeasurementTypeUid, ref bothMeasurementSystemUid);
					}
				}
			}
		}

		private void RestoreMissingCriticalUnitsOfMeasure(DataTable table, string name, ref Guid unitMeasurementTypeUid, ref Guid bothMeasurementSystemUid)
		{
			if (unitMeasurementTypeUid == Guid.Empty)
			{
				DataTable types = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName];
				// This throws IndexOutOfRange if the file has no 'Unit' type or no 'Both' system.
				unitMeasurementTypeUid = (Guid)(types.Select("Name='Unit'")[0][this.KeyColumnName]);
			}

			if (bothMeasurementSystemUid == Guid.Empty)
			{
				DataTable systems = table.DataSet.Tables[MeasurementSystemFactory.GetFactory().TableName];
				bothMeasurementSystemUid = (Guid)(systems.Select("Name='Both'")[0][this.KeyColumnName]);
			}

			if (table.Select(string.Format("Name={0}", DataAccessManager.PrepForSql(name))).Length == 0)
			{
				DataRow row = table.NewRow();
				row[this.KeyColumnName] = Guid.NewGuid();
				row["Name"] = name;
				row["MeasurementTypeUID"] = unitMeasurementTypeUid;
				row["Factor"] = 1.0d;
				// A restored critical unit is its own default alternate and is always protected.
				row["DefaultAlternateUID"] = row[this.KeyColumnName];
				row["MeasurementSystemUID"] = bothMeasurementSystemUid;
				row["Agency"] = "BID";
				row["CanBeDeleted"] = 0;
				row["BaseName"] = "NA";
				table.Rows.Add(row);
			}
		}

		private void RestoreMissingDefaultUnitsOfMeasure(DataTable table)
		{
			DataTable types = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName];
			DataTable systems = table.DataSet.Tables[MeasurementSystemFactory.GetFactory().TableName];
			// This throws if any of the Metric, English or Both systems is missing.
			Guid metric = (Guid)systems.Select("Name='Metric'")[0][this.KeyColumnName];
			Guid english = (Guid)systems.Select("Name='English'")[0][this.KeyColumnName];
			Guid both = (Guid)systems.Select("Name='Both'")[0][this.KeyColumnName];

			foreach (DataRow type in types.Rows)
			{
				Guid typeUid = DataAccessManager.GetSafeDbGuid(type[this.KeyColumnName]);
				// A type counts as missing its default when it has no protected unit.
				if (table.Select("MeasurementTypeUID='" + typeUid + "' AND CanBeDeleted=0").Length == 0)
				{
					string measurementTypeName = DataAccessManager.GetSafeDbString(type["Name"]);
					object[] baseUomData = this.GetDefaultUnitOfMeasureData(measurementTypeName, false);
					object[] dependentUomData = this.GetDefaultUnitOfMeasureData(measurementTypeName, true);
					if (baseUomData != null)
					{
						// Units that use "NA" as a base name have no alternate. They are added
						// alone in the Both system and alternate to themselves. Any other type is
						// restored only when an English alternate is defined, and then the pair
						// points at each other.
						if (dependentUomData != null || baseUomData[2].ToString() == "NA")
						{
							Guid baseUid = Guid.NewGuid();
							Guid dependentUid = Guid.NewGuid();

							DataRow baseUom = table.NewRow();
							baseUom[this.KeyColumnName] = baseUid;
							baseUom["Name"] = baseUomData[0];
							baseUom["MeasurementTypeUID"] = typeUid;
							baseUom["Factor"] = baseUomData[1];
							baseUom["DefaultAlternateUID"] = dependentUomData == null ? baseUid : dependentUid;
							baseUom["MeasurementSystemUID"] = dependentUomData == null ? both : metric;
							baseUom["Agency"] = "BID";
							baseUom["CanBeDeleted"] = 0;
							baseUom["BaseName"] = baseUomData[2];
							table.Rows.Add(baseUom);

							if (dependentUomData != null)
							{
								DataRow dependentUom = table.NewRow();
								dependentUom[this.KeyColumnName] = dependentUid;
								dependentUom["Name"] = dependentUomData[0];
								dependentUom["MeasurementTypeUID"] = typeUid;
								dependentUom["Factor"] = dependentUomData[1];
								dependentUom["DefaultAlternateUID"] = baseUid;
								dependentUom["MeasurementSystemUID"] = english;
								dependentUom["Agency"] = "BID";
								dependentUom["CanBeDeleted"] = 1;
								dependentUom["BaseName"] = dependentUomData[2];
								table.Rows.Add(dependentUom);
							}
						}
					}
				}
			}
		}

		private void MakeDefaultUnitsOfMeasureReadOnly(DataTable table)
		{
			DataTable types = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName];
			DataTable systems = table.DataSet.Tables[MeasurementSystemFactory.GetFactory().TableName];
			Guid english = (Guid)systems.Select("Name='English'")[0][this.KeyColumnName];

			foreach (DataRow type in types.Rows)
			{
				Guid typeUid = DataAccessManager.GetSafeDbGuid(type[this.KeyColumnName]);
                // A base row is one that is protected and whose name equals its BaseName.
                DataRow[] baseUomRows = table
					.Select("MeasurementTypeUID='" + typeUid + "' AND CanBeDeleted = 0 AND Name = BaseName");
				if (baseUomRows.Length != 0)
				{
					//we have to use this name rather than the name on the basUom (which is already set to the dependant UOM name in some cases).
					string measurementTypeName = DataAccessManager.GetSafeDbString(type["Name"]);
					object[] defaultUomData = this.GetDefaultUnitOfMeasureData(measurementTypeName, true);
					DataRow dependentUomRow = table.Rows.Find(baseUomRows[0]["DefaultAlternateUID"]);

					//The null checks are to account for baseName conversions that existed in the 2005.1 release cycle.
					if (dependentUomRow != null && dependentUomRow.RowState != DataRowState.Deleted && dependentUomRow.RowState != DataRowState.Detached &&
					  DataAccessManager.GetSafeDbBool(dependentUomRow["CanBeDeleted"]) && DataAccessManager.GetSafeDbGuid(dependentUomRow["MeasurementTypeUID"]) == typeUid &&
					  Object.Equals(DataAccessManager.GetSafeDbString(dependentUomRow["Name"]), defaultUomData[0]) &&
					  Object.Equals(DataAccessManager.GetSafeDbDouble(dependentUomRow["Factor"]), defaultUomData[1]) &&
					  DataAccessManager.GetSafeDbGuid(dependentUomRow["DefaultAlternateUID"]) == DataAccessManager.GetSafeDbGuid(baseUomRows[0][this.KeyColumnName]) &&
					  DataAccessManager.GetSafeDbGuid(dependentUomRow["MeasurementSystemUID"]) == english &&
					  DataAccessManager.GetSafeDbString(dependentUomRow["Agency"]) == "BID" &&
					  Object.Equals(DataAccessManager.GetSafeDbString(dependentUomRow["BaseName"]), defaultUomData[2]))
					{
						dependentUomRow["CanBeDeleted"] = 0;
					}
				}
			}
		}
		
		private object[] GetDefaultUnitOfMeasureData(string measurementTypeName, bool alternate)
		{
			if (mDefaultUnitsOfMeasure == null)
			{
				// Each entry takes four strings: type, name, factor and base name. Factors are
				// parsed with the invariant culture, so "3.78541E-03" reads as 0.00378541 whatever
				// the locale. The first match wins, so "Unit" resolves to Hour, not Each.
				mDefaultUnitsOfMeasure = new string[]
				{
					"Weight","Gram","1.0","Gram",
					"Area","Square Meter","1.0","Square Meter",
					"Length","Meter","1.0","Meter",
					"Unit","Hour","1.0","NA",
					"Unit","Each","1.0","NA",
					"Volume","Cubic Meter","1.0","Cubic Meter",
					"Liquid Volume","Kiloliter","1.0","Kiloliter",
					"Power","Kilowatt","1.0","Kilowatt",
					"Depth Length","Millimeter Meter","1.0","Millimeter Meter"
				};

				mAlternateUnitsOfMeasure = new string[]
				{
					"Weight","Ounce","28.3495","Gram",
					"Area","Square Yard","0.83612736","Square Meter",
					"Length","Yard","0.9144","Meter",
					"Volume","Cubic Yard","0.764554857984","Cubic Meter",
					"Liquid Volume","Gallon","3.78541E-03","Kiloliter",
					"Power","Horsepower","0.7457","Kilowatt",
					"Depth Length","Inch Feet","7.74192","Millimeter Meter"
				};
			}

			string[] array = alternate ? mAlternateUnitsOfMeasure : mDefaultUnitsOfMeasure;
			object[] result = null;

			for (int i = 0; result == null && i < array.Length; i += 4)
			{
				if (array[i] == measurementTypeName)
				{
					result = new object[]
					{
						array[i+1],Double.Parse(array[i+2], NumberFormatInfo.InvariantInfo),array[i+3]
					};
				}
			}

			return result;
		}

		/// <summary>
		/// A unit is locked while it is used in a budget.
		/// </summary>
		internal static bool IsLocked(UnitOfMeasure unitOfMeasure)
		{
			return OnIsUsedInBudget(unitOfMeasure);
		}
	}
}
