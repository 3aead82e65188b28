/*
 * Supports database upgrade work through shared static state and helpers. CurrentConnection and
 * CurrentTransaction hand out a stored connection and transaction, but hide them from any call
 * stack that runs through DatabaseServerRequestProcessor when the deployment is not standalone.
 * FieldProtectionMap pairs dotted control paths on JobPropertiesForm with field names, and it is
 * built once on first use. Determinant remapping runs as a chain: GetDeterminantMaps asks
 * DataAccessManager to run GetBidMasterDeterminantMaps, which returns "old-new" index pairs per
 * data type, and CreateDeterminantMap turns each set of pairs into a cached int array. The SQL
 * format constants and the small Execute helpers drive one SqlCommand through a series of
 * statements.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using DevExpress.Spreadsheet;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
   public static partial class NonFactoryUpgrade
   {
      #region Implementation

      /// <summary>
      /// In non-standalone deployments this walks every frame of the current call stack on each
      /// get. It returns null if any frame's method is declared on a type whose simple name is
      /// DatabaseServerRequestProcessor, and otherwise returns mCurrentConnection. In standalone
      /// deployments the stored value comes back with no stack walk.
      /// </summary>
      public static SqlConnection CurrentConnection
      {
         get
         {
            if (AppConfiguration.Instance.IsStandaloneDeployment == false)
            {
               StackTrace trace = new StackTrace();
               for (int index = 0; index < trace.FrameCount; index++)
               {
                  // The match is on the simple type Name, not the namespace-qualified name, so a
                  // type with this name in any namespace anywhere up the stack triggers the null
                  // result.
                  if (trace.GetFrame(index).GetMethod().DeclaringType.Name == "DatabaseServerRequestProcessor")
                  {
                     return null;
                  }
               }
            }

            return mCurrentConnection;
         }
      }

      /// <summary>
      /// Applies the same stack rule as CurrentConnection to mCurrentTransaction, so from a given
      /// call stack both properties return null or both return their stored values.
      /// </summary>
      public static TransactionWrapper CurrentTransaction
      {
         get
         {
            if (AppConfiguration.Instance.IsStandaloneDeployment == false)
            {
               StackTrace trace = new StackTrace();
               for (int index = 0; index < trace.FrameCount; index++)
               {
                  if (trace.GetFrame(index).GetMethod().DeclaringType.Name == "DatabaseServerRequestProcessor")
                  {
                     return null;
                  }
               }
            }

            return mCurrentTransaction;
         }
      }

      #endregion

      #region Private/Protected Properties

      /// <summary>
      /// Built lazily on the first get and reused afterwards. Keys are dotted control paths under
      /// JobPropertiesForm and values are plain field-name strings; a lookup on a path with no
      /// entry returns null, as Hashtable does.
      /// </summary>
      public static Hashtable FieldProtectionMap
      {
         get
         {
            if (mFieldProtectionMap == null)
            {
               // The table is stored before any entry is added. Hashtable.Add throws
               // ArgumentException on a duplicate key, so a repeated path would fail this first
               // get, and later gets would then return the partly filled table because the null
               // check no longer passes.
               mFieldProtectionMap = new Hashtable();

               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox2.chkActivatePbsLog", "TrackingChanges");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox2.chkMaintainCBSStructure", "IsMaintainingCBSStructure");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox2.chkPayItemLocked", "PayItemLocked");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox2.txtbxPricePrecision", "PricePrecision");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox2.txtMaintainCBSLevel", "MaintainCBSLevel");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox3.txtStandardTax", "StandardTax");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox4.txtDaysPerWeek", "DaysPerWeek");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox4.txtPayHrsPerShift", "PayHoursPerShift");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox4.txtShiftsPerDay", "ShiftsPerDay");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.groupBox4.txtWorkHrsPerShift", "WorkHoursPerShift");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpTracking.rbTrackAccountCode", "IsTrackingByAccount");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpTracking.rbTrackCBSCode", "IsUsingCbsCodes");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpTracking.rbTrackPhaseCode", "IsUsingPhaseCodes");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpWageScales.txtWageScale1", "WageScale1");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpWageScales.txtWageScale2", "WageScale2");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCostBasis.grpWageScales.txtWageScale3", "WageScale3");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.dateEdBidDate", "BidDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.lkupEstimator", "EstimatorUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.lkupUM", "UMUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtBidLocation", "BidLocation");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtBidTime", "BidTime");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtLiquidDamages", "LiquidDamages");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtOpeningType", "OpeningType");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtOwnersEstimate", "OwnersEstimate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtPlanHolders", "PlanHolders");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.groupBoxProposal.txtProposalType", "ProposalType");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.cboTimeMeasure", "TimeMeasure");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.dateEdForecastFinish", "FcastFinish");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.dateEdForecastStart", "FcastStart");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.lkupArchitect", "ArchitectUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.lkupEngineer", "EngineerUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.lkupOwner", "OwnerUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtContractDuration", "ContractDuration");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtCountry", "Country");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtCounty", "County");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtDuration", "Duration");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtJobCity", "City");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtJobLocation", "Location");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtJobType", "Type");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.grpBoxIdentification.txtState", "State");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabCoverSheet.lkupContactLookUpEdit", "RFQContactUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.cmbJobOptState", "OptState");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptBidDueDate", "OptBidDueDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptDemobilizationEndDate", "OptDemobilizationEndDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptMobilizationStartDate", "OptMobilizationStartDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptNew3", "OptNew3Date");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptNew4", "OptNew4Date");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptOutageFinishDate", "OptOutageFinishDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptOutageStartDate", "OptOutageStartDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptPrepareDate", "OptPrepareDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.dtJobOptProposalExpirationDate", "OptProposalExpirationDate");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptBidType", "OptBidTypeTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptCustomer", "OptCustomerTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptDistrictOffice", "OptDistrictOfficeTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptEstimator", "OptEstimatorTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptJobStatus", "OptJobStatusTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptNew2", "OptNew2TagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.lkupJobOptSalesOffice", "OptSalesOfficeTagUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptCity", "OptCity");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptNew5", "OptNew5");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptNewContract", "OptNewContract");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptOldContract", "OptOldContract");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptPlant", "OptPlant");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptSWO", "OptSWO");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabOptional.grpTags.txtJobOptWorkDays", "OptWorkDays");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupAdHoc", "BillingMarkupAdHoc");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupInstalledEquip", "BillingMarkupInstalledEquip");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupLabor", "BillingMarkupLabor");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupMaterial", "BillingMarkupMaterial");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupOwnedEquip", "BillingMarkupOwnedEquip");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupRentedEquip", "BillingMarkupRentedEquip");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupSubcontract", "BillingMarkupSubcontract");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupSupply", "BillingMarkupSupply");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabPayTerms.grpBillingMarkups.txtBillingMarkupUnique", "BillingMarkupUnique");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.groupBox5.txtDBE", "DBE");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.groupBox5.txtMBE", "MBE");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.groupBox5.txtOBE1", "OBE1");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.groupBox5.txtOBE2", "OBE2");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.groupBox5.txtWBE", "WBE");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgMinoritySetup.lkupCertificationAuthority", "CertificationAuthorityUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgOverVw.lkupStatus", "StatusUID");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgOverVw.txtDescription", "Description");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgOverVw.txtNotes", "Notes");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgSecurity.grpEstimateProtection.chkIsProtectionEnabled", "IsProtectionEnabled");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgSecurity.grpEstimateProtection.txtProtectionPassword", "ProtectionPassword");
               mFieldProtectionMap.Add("JobPropertiesForm.tabJobRecForm.tabpgSecurity.grpUserAccess.chkRestrictUsers", "RestrictAccess");
               // These last two keys sit under tabMain rather than tabJobRecForm, so a lookup must
               // use the exact path prefix shown.
               mFieldProtectionMap.Add("JobPropertiesForm.tabMain.tabpgOverVw.txtAutoArchiveFilename", "AutoArchiveFilename");
               mFieldProtectionMap.Add("JobPropertiesForm.tabMain.tabpgOverVw.txtCode", "Code");
            }

            return mFieldProtectionMap;
         }
      }

      /// <summary>
      /// These constants are String.Format templates. Here {0} is a procedure name placed inside
      /// object_id(N'dbo.{0}'), and types P and PC are matched; the query yields a single 1 or 0,
      /// which suits ExecuteScalar.
      /// </summary>
      public const string IfStoredProcedureExistsFormat = "SELECT CASE WHEN EXISTS(SELECT * FROM dbo.sysobjects WHERE id = object_id(N'dbo.{0}') AND type in (N'P', N'PC')) THEN 1 ELSE 0 END";
      /// <summary>
      /// Same shape as the procedure check, but it matches on xtype FN, IF or TF, which covers
      /// scalar, inline and table-valued functions.
      /// </summary>
      public const string IfFunctionExistsFormat = "SELECT CASE WHEN EXISTS(SELECT * FROM dbo.sysobjects WHERE id = object_id(N'dbo.{0}') AND xtype in (N'FN', N'IF', N'TF')) THEN 1 ELSE 0 END";
      /// <summary>
      /// {0} is the table name and {1} the column name, both placed inside quoted literals and
      /// matched only against user tables (xtype 'U'). For example, formatting with "Jobs" and
      /// "Code" yields 1 only if dbo's user table Jobs has a Code column.
      /// </summary>
      public const string IfColumnExistsFormat = "SELECT CASE WHEN EXISTS(SELECT * FROM dbo.sysobjects o inner join dbo.syscolumns c on o.id = c.id WHERE o.xtype = 'U' and o.Name = '{0}' and c.Name = '{1}') THEN 1 ELSE 0 END";
      /// <summary>
      /// {0} is the table and {1} the constraint name, so the constraint name must be known
      /// beforehand.
      /// </summary>
      public const string DropConstraintFormat = "ALTER TABLE dbo.{0} DROP CONSTRAINT {1}";
      public const string DropTriggerFormat = "DROP TRIGGER dbo.{0}";
      /// <summary>
      /// Uses the table.index form of DROP INDEX, with {0} as the table and {1} as the index.
      /// </summary>
      public const string DropIndexFormat = "DROP INDEX dbo.{0}.{1}";
      /// <summary>
      /// Only {0} (the table) is used. The key is always on a column named UID and is nonclustered,
      /// which leaves the clustered slot free for CreateClusteredIndexFormat.
      /// </summary>
      public const string CreateNonClusteredPrimaryKeyFormat = "ALTER TABLE dbo.{0} ADD PRIMARY KEY NONCLUSTERED (UID ASC) ON [PRIMARY]";
      /// <summary>
      /// The index name comes from the column alone. Formatting with "Jobs" and "Code" gives CREATE
      /// CLUSTERED INDEX IX_Code ON dbo.Jobs (Code ASC) ON [PRIMARY].
      /// </summary>
      public const string CreateClusteredIndexFormat = "CREATE CLUSTERED INDEX IX_{1} ON dbo.{0} ({1} ASC) ON [PRIMARY]";
      public const string CreateNonClusteredIndexFormat = "CREATE NONCLUSTERED INDEX IX_{1} ON dbo.{0} ({1} ASC) ON [PRIMARY]";
      /// <summary>
      /// WITH FULLSCAN reads every row of the table rather than a sample, so it costs time on large
      /// tables.
      /// </summary>
      public const string UpdateStatisticsFormat = "UPDATE STATISTICS dbo.{0} WITH FULLSCAN";

      /// <summary>
      /// Returns three cached arrays, one each for amount, boolean and guid determinants; each is
      /// indexed by new position and holds the old index. Only the amount map is null-checked,
      /// because all three are assigned together. The out values are the cached arrays themselves,
      /// so a caller that writes into one changes what every later caller receives.
      /// </summary>
      public static void GetDeterminantMaps(
         out int[] amountIndexMap,
         out int[] boolIndexMap,
         out int[] guidIndexMap)
      {
         if (mAmountDeterminantMap == null)
         {
            // The string names the private GetBidMasterDeterminantMaps method below, and its
            // string[][] result is cast here. Slots 0, 1 and 2 must stay in amount, bool, guid
            // order to match the assignments that follow.
            string[][] maps = (string[][]) DataAccessManager.RequestDatabaseWork(typeof(NonFactoryUpgrade), "GetBidMasterDeterminantMaps");

            mAmountDeterminantMap = CreateDeterminantMap(maps[0]);
            mBoolDeterminantMap = CreateDeterminantMap(maps[1]);
            mGuidDeterminantMap = CreateDeterminantMap(maps[2]);
         }

         amountIndexMap = mAmountDeterminantMap;
         boolIndexMap = mBoolDeterminantMap;
         guidIndexMap = mGuidDeterminantMap;
      }

      /// <summary>
      /// Turns "old-new" strings into an array where map[new] = old and untouched slots map to
      /// themselves. An empty input gives an empty array. An entry that is not two integers joined
      /// by '-' throws FormatException or IndexOutOfRangeException.
      /// </summary>
      private static int[] CreateDeterminantMap(string[] stringMap)
      {
         // The map is sized by the largest new index. Any slot that no entry names maps to
         // itself.
         int size = 0;
         foreach (string value in stringMap)
         {
            // The size comes from the part after the dash; for example, with entries "3-6" and
            // "5-2" the largest new index is 6, so the size is 7.
            size = Math.Max(size, int.Parse(value.Split('-')[1]) + 1);
         }
         int[] map = new int[size];
         for (int slot = 0; slot < size; slot++)
         {
            map[slot] = slot;
         }

         foreach (string value in stringMap)
         {
            string[] values = value.Split('-');
            int oldIndex = int.Parse(values[0]);
            int newIndex = int.Parse(values[1]);
            // If two entries share a new index, the later one wins. The guid defaults
            // {"0-1","1-0"} give a size of 2, map[1]=0 and map[0]=1, so the result is [1,0].
            map[newIndex] = oldIndex;
         }

         return map;
      }

      /// <summary>
      /// Reads determinant UIDs from the bid master database, groups them by data type, and reports
      /// each determinant whose stored Index differs from its position in its group. The result is
      /// three string arrays of "old-new" pairs.
      /// </summary>
      private static string[][] GetBidMasterDeterminantMaps()
      {
         // Find the indicies for all the types so we only have to run through the list once.
         ArrayList doubleTypeUIDList = new ArrayList();
         ArrayList boolTypeUIDList = new ArrayList();
         ArrayList guidTypeUIDList = new ArrayList();
         using (SqlConnection conn = DataAccessManager.GetBidMasterConnection())
         using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("SELECT UID,Type FROM CostCategoriesAndDeterminants WHERE Type > 1", conn))
         using (SqlDataReader reader = cmd.ExecuteReader())
         {
            // A UID's position within its list is set by the order the reader returns rows, and
            // that position later serves as the new index.
            while (reader.Read())
            {
               int uid = reader.GetInt32(0);
               Determinant.DataType type = (Determinant.DataType) reader.GetInt32(1);
               if (type == Determinant.DataType.Double)
               {
                  doubleTypeUIDList.Add(uid);
               }
               else if (type == Determinant.DataType.Boolean)
               {
                  boolTypeUIDList.Add(uid);
               }
               else if (type == Determinant.DataType.Guid)
               {
                  guidTypeUIDList.Add(uid);
               }
            }
         }

         // Hashtable keys here are ArrayList instances, which compare by reference. Each input
         // list therefore finds its own output list even when two input lists have equal contents,
         // such as both being empty.
         Hashtable table = new Hashtable();
         ArrayList amountList = new ArrayList();
         ArrayList boolList = new ArrayList();
         ArrayList guidList = new ArrayList();
         table.Add(doubleTypeUIDList, amountList);
         table.Add(boolTypeUIDList, boolList);
         table.Add(guidTypeUIDList, guidList);

         // The lists are processed in the order double, bool, guid. Each output list receives
         // pairs only for its own type.
         foreach (ArrayList uidList in new object[] {doubleTypeUIDList, boolTypeUIDList, guidTypeUIDList})
         {
            ArrayList map = (ArrayList) table[uidList];
            for (int index = 0; index < uidList.Count; index++)
            {
               // Only mismatches are recorded, as "det.Index-index". A determinant with Index 5
               // found at position 2 gives "5-2", and CreateDeterminantMap then sets map[2]=5.
               Determinant det = CostCategoryManager.GetDeterminantByUID(((int) uidList[index]));
               if (det.Index != index)
               {
                  map.Add(String.Format("{0}-{1}", det.Index, index));
               }
            }
         }

         // default to the master indexes if we didn't actually find anything
         if (amountList.Count == 0 && boolList.Count == 0 && guidList.Count == 0)
         {
            // These defaults apply whenever all three lists are empty. That includes the case
            // where rows were found but every Index already equalled its position, so a fully
            // matching database still receives these tables. In the amount table, old 0–25 move to
            // new 3–28 and old 26, 27 and 28 move to new 1, 2 and 0. This gives 29 slots with
            // map[0]=28, map[1]=26 and map[3]=0.
            amountList.AddRange(new string[]
            {
               "0-3",
               "1-4",
               "2-5",
               "3-6",
               "4-7",
               "5-8",
               "6-9",
               "7-10",
               "8-11",
               "9-12",
               "10-13",
               "11-14",
               "12-15",
               "13-16",
               "14-17",
               "15-18",
               "16-19",
               "17-20",
               "18-21",
               "19-22",
               "20-23",
               "21-24",
               "22-25",
               "23-26",
               "24-27",
               "25-28",
               "26-1",
               "27-2",
               "28-0"
            });

            // In the bool table, old 0–41 move to new 19–60, old 42–58 move to new 2–18, and old
            // 59 and 60 move to new 0 and 1. This gives 61 slots, with map[19]=0 and map[0]=59.
            boolList.AddRange(new string[]
            {
               "0-19",
               "1-20",
               "2-21",
               "3-22",
               "4-23",
               "5-24",
               "6-25",
               "7-26",
               "8-27",
               "9-28",
               "10-29",
               "11-30",
               "12-31",
               "13-32",
               "14-33",
               "15-34",
               "16-35",
               "17-36",
               "18-37",
               "19-38",
               "20-39",
               "21-40",
               "22-41",
               "23-42",
               "24-43",
               "25-44",
               "26-45",
               "27-46",
               "28-47",
               "29-48",
               "30-49",
               "31-50",
               "32-51",
               "33-52",
               "34-53",
               "35-54",
               "36-55",
               "37-56",
               "38-57",
               "39-58",
               "40-59",
               "41-60",
               "42-2",
               "43-3",
               "44-4",
               "45-5",
               "46-6",
               "47-7",
               "48-8",
               "49-9",
               "50-10",
               "51-11",
               "52-12",
               "53-13",
               "54-14",
               "55-15",
               "56-16",
               "57-17",
               "58-18",
               "59-0",
               "60-1"
            });

            // The two guid indexes swap places, giving the map [1,0].
            guidList.AddRange(new string[]
            {
               "0-1",
               "1-0"
            });
         }

         // The array order of amount, bool, guid is what GetDeterminantMaps reads as maps[0],
         // maps[1] and maps[2].
         return new string[][]
         {
            (string[]) amountList.ToArray(typeof(string)),
            (string[]) boolList.ToArray(typeof(string)),
            (string[]) guidList.ToArray(typeof(string))
         };

      }

      /// <summary>
      /// Returned by CurrentConnection unless the stack check hides it.
      /// </summary>
      private static SqlConnection mCurrentConnection;
      /// <summary>
      /// Returned by CurrentTransaction under the same stack rule.
      /// </summary>
      private static TransactionWrapper mCurrentTransaction;
      /// <summary>
      /// Stays null until the first FieldProtectionMap get.
      /// </summary>
      private static Hashtable mFieldProtectionMap;
      /// <summary>
      /// These three caches are filled together by GetDeterminantMaps, and null means not yet
      /// loaded. The index is the new position and the value is the old index.
      /// </summary>
      private static int[] mAmountDeterminantMap;
      private static int[] mBoolDeterminantMap;
      private static int[] mGuidDeterminantMap;

      #endregion

      #region Support Methods

      /// <summary>
      /// Lets one SqlCommand run a series of statements. Setting CommandText leaves any Parameters
      /// already on the command attached, so they carry over to the next statement.
      /// </summary>
      private static void SetCommandText(SqlCommand command, string text)
      {
         command.CommandText = text;
      }

      /// <summary>
      /// Returns the number of rows affected. For DDL, such as the drop and create templates above,
      /// SqlCommand.ExecuteNonQuery returns -1.
      /// </summary>
      private static int ExecuteNonQuery(SqlCommand command, string text)
      {
         SetCommandText(command, text);
         return command.ExecuteNonQuery();
      }

      /// <summary>
      /// Runs whatever text and parameters are already on the command.
      /// </summary>
      private static int ExecuteNonQuery(SqlCommand command)
      {
         return command.ExecuteNonQuery();
      }

      /// <summary>
      /// Returns the first column of the first row, or null when no rows come back. With the
      /// If*ExistsFormat queries the result is a boxed 1 or 0.
      /// </summary>
      private static object ExecuteScalar(SqlCommand command, string text)
      {
         SetCommandText(command, text);
         return command.ExecuteScalar();
      }

      /// <summary>
      /// The caller owns the returned reader and must close it. Without MARS, an open reader blocks
      /// any other command on the same connection, including later calls to these helpers.
      /// </summary>
      private static SqlDataReader ExecuteReader(SqlCommand command, string text)
      {
         SetCommandText(command, text);
         return command.ExecuteReader();
      }

      #endregion
   }
}
