/*
 * Creates, loads, upgrades, restores and maintains the employment rows that tie resources and
 * resource assemblies to cost items, through one shared factory instance. A nested command chooses
 * which employment subclass to build from the arguments it was given, and
 * CreateExistingBusinessObject makes the same choice for stored rows. Once a job is loaded, the
 * factory listens for resource, resource cost and workers' comp override updates and pushes those
 * changes onto matching employments, their cost items and utilization totals. While a batch is
 * open, utilization recalculations are queued per job and run once when the batch ends. Copy
 * inserts and deletes renumber employments within each cost item as 1, 2, 3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Configuration = TalvoNix.UtilityServices.Configuration;
using Action=TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices 
{
	/// <summary>
	/// EmploymentFactory is a singleton class that manages the overall collection
	/// of all Employment BusinessObject instances. An employment object is created
	/// when it is used on the CostBreakdownServices.CostItem or from an assembly.
	/// </summary>
	public class EmploymentFactory : BusinessObjectFactory 
	{
		/// <summary>
		/// Name of the sort column offered to callers; ReorderEmployments rewrites the RowNumber
		/// values it sorts on as 1..n within each cost item.
		/// </summary>
		public static readonly String DefaultSort = "RowNumber";
		/// <summary>
		/// The only instance, since the constructor is private; Initialize must run before use so
		/// that Init binds it to the ResourceEmployments table.
		/// </summary>
		private static readonly EmploymentFactory mInstance = new EmploymentFactory();

		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand 
		{
			public GetCommand() 
			{
			}
		}


		/// <summary>
		/// Holds the arguments of one CreateEmployment overload until the base factory asks for the
		/// new object. Each constructor fills a different subset of fields, and NewBusinessObject
		/// infers the subclass from which of them are set.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand 
		{
			Job mJob;
			CostItem mCostItem;
			Resource mResource;
			ResourceAssembly mAssembly;
			double mAssemblyQuantity;
			/// <summary>
			/// These stay null unless the matching constructor sets them; NewBusinessObject tests
			/// them against null to pick a branch.
			/// </summary>
			Employment mParentEmployment = null;
			Employment mOwnerEmployment = null;
			String mDescription = null;


			//Creates Resource Employment while editing the CostItem.
			public CreateCommand(Job job, String description, CostItem costItem) 
			{
				mJob = job;
				mDescription = description;
				mCostItem = costItem;
			}

			//Creates Resource Employment while editing the CostItem.
			public CreateCommand(Job job, Resource resource, CostItem costItem) 
			{
				mJob = job;
				mResource = resource;
				mCostItem = costItem;
			}

			//Creates Assembly Employment on ResourceEmployment which is a MaintenanceLabor, added with AssemblyEmployment
			public CreateCommand(Job job, Employment ownerEmployment, ResourceAssembly assembly, double quantity, CostItem costItem) 
			{
				mJob = job;
				mOwnerEmployment = ownerEmployment;
				mAssembly = assembly;
				mAssemblyQuantity = quantity;
				mCostItem = costItem;
			}

			//Creates Assembly Employment while editing the CostItem.
			public CreateCommand(Job job, ResourceAssembly assembly, double quantity, CostItem costItem) 
			{
				mJob = job;
				mAssembly = assembly;
				mAssemblyQuantity = quantity;
				mCostItem = costItem;
			}

			//Creates Resource Employment while editing an AssemblyEmployment.
			public CreateCommand(Job job, Resource resource, Employment parentEmployment, CostItem costItem) 
			{
				mJob = job;
				mResource = resource;
				mCostItem = costItem;
				mParentEmployment = parentEmployment;
			}

			protected Job GetJob() { return mJob; }
			/// <summary>
			/// Branches are tried in a fixed order: description, then owner with assembly, then
			/// resource, then assembly alone, then a resourceless fallback. The first match wins,
			/// so a command carrying both a resource and an assembly would build a resource
			/// employment.
			/// </summary>
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) 
			{
				Employment employment = null;
				// A non-null description overrides everything else and produces an employment with
				// no resource and no parent. If a caller passes a null description, this branch is
				// skipped and the final else builds the same resourceless employment, only without
				// a description.
				if(mDescription != null)
				{
					employment = new ResourceEmployment(mJob, null, mCostItem, null, (EmploymentFactory)factory);
					employment.Description = mDescription; 
				}
				else if(mOwnerEmployment != null && mAssembly != null)					
				{
					// Only the five-argument constructor sets both an owner and an assembly, so
					// only that overload reaches the maintenance labor assembly type.
					employment = new MaintenanceLaborAssemblyEmployment(mJob, mOwnerEmployment, mAssembly, mAssemblyQuantity, mCostItem, (EmploymentFactory)factory); 
				}
				else if(mResource != null)
				{
					// A resource placed under a maintenance labor assembly employment becomes the
					// maintenance labor variant. Under any other parent, or with no parent, it
					// becomes a plain resource employment.
					if(mParentEmployment is MaintenanceLaborAssemblyEmployment)
						employment = new MaintenanceLaborResourceEmployment(mJob, mResource, mCostItem, mParentEmployment, (EmploymentFactory)factory); 
					else
						employment = new ResourceEmployment(mJob, mResource, mCostItem, mParentEmployment, (EmploymentFactory)factory);
				}
				else if(mAssembly != null)
				{
					employment = new AssemblyEmployment(mJob, mAssembly, mAssemblyQuantity, mCostItem, (EmploymentFactory)factory);
				}
				else
				{
					// CreateDefaultBusinessObject lands here because it passes a null resource.
					// The result is a resource employment with no resource, kept under whatever
					// parent was supplied.
					employment = new ResourceEmployment(mJob, null, mCostItem, mParentEmployment, (EmploymentFactory)factory); 
				}


				return employment;
			}

			public override bool IsAlwaysCreateNew 
			{
				get { return true; }
			}
		}

		/// <summary>
		/// Binds the singleton to its table using a blank Employment as the prototype and registers
		/// a fast lookup on QuantityRollUpUID. Call this once, before GetFactory is used.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new Employment(), "ResourceEmployments");
			// quantity between planning and costing
			mInstance.AddFastLookup(mInstance.GetColumnInfo("QuantityRollUpUID"));

			// The virtual columns are added in the manager's Initialized handler, not here, so the
			// CostItemFactory column list is read only when that event fires. Each added column
			// gets its value from the employment's cost item, and any non-employment object maps
			// to null.
			BusinessObjectManager.Instance.Initialized += delegate(object o, EventArgs e)
			{
				// Add virtual columns from CostItemFactory with new filter by columns
				String[] colsToAdd = CostItemFactory.GetFactory().ColumnNames.Where(s => CostItemGUIUtils.IsFilterByColumn(s) || CostItemGUIUtils.IsWbsColumn(s) ||
					s == "LastChanged" || s == "LastChangedBy").ToArray();
				GetFactory().AddVirtualColumns(CostItemFactory.GetFactory(), x => (x is Employment) ? ((Employment)x).CostItem : null, colsToAdd);
			};			
		}


		/// <summary>
		/// Per-job sorted queues of resources and assemblies whose utilization totals must be
		/// recomputed when the current batch ends. UpdateTotalEmploymentQuantity adds to them
		/// during a batch and EndBatchOperationEx drains them. A job has queues only between
		/// PostJobLoaded and HandleJobClosing; outside that window, requests to queue are silently
		/// dropped.
		/// </summary>
		private Dictionary<Job,List<Resource>> mUpdateResourceUtilizationCountByJob = new Dictionary<Job,List<Resource>>();
		private Dictionary<Job,List<ResourceAssembly>> mUpdateAssemblyUtilizationCountByJob = new Dictionary<Job,List<ResourceAssembly>>();
		/// <summary>
		/// InsertBusinessObjects sets this to the user's adjust-member-quantities answer for the
		/// length of one insert and restores the previous value in its finally block.
		/// </summary>
		internal bool mAdjustAssemblyMemberQuantities = false;
		internal bool mIgnoreUpdateDefaultSetup = false;
		/// <summary>
		/// HandleJobClosing removes the entry for a job when that job closes.
		/// </summary>
		private Hashtable mStartedCostItemBatchByJob = new Hashtable();


		/// <summary>
		/// Private so that mInstance remains the only instance.
		/// </summary>
		private EmploymentFactory() : base() 
		{
		}


		public override Type GetRegisterDialogType ()
		{
			return typeof(ResourceEmploymentRegisterDialog);
		}

		/// <summary>
		/// Runs the base setup first, then ties the enabled state of UnitOfMeasureUID to
		/// ResourceUID, and of ActualWorkHours to both CostDriverUID and IsHourly.
		/// </summary>
		protected override void PostInit()
		{
			base.PostInit();
			AddEnablingDependency("ResourceUID", new String[] { "UnitOfMeasureUID" });
			AddEnablingDependency("CostDriverUID", new String[] { "ActualWorkHours" });
			AddEnablingDependency("IsHourly", new String[] { "ActualWorkHours" });
		}

		/// <summary>
		/// Copies two column positions into static fields on Employment so employments can read
		/// those values by index. mColumnValueIndices must already be filled; if either column is
		/// missing, unboxing the null lookup throws.
		/// </summary>
		protected override void CacheColumnIndices()
		{
			Employment.mQuantityRollUpUIDColumnIndex = (int)mColumnValueIndices["QuantityRollUpUID"];
			Employment.mCostItemUIDColumnIndex = (int)mColumnValueIndices["CostItemUID"];
			base.CacheColumnIndices();
		}

		public static EmploymentFactory GetFactory()
		{
			return mInstance;
		}

		public override String ToString()
		{
			return "Resource on Cost Item";
		}


		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer() { return new EmploymentFactoryActionConsumer(this); }

		/// <summary>
		/// Hides the EditNew action only in the form interface. Every other action and interface
		/// keeps the visibility the caller passed in.
		/// </summary>
		protected override void VerifyIsActionVisible(Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible) 
		{
			if (action.Identifier == "EditNew" && chosenInterface == InterfaceFlags.Form)
			{
				isVisible = false;
			}
		}

		/// <summary>
		/// An employment batch opens a cost item batch before it starts and closes it after it
		/// ends, so the cost item batch encloses the employment batch.
		/// </summary>
		protected override void BeforeBeginBatchOperation(Job job) { CostItemFactory.GetFactory().BeginBatchOperation(job); }
		protected override void AfterEndBatchOperation(Job job) { CostItemFactory.GetFactory().EndBatchOperation(job); }
		/// <summary>
		/// Runs the utilization recalculations deferred during the batch: all queued resources,
		/// then all queued assemblies, each group inside a batch on its own factory. Each queue is
		/// then cleared so the next batch starts empty. Example: if three employments of one
		/// resource changed unit during the batch, the sorted queue holds that resource once and it
		/// is recomputed once here.
		/// </summary>
		protected override void EndBatchOperationEx(Job job)
		{
			List<Resource> resources;
			if (mUpdateResourceUtilizationCountByJob.TryGetValue(job, out resources))
			{
				if (resources != null && resources.Count > 0)
				{
					using (new BatchHelper(job, ResourceFactory.GetFactory()))
					{
						foreach (Resource resource in resources)
						{
							UpdateTotalEmploymentQuantity(job, resource);
						}
					}
					resources.Clear();
				}
			}

			List<ResourceAssembly> assemblies;
			if (mUpdateAssemblyUtilizationCountByJob.TryGetValue(job, out assemblies))
			{
				if (assemblies != null && assemblies.Count > 0)
				{
					using (new BatchHelper(job, ResourceAssemblyFactory.GetFactory()))
					{
						foreach (ResourceAssembly assembly in assemblies)
						{
							UpdateTotalEmploymentQuantity(job, assembly);
						}
					}
					assemblies.Clear();
				}
			}
		}

		/// <summary>
		/// Employments nest under other employments through ParentUID, so the main child factory is
		/// this factory and the main relation is the self relation on that column.
		/// </summary>
		public override BusinessObjectFactory MainChildFactory { get { return this; } }

		public override BusinessObjectRelation MainRelation { get { return GetChildRelation(BusinessObjectFactory.BuildDataRelationName(this, this, "ParentUID")); } }

		/// <summary>
		/// Rewrites raw rows of a job saved by an older build before objects are created from them.
		/// Each repair after the first loop runs only when the saved version is older than the
		/// threshold in its check. A job at the current version therefore goes through only the
		/// first loop.
		/// </summary>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			DataTable employmentCostTable = table.DataSet.Tables[EmploymentCostFactory.GetFactory().TableName];

			//Employments of a resource that are not delta take their costs from the resource;
			//delete any cost rows stored under them
			foreach(DataRow rsrc in table.Rows)
			{
				// Example: a row with a resource and IsDelta false has every EmploymentCost row
				// whose ResourceEmploymentUID equals its UID deleted. Delta rows and rows without
				// a resource keep their cost rows.
				bool isDelta = DataAccessManager.GetSafeDbBool(rsrc["IsDelta"]);
				Guid resourceUID = DataAccessManager.GetSafeDbGuid(rsrc["ResourceUID"]);
				//If it was a resource row and is not delta, delete its cost rows.
				if(!isDelta && resourceUID != Guid.Empty)
				{
					Guid deltaEmploymentUID = DataAccessManager.GetSafeDbGuid(rsrc["UID"]);
					DataRow[] costRows = employmentCostTable.Select("ResourceEmploymentUID=" + DataAccessManager.PrepForSql(deltaEmploymentUID));
					foreach(DataRow deltaCostRow in costRows)
					{
						deltaCostRow.Delete();
					}
				}
			}

			//2003.2.2:
			//
			//In 2003.2.2, maintenance labor and tax rows were no longer contained as child rows of the equipment, sub-bid, or
			//tax/bond/insurance rows; however, the various cost components were under the maintenance labor cost rows, which are
			//entered via the master estimate form.  On reloading this data, an error is thrown because the ResourceAssemblyMember rows
			//are not found under the employment row, which is the primary key of the EmploymentCost row.
			//
			//Code detailed below: go through all the member rows to determine which ones have RA Employments
			//as their parents; create a dictionary that maps parent RA's to child MLA's; then go through the RA's and do a BFS
			//traversal of the dictionary, where we move every child row to be a child of its parent.

			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.2.2") && originalVersionNumber.IndexOf("2004.1.5") < 0)
			{
				// Groups the live rows that carry both an assembly and a cost item, keyed by
				// assembly UID, then cost item UID, then resource UID. Rows with no resource fall
				// under the Guid.Empty key.
				Dictionary<Guid,Dictionary<Guid,Dictionary<Guid,ArrayList>>> assemblyRowMap = new Dictionary<Guid,Dictionary<Guid,Dictionary<Guid,ArrayList>>>();
				foreach (DataRow memberRow in table.Rows)
				{
					if(memberRow.RowState != DataRowState.Deleted && memberRow.RowState != DataRowState.Detached)
					{
						Guid resourceAssemblyUID = DataAccessManager.GetSafeDbGuid(memberRow["ResourceAssemblyUID"]);
						Guid costItemUID = DataAccessManager.GetSafeDbGuid(memberRow["CostItemUID"]);
						Guid resourceUID = DataAccessManager.GetSafeDbGuid(memberRow["ResourceUID"]);

						if (resourceAssemblyUID != Guid.Empty && costItemUID != Guid.Empty)
						{
							if (!assemblyRowMap.ContainsKey(resourceAssemblyUID))
							{
								assemblyRowMap[resourceAssemblyUID] = new Dictionary<Guid,Dictionary<Guid,ArrayList>>();
							}
							Dictionary<Guid,Dictionary<Guid,ArrayList>> costItemMap = assemblyRowMap[resourceAssemblyUID];
							if (!costItemMap.ContainsKey(costItemUID))
							{
								costItemMap[costItemUID] = new Dictionary<Guid,ArrayList>();
							}
							Dictionary<Guid,ArrayList> resourceMap = costItemMap[costItemUID];
							if (!resourceMap.ContainsKey(resourceUID))
							{
								resourceMap[resourceUID] = new ArrayList();
							}
							ArrayList employmentRows = resourceMap[resourceUID];
							employmentRows.Add(memberRow);
						}

						// Early 2004 releases had no default value set for EmploymentType.
						// This change sets that column appropriately.
						memberRow["EmploymentType"] = (int)Employment.EmploymentTypes.ResourceEmployment;
					}
				}

				if (assemblyRowMap.Count > 0)
				{
					// if any orphans are detected while processing, just keep processing until the 
					// no orphans are left - this handles grand-orphans and such
					ArrayList orphansFixed = new ArrayList();

					DataTable ccrTable = table.DataSet.Tables[ResourceAssemblyMemberFactory.GetFactory().TableName];
					foreach (Guid raUID in assemblyRowMap.Keys)
					{
						// The assembly's member rows supply the resources that belong under it.
						// Only employment rows whose resource matches one of these members are
						// moved.
						DataRow[] ccrRows = ccrTable.Select("ResourceAssemblyUID=" + DataAccessManager.PrepForSql(raUID));
						Dictionary<Guid,Dictionary<Guid,ArrayList>> costItemAssemblyMap = (Dictionary<Guid,Dictionary<Guid,ArrayList>>)assemblyRowMap[raUID];

						foreach (Guid costItemUID in costItemAssemblyMap.Keys)
						{
							Dictionary<Guid,ArrayList> resourceEmploymentChildMap = (Dictionary<Guid,ArrayList>)costItemAssemblyMap[costItemUID];

							// while this is true we are still fixing orphans
							int previousOrphansFixed = 0;
							// Each pass creates a parent row lazily, at the first unmoved child,
							// and the loop repeats while a pass moved something. The first pass
							// moves every matching row, so the second finds none and ends the
							// loop. If CreateAssemblyEmploymentRow returns null because the
							// assembly or cost item row is missing, nothing moves and the loop
							// stops after one pass.
							do
							{
								previousOrphansFixed = orphansFixed.Count;

								// locate an RA member that still has orphans
								DataRow parentRow = null;
								for (int i = 0; i < ccrRows.Length; i++)
								{
									Guid resourceUID = DataAccessManager.GetSafeDbGuid(ccrRows[i]["ResourceUID"]);
									ArrayList childrenToFix;
									resourceEmploymentChildMap.TryGetValue(resourceUID, out childrenToFix);

									if (childrenToFix != null)
									{
										foreach (DataRow childRow in childrenToFix)
										{
											Guid childUID = DataAccessManager.GetSafeDbGuid(childRow["UID"]);
											int index = orphansFixed.BinarySearch(childUID);

											if (index < 0)
											{
												if (parentRow == null)
													parentRow = CreateAssemblyEmploymentRow(table.DataSet, costItemUID, raUID);
												if (parentRow != null)
												{
													childRow["ParentUID"] = parentRow["UID"];
													orphansFixed.Insert(~index, childUID);
												}
											}
										}
									}
								}
							} while (orphansFixed.Count > previousOrphansFixed);
						}
					}
				}
			}


			// 2005.2: "Shell" employments were created when a maintenance labor recourse had an assembly attached to it.
			// This change detects these rows and creates (hopefully) corrected rows
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.2"))
			{
				// Takes rows that have an assembly, a cost item and a resource but no parent,
				// groups them by assembly and cost item, and places each group under one new
				// assembly employment row. Example: three such rows sharing assembly A and cost
				// item C get a single new parent and RowNumber 1, 2 and 3 in selection order.
				DataRow[] orphans = table.Select("ResourceAssemblyUID IS NOT NULL AND CostItemUID IS NOT NULL AND ResourceUID IS NOT NULL AND ParentUID IS NULL");
				if (orphans.Length != 0)
				{
					Hashtable orphanAssemblyMap = new Hashtable();
					foreach (DataRow orphanRow in orphans)
					{
						if (orphanRow.RowState != DataRowState.Deleted && orphanRow.RowState != DataRowState.Detached)
						{
							Guid resourceAssemblyUID = DataAccessManager.GetSafeDbGuid(orphanRow["ResourceAssemblyUID"]);
							Guid costItemUID = DataAccessManager.GetSafeDbGuid(orphanRow["CostItemUID"]);
							if (resourceAssemblyUID != Guid.Empty && costItemUID != Guid.Empty)
							{
								Hashtable costItemAssemblyMap = (Hashtable)orphanAssemblyMap[resourceAssemblyUID];
								if (costItemAssemblyMap == null)
								{
									costItemAssemblyMap = new Hashtable();
									orphanAssemblyMap[resourceAssemblyUID] = costItemAssemblyMap;
								}

								ArrayList rows = (ArrayList)costItemAssemblyMap[costItemUID];
								if (rows == null)
								{
									rows = new ArrayList();
									costItemAssemblyMap[costItemUID] = rows;
								}

								rows.Add(orphanRow);
							}
						}
					}

					if (orphanAssemblyMap.Count > 0)
					{
						foreach (Guid resourceAssemblyUID in orphanAssemblyMap.Keys)
						{
							Hashtable orphanMap = (Hashtable)orphanAssemblyMap[resourceAssemblyUID];
							foreach (Guid costItemUID in orphanMap.Keys)
							{
								ArrayList orphanRows = (ArrayList)orphanMap[costItemUID];
								DataRow shellRow = null;
								int rowNumber = 1;
								foreach (DataRow orphanRow in orphanRows)
								{
									if (shellRow == null)
										shellRow = CreateAssemblyEmploymentRow(table.DataSet, costItemUID, resourceAssemblyUID);
									if (shellRow != null)
									{
										orphanRow["ParentUID"] = shellRow["UID"];
										orphanRow["RowNumber"] = rowNumber++;
									}
								}
							}
						}
					}
				}
			}

			// 2006.2: added cost curves to employments.
			// if no cost curve was selected, that employment should be 'linear'
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2006.2"))
			{
				// Resource rows with no cost curve get the UID of the first curve whose
				// description is Linear. Such a curve row must exist whenever any row qualifies,
				// because indexing an empty result throws.
				DataRow[] employments = table.Select("ResourceUID IS NOT NULL AND CostCurveUID IS NULL");
				if (employments.Length != 0)
				{
					DataRow[] linearRows = table.DataSet.Tables[CostCurveFactory.GetFactory().TableName].Select("Description=" + DataAccessManager.PrepForSql("Linear"));
					foreach (DataRow employment in employments)
					{
						if (employment.RowState != DataRowState.Deleted && employment.RowState != DataRowState.Detached)
							employment["CostCurveUID"] = linearRows[0]["UID"];
					}
				}
			}
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2008.1"))
			{
				// Rows with neither a resource nor an assembly get ResourceTypeUID 0, wherever it
				// was non-zero.
				DataRow[] employments = table.Select("ResourceUID IS NULL AND ResourceAssemblyUID IS NULL AND ResourceTypeUID<>0");
				foreach (DataRow employment in employments)
				{
					if (employment.RowState != DataRowState.Deleted && employment.RowState != DataRowState.Detached)
						employment["ResourceTypeUID"] = 0;
				}
			}

			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.6"))
			{
				// Non-empty PeriodQuantityText values are passed through PeriodQuantityUtil's
				// decimal separator routine. Null and empty strings are left unchanged.
				DataRow[] employments = table.Select("PeriodQuantityText IS NOT NULL");
				foreach (DataRow employment in employments)
				{
					if (employment.RowState != DataRowState.Deleted && employment.RowState != DataRowState.Detached)
					{
						string periodQuantityText = employment["PeriodQuantityText"] as string;
						if (periodQuantityText != null && periodQuantityText.Length > 0)
							employment["PeriodQuantityText"] = PeriodQuantityUtil.FixDecimalSeparator(periodQuantityText);
					}
				}
			}
		}


		/// <summary>
		/// Builds and adds a raw assembly employment row for one cost item and assembly. Unit,
		/// description and tags are copied from the assembly row; account, cost curve, days and
		/// shifts come from the cost item row. Returns null and adds nothing when either row is
		/// missing. A cost driver row described as Fixed must exist, since its first match is used.
		/// </summary>
		private DataRow CreateAssemblyEmploymentRow(DataSet ds, Guid costItemUID, Guid assemblyUID) 
		{
			DataRow row = null;

			DataTable employments = ds.Tables[TableName];
			DataTable assemblies = ds.Tables[ResourceAssemblyFactory.GetFactory().TableName];
			DataTable costItems = ds.Tables[CostItemFactory.GetFactory().TableName];
			DataRow[] costDrivers = ds.Tables[CostDriverFactory.GetFactory().TableName].Select("Description=" + DataAccessManager.PrepForSql("Fixed"));
			DataRow[] assemblyRows = assemblies.Select("UID=" + DataAccessManager.PrepForSql(assemblyUID));
			if (assemblyRows.Length != 0)
			{
				DataRow[] costItemRows = costItems.Select("UID=" + DataAccessManager.PrepForSql(costItemUID));

				if (costItemRows.Length != 0)
				{
					row = employments.NewRow();
					row["UID"] = Guid.NewGuid();
					row["EmploymentType"] = (int)Employment.EmploymentTypes.AssemblyEmployment;
					// RowNumber -1 marks the row as unnumbered. The three-argument GetEmployments
					// skips negative row numbers, and PostJobLoaded reinitializes assembly
					// employments numbered at or below zero while the job is upgrading.
					row["RowNumber"] = -1;
					row ["CostItemUID"] = costItemUID;
					row["ResourceAssemblyUID"] = assemblyUID;
					row["Quantity"] = 1.0;
					row["UnitOfMeasureUID"] = assemblyRows[0]["UnitOfMeasureUID"];
					row["AlternateUnitOfMeasureUID"] = assemblyRows[0]["AlternateUnitOfMeasureUID"];
					row["Description"] = assemblyRows[0]["Description"];
					row["ResourceType"] = "Resource Assembly";
					row["UserTag1UID"] = assemblyRows[0]["Tag1UID"];
					row["UserTag2UID"] = assemblyRows[0]["Tag2UID"];
					row["UserTag3UID"] = assemblyRows[0]["Tag3UID"];
					row["CostDriverUID"] = costDrivers[0]["UID"];
					row["AccountUID"] = costItemRows[0]["DefaultAccountUID"];
					row["CostCurveUID"] = costItemRows[0]["DefaultCostCurveUID"];

					// The cost item's DaysPerPeriod value fills the employment's DaysPerWeek
					// column.
					row["DaysPerWeek"] = costItemRows[0]["DaysPerPeriod"];
					row["ShiftsPerDay"] = costItemRows[0]["ShiftsPerDay"];
					employments.Rows.Add(row);
				}
			}
			return row;
		}

		/// <summary>
		/// Builds a resourceless resource employment on the first default parent. That parent must
		/// be a CostItem or the cast throws; with no default parents, the cost item is null. The
		/// (Resource)null cast selects the resource overload, which reaches the final else of
		/// NewBusinessObject.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job) 
		{
			CostItem costItem = (DefaultParentBusinessObjects != null && DefaultParentBusinessObjects.Count > 0) ? (CostItem)DefaultParentBusinessObjects[0] : null;

				return CreateEmployment(job, (Resource)null, costItem);

		}

		/// <summary>
		/// Each CreateEmployment overload wraps its arguments in a CreateCommand and casts the
		/// result to the type that command builds from those arguments.
		/// </summary>
		public MaintenanceLaborAssemblyEmployment CreateEmployment(Job job, Employment ownerEmployment, ResourceAssembly assembly, double quantity, CostItem costItem) 
		{
			return (MaintenanceLaborAssemblyEmployment)CreateBusinessObject(job, new CreateCommand(job, ownerEmployment, assembly, quantity, costItem), new GetCommand());
		}

		public AssemblyEmployment CreateEmployment(Job job, ResourceAssembly assembly, double quantity, CostItem costItem) 
		{
			return (AssemblyEmployment)CreateBusinessObject(job, new CreateCommand(job, assembly, quantity, costItem), new GetCommand());
		}

		public ResourceEmployment CreateEmployment(Job job, Resource resource, CostItem costItem) 
		{
			return (ResourceEmployment)CreateBusinessObject(job, new CreateCommand(job, resource, costItem), new GetCommand());
		}

		public ResourceEmployment CreateEmployment(Job job, Resource resource, Employment parentEmployment, CostItem costItem) 
		{
			return (ResourceEmployment)CreateBusinessObject(job, new CreateCommand(job, resource, parentEmployment, costItem), new GetCommand());
		}
		/// <summary>
		/// RestoreDeletedEmployment uses this overload for rows with neither a resource nor an
		/// assembly; the description alone selects the first branch of NewBusinessObject.
		/// </summary>
		public ResourceEmployment CreateEmployment(Job job, String description, CostItem costItem) 
		{
			return (ResourceEmployment)CreateBusinessObject(job, new CreateCommand(job, description, costItem), new GetCommand());
		}

		public Employment GetEmployment(Job job, Guid UID) 
		{
			return (Employment)base.GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Returns every employment on the cost item at any nesting level, because top-level rows
		/// and their children all share the CostItemUID column.
		/// </summary>
		public Employment[] GetEmployments(Job job, CostItem costItem) 
		{ 
			return ConvertArray(GetBusinessObjects(job, "CostItemUID", costItem.UID));
		}
		/// <summary>
		/// Keeps only ResourceEmployment instances. RemoveAt(i--) steps back so the element shifted
		/// into slot i is also tested. The result is sorted by Employment's own comparison.
		/// </summary>
		public Employment[] GetResourceEmployments(Job job, CostItem costItem) 
		{ 
			ArrayList takeOffs = new ArrayList(GetBusinessObjects(job, "CostItemUID", costItem.UID));
			for (int i = 0; i < takeOffs.Count; i++)
			{
				if (!(takeOffs[i] is ResourceEmployment))
				{
					takeOffs.RemoveAt(i--);
				}
			}
			takeOffs.Sort();
			return ConvertArray(takeOffs);
		}
		/// <summary>
		/// Keeps only direct children of parentEmployment, meaning ParentUID equals Guid.Empty when
		/// the parent is null. When rowNumber is zero or more, it also drops rows numbered below
		/// it. Example: rowNumber 0 drops shell rows numbered -1, while rowNumber -1 keeps every
		/// row. Removal works on a copy of the fetched list.
		/// </summary>
		public ArrayList GetEmployments(Job job, CostItem costItem, Employment parentEmployment, int rowNumber) 
		{ 
			ArrayList employments =  GetBusinessObjects(job, "CostItemUID", costItem.UID);
			if (employments.Count > 0)
			{
				Guid parentUID = (parentEmployment == null) ? Guid.Empty : parentEmployment.UID;
				employments = new ArrayList(employments);

				for (int i = 0; i < employments.Count; i++)
				{
					if (((Employment)employments[i]).ParentUID != parentUID || (rowNumber >= 0 && ((Employment)employments[i]).RowNumber < rowNumber))
					{
						employments.RemoveAt(i--);
					}
				}
			}
			return employments;
		}
		public ArrayList GetEmployments(Job job, CostItem costItem, Employment parent) 
		{ 
			return GetEmployments(job, costItem, parent, 0);
		}
		/// <summary>
		/// Every employment that references the resource, at any level and on any cost item.
		/// </summary>
		public Employment[] GetEmployments(Job job, Resource resource) 
		{ 
			return ConvertArray(GetBusinessObjects(job, "ResourceUID", resource.UID));
		}


		public override ArrayList GetDependentObjects(Job job, string columnName, BusinessObject parentObject) 
		{
			// Filtering applies only to the ResourceAssemblyUID column; for any other column the
			// base list is returned unchanged.
			ArrayList dependents = base.GetDependentObjects(job, columnName, parentObject);

			// special handeling for when you want to get the AssemblyEmployments
			// of a ResourceAssembly. Because of the way MaintenanceLaborEmployments work, not all 
			// resources refering to a ResourceAssembly have that ResourceAssembby as the source of their
			// cost, so they can't be returned here as an dependent AssemblyEmploymemnt - they are of a 
			// different type
			if (columnName == "ResourceAssemblyUID" && dependents.Count > 0)
			{
				// makes copy of dependents, filtered by AssemblyEmployments
				dependents = new ArrayList(dependents.OfType<AssemblyEmployment>().ToArray());
			}
			return dependents;
		}

		/// <summary>
		/// Throws InvalidCastException if the list holds anything other than employments.
		/// </summary>
		private Employment[] ConvertArray(ArrayList employments) 
		{
			return (Employment[])employments.ToArray(typeof(Employment));
		}


		/// <summary>
		/// Restores every deleted employment in one batch on this factory, using the job of the
		/// first entry, so the list must not be empty. Children of restored assembly employments
		/// are brought back inside RestoreDeletedEmployment rather than in this loop.
		/// </summary>
		protected override void RestoreDeletedObjects(ArrayList undeleteInfos) 
		{
			Hashtable restoredEmployments = new Hashtable();
			using(new BatchHelper(((UndeleteInfo)undeleteInfos[0]).Job, this))
			{

				// create the registered employments
				foreach(UndeleteInfo employmentUndeleteInfo in undeleteInfos)
				{
					// Passing true lets each top-level restore re-evaluate the delta state of its
					// parent, if that parent still exists.
					restoredEmployments[employmentUndeleteInfo] = RestoreDeletedEmployment(employmentUndeleteInfo, true);
				}


				// fix the row number values since they could hvae been changed when the employment
				// was created
				foreach(UndeleteInfo employmentUndeleteInfo in undeleteInfos)
				{
					Employment restoredEmployment = (Employment)restoredEmployments[employmentUndeleteInfo];
					if (restoredEmployment != null)
						restoredEmployment.SetColumnValueDirect("RowNumber", employmentUndeleteInfo.GetColumnValue((int)mColumnValueIndices["RowNumber"]));
				}
			}
		}


		/// <summary>
		/// Rebuilds one employment from saved column values. It first resolves the cost item,
		/// assembly, resource, parent and owner in the current job, then calls the matching
		/// CreateEmployment overload, then writes saved values back in an order where later steps
		/// depend on earlier ones. Returns null when the resource or assembly no longer exists,
		/// when the cost item refuses the employment, or when a resource employment's saved parent
		/// is gone.
		/// </summary>
		private Employment RestoreDeletedEmployment(UndeleteInfo undeleteInfo, bool updateDefaultSetupOnParent) 
		{
			Employment restoredEmployment = null;

			Job job = undeleteInfo.Job;
			Object[] columnValues = undeleteInfo.ColumnValues;

			// get the cost item
			CostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, (Guid)columnValues[(int)mColumnValueIndices["CostItemUID"]]);

			// get the resource assembly
			Guid assemblyUID = (Guid)columnValues[(int)mColumnValueIndices["ResourceAssemblyUID"]];
			ResourceAssembly assembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(job, assemblyUID);

			// get resource filter
			Guid resourceUID = (Guid)columnValues[(int)mColumnValueIndices["ResourceUID"]];
			Resource resource = ResourceFactory.GetFactory().GetResource(job, resourceUID);

			// get parent employment filter
			Guid parentUID = (Guid)columnValues[(int)mColumnValueIndices["ParentUID"]];
			Employment parentEmployment = (Employment)GetEmployment(job, parentUID);
			
			// get owner employment filter
			Guid ownerUID = (Guid)columnValues[(int)mColumnValueIndices["OwnerEmploymentUID"]];
			Employment ownerEmployment = GetEmployment(job, ownerUID);

			// A missing resource or assembly stops the restore. The user sees an error only when
			// interaction is allowed, and null is returned either way.
			if (resourceUID != Guid.Empty && resource == null) 
			{
				if (UIHelper.IsUserInteractionAllowed)
					ErrorHandler.Instance.ShowError(UIContent.EmploymentFactoryErrorCannotRestoreResourceEmployment);
			}
			else if (assemblyUID != Guid.Empty && assembly == null) 
			{
				if (UIHelper.IsUserInteractionAllowed)
					ErrorHandler.Instance.ShowError(UIContent.EmploymentFactoryErrorCannotRestoreAssemblyEmployment);
			}
			else if (assembly == null || costItem.VerifyEmployability(assembly)) 
			{
				if (resource == null || costItem.VerifyEmployability(resource)) 
				{
					String description = (String)columnValues[(int)mColumnValueIndices["Description"]];

					// With neither a resource nor an assembly, the employment is restored by
					// description, and its unit and currency are restored here; resource-based
					// employments skip this step.
					if (assembly == null && resource == null)
					{
						restoredEmployment = CreateEmployment(job, description, costItem);
						restoredEmployment.RestoreGuid("UnitOfMeasureUID", (Guid)columnValues[(int)mColumnValueIndices["UnitOfMeasureUID"]]);
						restoredEmployment.RestoreGuid("CurrencyUID", (Guid)columnValues[(int)mColumnValueIndices["CurrencyUID"]]);
					}
					else if (resource != null) 
					{
						if (parentEmployment != null)
						{
							restoredEmployment = CreateEmployment(job, resource, parentEmployment, costItem);
						}
						else if (parentUID == Guid.Empty)
						{
							restoredEmployment = CreateEmployment(job, resource, costItem);
						}
						if (restoredEmployment != null && assembly != null)
						{
							// this allows a RE with an RA attached to it to be restored
							restoredEmployment.SetColumnValueDirect("ResourceAssemblyUID", assembly.UID);
						}
					}
					else if (ownerEmployment != null)
					{
						restoredEmployment = CreateEmployment(job, ownerEmployment, assembly, 1.0, costItem);
					}
					else
					{
						restoredEmployment = CreateEmployment(job, assembly, 1, costItem);
					}

					if (restoredEmployment != null)
					{
						// The new object has a fresh UID; the saved key and the new UID are passed
						// together to OnBusinessObjectUidChanged.
						Guid newUid = (Guid)columnValues[this.mKeyColumnIndex];
						OnBusinessObjectUidChanged(job, this, newUid, restoredEmployment.UID);

						restoredEmployment.Snapshots = undeleteInfo.Snapshots;


						if(restoredEmployment is ResourceEmployment)
						{
							// Is Delta is a flag in the ResourceEmployment class. 
							// Currently, ResourceEmployment objects whose Resource is null are all considered to be delta.
							if((bool)columnValues[(int)mColumnValueIndices["IsDelta"]] || restoredEmployment.Resource == null)
							{
								EmploymentCostFactory employmentCostFactory = EmploymentCostFactory.GetFactory();
								using (new BatchHelper(job, employmentCostFactory))
								{
									// Only delta or resourceless resource employments have their
									// saved EmploymentCost child rows replayed. Each child row
									// supplies one unit cost per cost category at its own scale,
									// and only values that differ are written. Example: for
									// category 2, the value is read from the child's _UnitCost@2
									// column.
									foreach (UndeleteInfo childInfo in undeleteInfo.ChildUndeleteInfos)
									{
										Object[] childValues = childInfo.ColumnValues;
										
											#region sets unit cost for each category

											String unitCostScaleStringPrefix = "_UnitCost@";
											int scale = (int)childValues[(int)(employmentCostFactory.mColumnValueIndices["Scale"])];

											for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
											{
												double oldUnitCost = (double)childValues[(int)(employmentCostFactory.mColumnValueIndices[unitCostScaleStringPrefix + i])];

												Quantity unitCost = (Quantity)((ResourceEmployment)restoredEmployment).GetUnitCost(scale, i);
												if ( unitCost.StoredValue != oldUnitCost)
												{
													((ResourceEmployment)restoredEmployment).SetUnitCost(scale, i, (double)oldUnitCost);
												}
											}

											#endregion
										}
									}
							}
						}

						// force the costs to update (so we don't have to re-open the job)
						if((bool)columnValues[(int)mColumnValueIndices["IsDelta"]])
						{
							// Hours, currency, account, curve, shifts and days come back only for
							// delta employments. The three scale composites come back only when
							// the employment has more than one scale.
							restoredEmployment.PayHours = (double)columnValues[(int)mColumnValueIndices["PayHours"]];
							restoredEmployment.WorkHours = (double)columnValues[(int)mColumnValueIndices["WorkHours"]];

							restoredEmployment.RestoreGuid("CurrencyUID", (Guid)columnValues[(int)mColumnValueIndices["CurrencyUID"]]);
							restoredEmployment.RestoreGuid("AccountUID", (Guid)columnValues[(int)mColumnValueIndices["AccountUID"]]);
							restoredEmployment.RestoreGuid("CostCurveUID", (Guid)columnValues[(int)mColumnValueIndices["CostCurveUID"]]);

							restoredEmployment.ShiftsPerDay = (double)columnValues[(int)mColumnValueIndices["ShiftsPerDay"]];
							restoredEmployment.DaysPerWeek  = (double)columnValues[(int)mColumnValueIndices["DaysPerWeek"]];

							if (restoredEmployment.NumberOfScales > 1)
							{
								restoredEmployment.Scale1Composite = (double)columnValues[(int)mColumnValueIndices["Scale1Composite"]];
								restoredEmployment.Scale2Composite = (double)columnValues[(int)mColumnValueIndices["Scale2Composite"]];
								restoredEmployment.Scale3Composite = (double)columnValues[(int)mColumnValueIndices["Scale3Composite"]];
							}
						}

						// The cost driver must be restored before the check below, which reads
						// CostDriver.IsDuration. A resource employment with a duration driver
						// keeps its current ActualWorkHours instead of the saved value.
						restoredEmployment.RestoreGuid("CostDriverUID", (Guid)columnValues[(int)mColumnValueIndices["CostDriverUID"]]);
						if(!(restoredEmployment is ResourceEmployment && restoredEmployment.CostDriver.IsDuration))
						{
							restoredEmployment.ActualWorkHours = (double)columnValues[(int)mColumnValueIndices["ActualWorkHours"]];
						}

						restoredEmployment.RestoreGuid("UserTag1UID", (Guid)columnValues[(int)mColumnValueIndices["UserTag1UID"]]);
						restoredEmployment.RestoreGuid("UserTag2UID", (Guid)columnValues[(int)mColumnValueIndices["UserTag2UID"]]);
						restoredEmployment.RestoreGuid("UserTag3UID", (Guid)columnValues[(int)mColumnValueIndices["UserTag3UID"]]);
						
						Quantity quantity = (Quantity)columnValues[(int)mColumnValueIndices["Quantity"]];
						// The saved Quantity belongs to the deleted object, so a new Quantity
						// bound to the restored employment is built from its stored value.
						restoredEmployment.Quantity = new Quantity(restoredEmployment, quantity.StoredValue, ViewDependentValueType.Stored);

						if (restoredEmployment is AssemblyEmployment) 
						{

							// Each member's saved ParentUID is rewritten to the new assembly
							// employment's UID before the recursive restore, so the member
							// resolves the new parent. Passing false keeps each member from
							// re-running UpdateIsDelta on that parent.
							foreach (UndeleteInfo memberInfo in undeleteInfo.ChildUndeleteInfos) 
							{
								((object[])memberInfo.ColumnValues)[(int)mColumnValueIndices["ParentUID"]] = restoredEmployment.UID;
								RestoreDeletedEmployment(memberInfo, false);
							}
						}

						// Takeoff Quantites are not restored, they are 
						// non-quantity based columns. so, on to checking the hours
						if (undeleteInfo.Tag != null && restoredEmployment.CostItem.Hours == 0)
							restoredEmployment.CostItem.SetHours((double)undeleteInfo.Tag);

						// if for some reason our user pref about updating the IsDelta flag 
						// got switched to false, do a forced updated now.
						restoredEmployment.UpdateIsDelta();
						// RowNumber is set after UpdateIsDelta; RestoreDeletedObjects writes it
						// again directly once every employment in the set exists.
						restoredEmployment.RowNumber = (int)columnValues[(int)mColumnValueIndices["RowNumber"]];

						// Binary hours/quantity fields
						restoredEmployment.PeriodQuantityText = (string)columnValues[(int)mColumnValueIndices["PeriodQuantityText"]];
						restoredEmployment.PeriodQuantityOptionID = (int)columnValues[(int)mColumnValueIndices["PeriodQuantityOptionID"]];

						// Recomputes quantities from the period text and the period option, so
						// both must already be set.
						restoredEmployment.UpdateQuantitiesFromPeriods();

						// create input controls if appropriate
						restoredEmployment.CreateInputControls(undeleteInfo.ProtectedColumnNames);

						// force costs and qty's to refresh
						restoredEmployment.SetCostsDirty();	

						// above code handles setting the cost Employment delta status, so just
						// make sure the DefaultSetup flag of the parent is updated in case the above code was canceled
						if (parentEmployment != null && updateDefaultSetupOnParent)
							parentEmployment.UpdateIsDelta();
					}
				}
			}
			return restoredEmployment;
		}

		/// <summary>
		/// Recomputes a resource's utilization totals from all of its employments. While a batch is
		/// open, it instead inserts the resource once into the job's sorted queue for
		/// EndBatchOperationEx. Null and deleted resources are ignored.
		/// </summary>
		public void UpdateTotalEmploymentQuantity(Job job, Resource resource) 
		{		
			if (resource != null && !resource.IsDeleted) 
			{
				if (IsBatchOperationInProgress(job)) 
				{
					if (mUpdateResourceUtilizationCountByJob.ContainsKey(job)) 
					{
						List<Resource> resources = mUpdateResourceUtilizationCountByJob[job];
						int index = resources.BinarySearch(resource);
						if (index < 0) 
						{
							resources.Insert(~index, resource);
						}
					}
				}
				else 
				{
					Employment[] employments = GetEmployments(job, resource);

					// The flag starts false when the resource has no employments at all. Otherwise
					// it starts true and drops to false at the first employment on a detail or
					// plug cost item, so IsSuspended ends true only when employments exist and
					// none of them qualify.
					bool noEmployments = employments.Length != 0;

					double utilizationCount = 0;
					double hoursFromDependents = 0;
					double maintenanceManHours = 0;
					foreach (Employment employment in employments) 
					{
						CostItem costItem = employment.CostItem;

						// Only employments on CBS cost items that are not suspended count. Among
						// them, detail items with a non-zero take-off quantity add to the totals,
						// while plug items count as use but add nothing. Example: detail
						// employments of 5 and 3, with the 3 on a utilization-dependent item, give
						// UtilizationCount 8 and UtilizationCountFromDependents 3.
						if (costItem != null && costItem.IsCBSItem && !costItem.IsSuspended) 
						{
							if (costItem.CostSource.IsDetail && !costItem.IsTakeOffQuantityZero) 
							{
								double quantity = employment.GetEmployedQuantity(false).StoredValue;
								utilizationCount += quantity;
								if (costItem is UtilizationDependentCostItemBase) 
								{
									hoursFromDependents += quantity;
								}
								if (employment is MaintenanceLaborResourceEmployment)
								{
									// Maintenance hours are summed from ActualWorkHours, not from
									// quantity, and only for maintenance labor resource
									// employments.
									maintenanceManHours += employment.ActualWorkHours;
								}
								noEmployments = false;
							}
							else if (costItem.CostSource.IsPlug)
							{
								noEmployments = false;
							}
						}
					}

					resource.UtilizationCount = (Quantity)resource.CreateViewDependentValue("UtilizationCount", utilizationCount, ViewDependentValueType.Stored);
					resource.UtilizationCountFromDependents = (Quantity)resource.CreateViewDependentValue("UtilizationCountFromDependents", hoursFromDependents, ViewDependentValueType.Stored);
					resource.MaintenanceManHours = maintenanceManHours;
					resource.IsSuspended = noEmployments;
				}	
			}
		}

		/// <summary>
		/// Same pattern for an assembly: queued while a batch is open, otherwise summed over its
		/// assembly employments on CBS, non-suspended, detail cost items. Resource employments that
		/// merely carry the assembly UID are excluded by OfType.
		/// </summary>
		public void UpdateTotalEmploymentQuantity(Job job, ResourceAssembly assembly) 
		{		
			if (assembly != null && !assembly.IsDeleted) 
			{
				if (IsBatchOperationInProgress(job)) 
				{
					if (mUpdateAssemblyUtilizationCountByJob.ContainsKey(job)) 
					{
						List<ResourceAssembly> assemblies = mUpdateAssemblyUtilizationCountByJob[job];
						int index = assemblies.BinarySearch(assembly);
						if (index < 0) 
						{
							assemblies.Insert(~index, assembly);
						}
					}
				}
				else 
				{
                    var totals = GetBusinessObjects(job, "ResourceAssemblyUID", assembly.UID)
                        .OfType<AssemblyEmployment>()
                        .Where(employment =>
                        {
                            CostItem costItem = employment.CostItem;
                            return costItem != null && !costItem.IsSuspended && costItem.IsCBSItem && costItem.CostSource.IsDetail;
                        })
                        .Aggregate(new { Quantity = 0.0, Hours = 0.0, HoursFromDependents = 0.0 },
                            ((total, employment) => new
                            {
                                Quantity = (double)total.Quantity + employment.Quantity.StoredValue,
                                Hours = (double)total.Hours + employment.GetUtilizationHours(),
                                HoursFromDependents = (double)total.HoursFromDependents + (employment.CostItem is UtilizationDependentCostItemBase ? employment.GetUtilizationHours() : 0)
                            }));

					// The three totals are written between BeginEdit and EndEdit, so they are
					// applied to the assembly as a single edit.
					assembly.BeginEdit();
                    assembly.UtilizationCount = (Quantity)assembly.CreateViewDependentValue("UtilizationCount", totals.Quantity, ViewDependentValueType.Stored);
                    assembly.UtilizationHours = totals.Hours;
                    assembly.UtilizationHoursFromDependents = totals.HoursFromDependents;
					assembly.EndEdit();
				}
			}
		}

		/// <summary>
		/// Prepares a freshly loaded job. It subscribes three update handlers, creates the job's
		/// deferred utilization queues, runs any pending resource recalculations, repairs
		/// employments while upgrading, refreshes fuel fields and delta text, and calls the base
		/// last. HandleJobClosing undoes the subscriptions and queues; loading the same job again
		/// without closing it makes Dictionary.Add throw.
		/// </summary>
		public override void PostJobLoaded(Job job) 
		{
			ResourceCostFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleResourceCostsUpdated);
			ResourceFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleResourcesUpdated);
			WorkersCompOverrideFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleWorkersCompOverridesUpdated);

			// The queues must exist before any batch runs on this job; otherwise
			// UpdateTotalEmploymentQuantity drops its deferred requests.
			mUpdateResourceUtilizationCountByJob.Add(job, new List<Resource>());
			mUpdateAssemblyUtilizationCountByJob.Add(job, new List<ResourceAssembly>());

			// if the job was saved before these additions, force a recalculation of labor rates and resource determinants
			if (job.NeedsLaborRatesRecalculated || job.NeedsTaxedResourcesRecalculated || job.NeedsResourceDeterminantsRecalculated)
			{
				// All three refreshes run in one batch on ResourceFactory, and each runs only when
				// its flag is set.
				using (new BatchHelper(job, ResourceFactory.GetFactory()))
				{
					if (job.NeedsLaborRatesRecalculated)
					{
						ResourceFactory.GetFactory().RefreshLaborRates(job);
					}
					if (job.NeedsTaxedResourcesRecalculated)
					{
						ResourceFactory.GetFactory().RefreshTaxedResources(job);
					}
					if (job.NeedsResourceDeterminantsRecalculated)
					{
						ResourceFactory.GetFactory().RefreshDeterminants(job);
					}
				}
			}

			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code)) 
			{
				using(BatchHelper helper = new BatchHelper(job, this))
				{
					// While upgrading, assembly employments still numbered at or below zero, such
					// as the -1 rows from CreateAssemblyEmploymentRow, are reinitialized against
					// their cost item and marked cost dirty. Every employment then recomputes its
					// delta state.
					foreach (Employment employment in GetBusinessObjects(job))
					{
						// 2005.2
						if (employment is AssemblyEmployment)
						{
							if (employment.RowNumber <= 0)
							{
								employment.Init(employment.CostItem, false);
								employment.SetCostsDirty();
							}
							employment.IgnoreUpdateDefaultSetup = false;
						}
						employment.UpdateIsDelta();
					}
					
					// bug: a production job created prior to this fix had an assembly with actual hours 
					//defined "costed" over 200 tax CI's even though the updated actual hour value was available.  The problem "fixed" here is simply that the cost 
					// items were not updated correctly.  Additional changes to labor hour recalculation will resolve the underlying cause that require the calculations to be stale first.
					if (Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "13.2.0.4"))
					{
						// locates all cost items that are made up of utilization count dependent employments and updates them to be 'stale', so that they get refreshed
						// taxedItems must be updated before labor items since they have a labor dependency (based on the way the code works in CostItemBase.UpdateCosts())
						var taxedItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "PredefinedID", 18).OfType<UtilizationDependentCostItemBase>();
						var laborItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "PredefinedID", 19).OfType<UtilizationDependentCostItemBase>();

						foreach (var dependentItem in taxedItems.Union(laborItems).ToList())
						{
							foreach (Employment dependentEmployment in dependentItem.Employments)
							{
								if (dependentEmployment is AssemblyEmployment)
									UpdateTotalEmploymentQuantity(job, dependentEmployment.ResourceAssembly);
								else if (dependentEmployment is ResourceEmployment)
									UpdateTotalEmploymentQuantity(job, dependentEmployment.Resource);
							}
						}
					}

					if (Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "18.0.0.0"))
					{
						// Each distinct resource used by a resource employment goes through the
						// maintenance labor rebuild, as if its maintenance labor properties had
						// just changed.
						var resources = GetBusinessObjects(job).OfType<ResourceEmployment>().Select(e => e.Resource).Where(r => r != null).Distinct().ToList();
						HandleMaintenanceLaborPropertiesUpdated(job, resources);
					}
				}
			}
			else 
			{
				// Fix bug BUILD00002132
				// When a Resource Employment was added to a cost item and quantity was updated,
				// while assembly "Update Base Assembly" prefrence was set to false, about 50% of time
				// assembly prefrence was set to true when saving job.
				// Problem was that "IgnoreUpdateDefaultSetup" was default, not false.
				foreach (AssemblyEmployment employment in GetBusinessObjects(job).OfType<AssemblyEmployment>())
					employment.IgnoreUpdateDefaultSetup = false;
			}

			// UpdateIsDeltaText is expected to leave IsDelta unchanged; if the value differs
			// afterward, a debug warning naming the employment is logged.
			using (new BatchHelper(job, this))
			{
				// initialize those employments with fuel logs
				foreach (ResourceEmployment employment in GetBusinessObjects(job).OfType<ResourceEmployment>()) 
					employment.UpdateFuelAccountFields();

				foreach (Employment employment in GetBusinessObjects(job).OfType<Employment>()) 
				{
					bool isDelta = employment.IsDelta;
					employment.UpdateIsDeltaText();
					if (isDelta != employment.IsDelta)
						Configuration.LogManager.Log(Configuration.Level.Debug, "WARNING - Employment IsDelta changed during job load: " + employment.ToString());
				}
			}

			base.PostJobLoaded(job);
		}


		/// <summary>
		/// Recomputes utilization for every resource and then every assembly in the job, each group
		/// inside a batch on its own factory. A group that is empty opens no batch.
		/// </summary>
		internal void UpdateAllUtilization(Job job) {
			IEnumerable<Resource> resources = ((ResourceFactory)ResourceFactory.GetFactory()).GetBusinessObjects(job).OfType<Resource>();
			if (resources.Any()) {
				using(new BatchHelper(job, ResourceFactory.GetFactory())) {
					foreach(Resource resource in resources) {
						UpdateTotalEmploymentQuantity(job, resource);
					}
				}
			}

			IEnumerable<ResourceAssembly> assemblies = ((ResourceAssemblyFactory)ResourceAssemblyFactory.GetFactory()).GetBusinessObjects(job).OfType<ResourceAssembly>();
			if (assemblies.Any()) {
				using(new BatchHelper(job, ResourceAssemblyFactory.GetFactory())) {
					foreach(ResourceAssembly assembly in assemblies) {
						UpdateTotalEmploymentQuantity(job, assembly);
					}
				}
			}
		}
				
		/// <summary>
		/// Undoes PostJobLoaded by unsubscribing the same three handlers and removing the job's
		/// queues, so any recalculations still queued for the job are discarded.
		/// </summary>
		public override void HandleJobClosing(Job job)				
		{
			ResourceCostFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleResourceCostsUpdated);
			ResourceFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleResourcesUpdated);
			WorkersCompOverrideFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleWorkersCompOverridesUpdated);

			mUpdateResourceUtilizationCountByJob.Remove(job);
			mUpdateAssemblyUtilizationCountByJob.Remove(job);
			if (mStartedCostItemBatchByJob.Contains(job))
			{
				mStartedCostItemBatchByJob.Remove(job);
			}

			base.HandleJobClosing(job);
		}

		/// <summary>
		/// Maps each updated resource cost to its resource. A resource with several changed costs
		/// appears more than once, but the handler below marks each affected cost item dirty only
		/// once.
		/// </summary>
		private void HandleResourceCostsUpdated(BusinessObjectsUpdatedEventArgs e) 
		{
			ArrayList resources = new ArrayList();
			foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList) 
			{
				resources.Add(((ResourceCost)args.UpdatedObject).Resource);
			}
			HandleResourceCostsUpdated(e.Job, resources);
		}

		/// <summary>
		/// Inside one batch on this factory, it first applies column changes to each resource's
		/// employments, then collects two lists. Quoteable resources with changed quote columns go
		/// through the cost path, and equipment resources with changed maintenance labor settings
		/// go through the rebuild. Both lists are created only when needed.
		/// </summary>
		private void HandleResourcesUpdated(BusinessObjectsUpdatedEventArgs e) 
		{
			using (new BatchHelper(e.Job, this)) 
			{
				foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList) 
				{
					HandleResourceUpdated(e.Job, args);
				}

				ArrayList resourceCostUpdatedResources = null;
				List<Resource> resourcesWithChangedMaintenanceLaborProperties = null;
				foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList) 
				{
					Resource updatedResource = args.UpdatedObject as Resource;
					if (updatedResource.IsQuoteable)
						if (args.Contains("CostSourceUID")
							|| args.Contains("QuotedPrice")
							|| args.Contains("QuotedBond")
							|| args.Contains("QuotedTaxes")
							|| args.Contains("QuotedConditions")
						)
						{
							if (resourceCostUpdatedResources == null)
							{
								resourceCostUpdatedResources = new ArrayList();
							}
							resourceCostUpdatedResources.Add(updatedResource);
						}

					if (updatedResource is IEquipmentResource)
					{
						if (args.Contains("ActualAutoCalcMaintenanceLaborManHours") || args.Contains("ActualMaintenanceLaborAssemblyUID") || args.Contains("MaintenanceManHourFactor"))
						{
							if (resourcesWithChangedMaintenanceLaborProperties == null)
							{
								resourcesWithChangedMaintenanceLaborProperties = new List<Resource>();
							}
							resourcesWithChangedMaintenanceLaborProperties.Add(updatedResource);
						}
					}
				}

				if (resourceCostUpdatedResources != null)
				{
					HandleResourceCostsUpdated(e.Job, resourceCostUpdatedResources);
				}

				if (resourcesWithChangedMaintenanceLaborProperties != null)
					HandleMaintenanceLaborPropertiesUpdated(e.Job, resourcesWithChangedMaintenanceLaborProperties);

			}
		}
		// enough changes that they could warrant an update 
		private void HandleResourceUpdated(Job job, BusinessObjectUpdatedEventArgs args) 
		{
			//none of these changes matter for equipment employment
			if (args.ColumnNames.Count == 1 && ((args.Contains("UnitCost") || args.Contains("UtilizationCount"))))
			{
				return;
			}
			Resource updatedResource = (Resource)args.UpdatedObject;

			foreach (ResourceEmployment employment in GetBusinessObjects(job, "ResourceUID", updatedResource.UID).OfType<ResourceEmployment>()) 
			{
				bool isDelta = false;
				bool updateUtilization = false;

				if (args.IsChanged("Code"))
				{
					employment.Code = updatedResource.Code;
				}
				if (args.IsChanged("Description")) 
				{
					employment.Description = updatedResource.Description;
				}
				// A unit change resets the employment's unit and requests a utilization update.
				// The alternate unit is reapplied only when the employment's alternate unit
				// differs from the resource's.
				if (args.IsChanged("UnitOfMeasureUID")) 
				{
					employment.SetUnitOfMeasure(updatedResource);
					updateUtilization = true;
				}
				else if (args.IsChanged("AlternateUnitOfMeasureUID")) 
				{
					if (!Object.Equals(employment.AlternateUnitOfMeasureUID,
										updatedResource.AlternateUnitOfMeasureUID)) 
					{
						employment.SetUnitOfMeasure(updatedResource);
					}
				}
				if (args.IsChanged("UnitOfMeasureUID")) 
				{
					// A lump-sum unit forces the job's fixed cost driver onto the employment.
					if (employment.UnitOfMeasure.IsLumpSum) 
					{
						employment.CostDriver =	TalvoNix.ResourceServices.CostDriverFactory.GetFactory().GetFixedCostDriver(job);
					}
				}
				if (args.IsChanged("CurrencyUID")) 
				{
					// Example: the resource's currency changes from A to B. An employment still on
					// A moves to B, while one on C stays on C and gets a delta check. The cost
					// driver, cost curve and quantity rollup follow the same rule.
					Object oldValue = args.GetOldValue("CurrencyUID");
					if (employment.CurrencyUID.Equals(oldValue)) 
					{
						employment.CurrencyUID = updatedResource.CurrencyUID;
					}
					else 
					{
						isDelta = true;
					}
				}
				if (args.IsChanged("AccountUID")) 
				{
					Object oldValue = args.GetOldValue("AccountUID");
					// If the resource previously had no account and the employment uses the cost
					// item's default, it takes the resource's new account. If the employment
					// matched the old account, it takes the new one, or the cost item default when
					// the new one is empty. Otherwise it keeps its own account and gets a delta
					// check.
					if (Guid.Empty.Equals(oldValue) && employment.AccountUID.Equals(employment.CostItem.DefaultAccountUID)) 
					{
						employment.AccountUID = updatedResource.AccountUID;						
					}
					else if (employment.AccountUID.Equals(oldValue)) 
					{
						employment.AccountUID = (updatedResource.AccountUID == Guid.Empty) ? employment.CostItem.DefaultAccountUID : updatedResource.AccountUID;
					}
					else 
					{
						isDelta = true;
					}
				}
				if (args.IsChanged("CostDriverUID")) 
				{
					Object oldValue = args.GetOldValue("CostDriverUID");
					if (employment.CostDriverUID.Equals(oldValue)) 
					{
						employment.CostDriverUID = updatedResource.CostDriverUID;
						updateUtilization = true;
					}
					else 
					{
						isDelta = true;
					}
				}
				if (args.IsChanged("CostCurveUID")) 
				{
					Object oldValue = args.GetOldValue("CostCurveUID");
					if (employment.CostCurveUID.Equals(oldValue)) 
					{
						employment.CostCurveUID = updatedResource.CostCurveUID;
					}
					else 
					{
						isDelta = true;
					}
				}
				if (args.IsChanged("QuantityRollUpUID")) 
				{
					Object oldValue = args.GetOldValue("QuantityRollUpUID");
					if (employment.QuantityRollUpUID.Equals(oldValue)) 
					{
						employment.QuantityRollUpUID = updatedResource.QuantityRollUpUID;
					}
					else 
					{
						isDelta = true;
					}
				}
				if (args.IsChanged("Tag1UID")) 
				{
					employment.UserTag1UID = updatedResource.Tag1UID;
				}
				if (args.IsChanged("Tag2UID")) 
				{
					employment.UserTag2UID = updatedResource.Tag2UID;
				}
				if (args.IsChanged("Tag3UID")) 
				{
					employment.UserTag3UID = updatedResource.Tag3UID;
				}

				if (args.IsChanged("AwardeeUID") || args.IsChanged("AwardeeDBEType") ||
					args.IsChanged("MinorityGoalAllowance"))
				{
					employment.SetDBECostsDirty();
				}

				if (args.IsChanged("GeographicAreaUID"))
				{
					// With a workers' comp override, costs are marked dirty and the comp values
					// are refreshed. Without one, only an update notification for
					// GeographicAreaUID is raised.
					if (employment.WorkersCompOverrideUID != Guid.Empty)
					{
						// If a custom CA value was used -- force recalc because CA code may have changed
						employment.SetCostsDirty();
						employment.RefreshWorkersCompValues();
					}
					else
					{
						// If a standard CA/XR was used -- simply check if need to set Is Delta
						employment.OnBusinessObjectUpdated("GeographicAreaUID", Guid.Empty, employment.GeographicAreaUID, true);
					}
				}

				if (args.IsChanged("WastePercent"))
				{
					// Waste and productivity follow the resource only when the employment's value
					// equals the old one, within IsZero tolerance. A productivity change that
					// follows the resource still triggers a delta check.
					double oldValue = (double)args.GetOldValue("WastePercent");
					if (BusinessObject.IsZero(employment.WastePercent - oldValue))
						employment.WastePercent = updatedResource.WastePercent;
				}
				if (args.IsChanged("ProductivityFactor"))
				{
					double oldValue = (double)args.GetOldValue("ProductivityFactor");
					if (BusinessObject.IsZero(employment.ProductivityFactor - oldValue))
					{
						employment.ProductivityFactor = (double)args.GetNewValue("ProductivityFactor");
						isDelta = true;
					}
				}
				if(args.IsChanged("FuelCostUID") || args.IsChanged("FuelAccountUID") || args.IsChanged("FuelAccountDescription")) 
				{
					employment.UpdateFuelAccountFields();
				}

				if (isDelta)
				{
					employment.UpdateIsDelta();
				}
				// This is called inside the batch opened by HandleResourcesUpdated. While a batch
				// is in progress, it only queues the resource in its sorted list, so several
				// employments of one resource still lead to a single recalculation.
				if (updateUtilization)
				{
					UpdateTotalEmploymentQuantity(job, updatedResource);
				}					
			}
		}
				

		/// <summary>
		/// For each resource, it checks that each of its resource employments has exactly one
		/// dependent employment bound to the resource's current maintenance labor assembly. If not,
		/// it deletes all dependents and recreates one; if so, it tells the existing dependent that
		/// the owner's hours changed.
		/// </summary>
		private void HandleMaintenanceLaborPropertiesUpdated(Job job, IEnumerable<Resource> updatedResources)
		{
			using (new BatchHelper(job, ResourceFactory.GetFactory(), this))
			{
				HashSet<ResourceAssembly> updatedAssemblies = new HashSet<ResourceAssembly>();
				foreach (Resource updatedResource in updatedResources)
				{
					ResourceAssembly updatedAssembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(job, updatedResource.ActualMaintenanceLaborAssemblyUID);

					foreach (ResourceEmployment resourceEmployment in GetEmployments(job, updatedResource).OfType<ResourceEmployment>())
					{
						Employment[] assemblyEmployments = resourceEmployment.DependentEmployments.ToArray();
						Employment assemblyEmployment = resourceEmployment.DependentEmployments.FirstOrDefault();

						// Rebuild when the assembly is missing or needs a refresh, when there is
						// more than one dependent, or when the single dependent points at a
						// different assembly. With no dependent at all, the null-conditional
						// compares null with the UID and takes the rebuild path, which has nothing
						// to delete.
						if (updatedAssembly == null || updatedAssembly.NeedsRefresh || assemblyEmployments.Length > 1 || assemblyEmployment?.ResourceAssemblyUID != updatedAssembly.UID)
						{
							foreach (var es in assemblyEmployments)
								es.Delete(this, true);
							assemblyEmployment = resourceEmployment.DependentEmployments.FirstOrDefault();
						}
						if (assemblyEmployment != null)
						{
							assemblyEmployment.OnOwnerEmploymentActualHoursChanged();
						}

						// Created only when no dependent remains and the resource names an
						// assembly; CreateMaintenanceLaborAssemblyEmployment returns an empty list
						// if that assembly cannot be found.
						if (assemblyEmployment == null && updatedResource.ActualMaintenanceLaborAssemblyUID != Guid.Empty)
						{
							CreateMaintenanceLaborAssemblyEmployment(job, resourceEmployment);
						}
					}
					if (updatedAssembly != null)
					{
						updatedAssemblies.Add(updatedAssembly);
					}
				}

				// NeedsRefresh is cleared only after every resource has been processed, so all
				// resources sharing an assembly see the flag while it is still set.
				foreach (ResourceAssembly assembly in updatedAssemblies)
					assembly.NeedsRefresh = false;
			}
		}

		/// <summary>
		/// Skipped while unit-of-measure or currency conversion factors are being handled.
		/// Otherwise, each employment of the updated resources refreshes its fuel fields, re-checks
		/// delta if flagged, and raises OnCostsUpdated. Each affected cost item is then marked cost
		/// dirty once.
		/// </summary>
		private void HandleResourceCostsUpdated(Job job, ArrayList updatedResources) 
		{
			if (!IsHandlingUMConversionFactor(job) && !IsHandlingCurrencyConversionFactor(job)) 
			{
				using (new BatchHelper(job, this)) 
				{
					int index = -1;
					ArrayList animatedCostItems = null;

					foreach (Resource resource in updatedResources) 
					{
						Employment[] employments = GetEmployments(job, resource);
						foreach (Employment employment in employments) 
						{
							if (employment.CostItem != null) 
							{
								employment.UpdateFuelAccountFields();

								if (animatedCostItems == null) 
								{
									animatedCostItems = new ArrayList();
								}
								// The complement of a failed BinarySearch is the sorted insertion
								// slot, while the complement of a hit is negative. A cost item is
								// therefore inserted only when it is not already in the sorted
								// list.
								index = ~animatedCostItems.BinarySearch(employment.CostItem);
								if(index > -1)
								{
									animatedCostItems.Insert(index, employment.CostItem);
								}

								// bug fix - updating legacy jobs with default resources on subbid
								if (employment.IsDelta)
									employment.UpdateIsDelta();

								employment.OnCostsUpdated(EventArgs.Empty);
							} 
							else 
							{
								Configuration.LogManager.Log(Configuration.Level.Debug, "Orphan Employment found (Cost Item does not exist): {0}. UID = {1} CostItemUID = {2}", employment, employment.UID, employment.CostItemUID);
							}
						}
					}

					if (animatedCostItems != null) 
					{
						foreach (CostItem costItem in animatedCostItems) 
						{
							costItem.SetCostsDirty();
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects affected cost items and employments across all updated overrides, then in one
		/// batch marks the cost items dirty before refreshing the employments.
		/// </summary>
		private void HandleWorkersCompOverridesUpdated(BusinessObjectsUpdatedEventArgs args) 
		{
			Job job = args.Job;

			ArrayList costItemsToUpdate = new ArrayList();
			ArrayList employmentsToRefresh = new ArrayList();

			foreach (BusinessObjectUpdatedEventArgs element in args.UpdatedArgsList) 
			{
				HandleWorkersCompOverrideUpdated(job, element, costItemsToUpdate, employmentsToRefresh);
			}

			if (costItemsToUpdate.Count > 0 || employmentsToRefresh.Count > 0)
			{
				using (new BatchHelper(job, this))
				{	
					// Set cost breakdown and quantities stale on cost items using override
					foreach (CostItem costItem in costItemsToUpdate)
					{
						costItem.SetCostsDirty();
					}

					// Refresh employments after all updates done
					foreach (Employment e in employmentsToRefresh)
					{
						e.RefreshWorkersCompValues();
					}
				}
			}
		}
		
		/// <summary>
		/// A cost item needs recalculation only when one of its employments uses this override and
		/// that employment's geographic area index is among the rate columns that changed. Both
		/// output lists are kept sorted for BinarySearch.
		/// </summary>
		private void HandleWorkersCompOverrideUpdated(Job job, BusinessObjectUpdatedEventArgs e, ArrayList costItemsToRecalculate, ArrayList employmentsToRefresh) 
		{
			Guid overrideUID = ((WorkersCompOverride)e.UpdatedObject).UID;

			ArrayList costItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "WorkersCompOverrideUID", overrideUID);
			if (costItems.Count > 0) 
			{
				ArrayList changedGeographicAreaIndices = new ArrayList();
				foreach (BusinessObjectUpdatedEventArgs.Column column in e.Columns) 
				{
					if (column.IsChanged) 
					{
						int caIndex;
						// Only changed columns whose base name is Rate with a non-negative index
						// count; the index identifies the geographic area.
						if (GetBaseColumnName(column.ColumnName, out caIndex) == "Rate" && caIndex >= 0)
						{
							changedGeographicAreaIndices.Add(caIndex);
						}
					}
				}

				if (changedGeographicAreaIndices.Count > 0) 
				{
					// The indices are sorted so the BinarySearch calls below work.
					changedGeographicAreaIndices.Sort();
					foreach (CostItem costItem in costItems) 
					{
						int index = costItemsToRecalculate.BinarySearch(costItem);
						if (index < 0)
						{
							bool needsRecalc = false;

							foreach (Employment employment in costItem.Employments) 
							{
								if (employment.WorkersCompOverrideUID == overrideUID) 
								{
									Guid caUID = employment.GeographicAreaUID;
									if (caUID != Guid.Empty)
									{
										int caIndex = WorkersCompOverrideFactory.GetFactory().GetGeographicAreaIndex(job, caUID);
										if (caIndex >= 0 && changedGeographicAreaIndices.BinarySearch(caIndex) >= 0) 
										{
											needsRecalc = true;

											int refreshIndex = employmentsToRefresh.BinarySearch(employment);
											if (refreshIndex < 0)
											{
												employmentsToRefresh.Insert(~refreshIndex, employment);
											}
										}
									}
								}
							}

							if (needsRecalc) 
							{
								// index still marks the correct sorted slot because
								// costItemsToRecalculate has not changed since the search.
								costItemsToRecalculate.Insert(~index, costItem);
							}
						}
					}
				}
			}
		}

		public override bool HasSecurityFields { get { return true; } }

		/// <summary>
		/// For views of this factory, a view filtered by CostItemUID shows only top-level rows and
		/// one filtered by ParentUID shows only child rows. Every view hides rows that have an
		/// owner employment. Items are reset only when SetRawFilter reports the filter was applied.
		/// </summary>
		public override void HandleBusinessObjectViewCreated(IHDObjectView v) 
		{
			if(v.Factory == (BusinessObjectFactory)this)
			{
				Filter filter = new Filter();

				if(v.DefaultFilterColumnName == "CostItemUID")
				{
					// Only need for RE's and MLAE's.  Otherwise bad join with subassembly resources
					filter.AddCondition("ParentUID", Condition.OperatorType.EQUAL, null);
				}
				else if(v.DefaultFilterColumnName == "ParentUID")
				{
					// Only need for RE's and MLAE's.  Otherwise bad join with subassembly resources
					filter.AddCondition("ParentUID", Condition.OperatorType.NOT_EQUAL, null);
				}

				// Only need this to exclude "Delta" res emp's which are replacing 'none'.
				filter.AddCondition("OwnerEmploymentUID", Condition.OperatorType.EQUAL, null);
				
				if (filter.Conditions.Count > 0 && v.SetRawFilter(filter) == true)
				{
					v.ResetItems();
				}
			}
		}

		/// <summary>
		/// Gets the maximum row number of the cost item or employment.
		/// </summary>
		public int GetMaximumRowNumber(Job job, CostItem costItem, Employment parent) 
		{
			if (costItem == null) return 0;

			return GetEmployments(job, costItem, parent).Count;
		}

		public int GetNextAvailableRowNumber(Job job, CostItem costItem, Employment parent) 
		{
			// Example: a cost item with three top-level employments gives 4, and a null cost item
			// gives 1.
			return GetMaximumRowNumber(job, costItem, parent) + 1;
		}


		public int GetNextAvailableRowNumber(Job job, CostItem costItem) 
		{
			return GetNextAvailableRowNumber(job, costItem, null);
		}

		/// <summary>
		/// Renumbers the given cost items in one batch on this factory with constraints disabled,
		/// since row numbers are rewritten directly while the batch is open.
		/// </summary>
		public void ReorderEmployments(Job job, IEnumerable<CostItem> costItems)
		{
			using (BatchHelper b = new BatchHelper(job, true, this))
			{
				b.DisableConstraints(this);
				b.BeginBatchOperation();
				foreach (CostItem costItem in costItems) 
					ReorderEmployments(job, costItem);
			}
		}

		/// <summary>
		/// Sorts the top-level employments with non-negative row numbers and numbers them 1..n,
		/// then does the same for each assembly employment's members. Example: row numbers 2, 5 and
		/// 9 become 1, 2 and 3. Shell rows still numbered -1 are not part of the list.
		/// </summary>
		internal void ReorderEmployments(Job job, CostItem costItem) 
		{
			ArrayList employments = new ArrayList(GetEmployments(job, costItem, null));
			employments.Sort();

			Employment[] array = (Employment[])employments.ToArray(typeof(Employment));
			for (int i = 0; i < array.Length; i++) 
			{
				array[i].SetColumnValueDirect("RowNumber", i + 1);
				if (array[i] is AssemblyEmployment) 
				{
					ArrayList members = ((AssemblyEmployment)array[i]).MemberEmployments;
					members.Sort();
					for (int j = 0; j < members.Count; j++) 
					{
						((Employment)members[j]).SetColumnValueDirect("RowNumber", j + 1);
					}
				}
			}
		}

		/// <summary>
		/// Wraps a double in a reference type so one mutable value can be shared.
		/// </summary>
		private class DoubleHolder 
		{
			public double mValue;

			public DoubleHolder(double val) 
			{
				mValue = val;
			}
		}

        /// <summary>
        /// When a new row's ResourceAssemblyUID or ResourceUID is set to a non-empty value, normal
        /// creation is aborted. The assembly or resource is inserted as a reference into the
        /// default parents instead, and the resulting employments are returned. Without default
        /// parents, it aborts and returns null.
        /// </summary>
        protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			List<BusinessObject> defaultParentsInserted = null;
			ArrayList insertedObjects = null;
			aborted = false;

			// Auto Insert if Resource OR Resource Assembly UID is set but RowNumber isn't (UI to update Auto Inserted Resources)
			if (columnName == "ResourceAssemblyUID" && proposedValue != null && !Guid.Empty.Equals(proposedValue))
			{
				aborted = true;
				if (defaultParents != null && defaultParents.Count > 0)
				{
					// For RE -- was originally mixed with Resource resulting in an ApplicationException
					CostItem costItem = (CostItem)defaultParents[0];
					ResourceAssembly assembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(job, (Guid)proposedValue);
					ArrayList objectsToInsert = new ArrayList();
					objectsToInsert.Add(assembly);
					insertedObjects = InsertBusinessObjects(job, defaultParents, objectsToInsert, InsertActionFlags.InsertReference, false);
				}
			}
			else if (columnName == "ResourceUID" && proposedValue != null && !Guid.Empty.Equals(proposedValue))
			{
				aborted = true;
				if (defaultParents != null && defaultParents.Count > 0)
				{
					// For RE -- was originally mixed with Resource resulting in an ApplicationException
					CostItem costItem = (CostItem)defaultParents[0];
					Resource resource = ResourceFactory.GetFactory().GetResource(job, (Guid)proposedValue);
					ArrayList objectsToInsert = new ArrayList();
					objectsToInsert.Add(resource);
					insertedObjects = InsertBusinessObjects(job, defaultParents, objectsToInsert, InsertActionFlags.InsertReference, false);
				}
			}

			// HACK: Disables ability to set RowNumber.  Either auto assigned if deleted, allows for empty after paste, etc...
			if (columnName == "RowNumber" && (int)proposedValue > 0)
			{
				proposedValue = 0;
			}

			if (insertedObjects != null && insertedObjects.Count > 0)
			{
				defaultParentsInserted = new List<BusinessObject>(insertedObjects.Count);
				foreach (Employment employment in insertedObjects)
					defaultParentsInserted.Add(employment);
			}	

			return defaultParentsInserted;
												   
		}

        /// <summary>
        /// The CostCurveUID choices are limited to the cost item periods curve and the resource
        /// periods curve, joined with OR as literal UID matches. Other columns use the base filter.
        /// </summary>
        public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			if (columnInfo.mColumnName == "CostCurveUID")
			{
				Filter filter = new Filter();
				filter.AddCondition(
					"UID", 
					Condition.OperatorType.EQUAL, 
					Condition.BooleanType.OR, 
					((BusinessObject)CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(job)).UID).IsLiteral = true;
				filter.AddCondition(
					"UID", 
					Condition.OperatorType.EQUAL, 
					Condition.BooleanType.OR, 
					((BusinessObject)CostCurveFactory.GetFactory().GetResourcePeriodsCostCurve(job)).UID).IsLiteral = true;
				return filter;
			}
			return base.GetValidChoicesFilter(job, columnInfo);
		}

		/// <summary>
		/// Records the distinct cost items of the employments being deleted;
		/// PostDeleteBusinessObjects receives that list and renumbers them once the deletion is
		/// done.
		/// </summary>
		protected override Object PreDeleteBusinessObjects(Job job, ArrayList businessObjects)
		{
			return businessObjects.OfType<Employment>().Select(e => e.CostItem).Distinct().ToList();
		}

		protected override void PostDeleteBusinessObjects(Job job, Object args)
		{
			if (args is IEnumerable<CostItem>)
			{
				ReorderEmployments(job, (IEnumerable<CostItem>)args);
			}
		}

		/// <summary>
		/// The stored EmploymentType is checked first for the two maintenance labor types. After
		/// that, a non-empty resource UID selects ResourceEmployment even when the stored type is
		/// AssemblyEmployment, because that branch is tested first. An assembly type or a non-empty
		/// assembly UID selects AssemblyEmployment, and anything else falls back to
		/// ResourceEmployment.
		/// </summary>
		protected override BusinessObject CreateExistingBusinessObject(Job job, Object[] columnValues)
		{
			Object employmentType = columnValues[(int)mColumnValueIndices["EmploymentType"]];
			Object resourceUID = columnValues[(int)mColumnValueIndices["ResourceUID"]];
			Object resourceAssemblyUID = columnValues[(int)mColumnValueIndices["ResourceAssemblyUID"]];

			// Instantiate the type assigned in the database.
			if (Object.Equals(employmentType, (int)Employment.EmploymentTypes.MaintenanceLaborAssemblyEmployment))
			{
				return new MaintenanceLaborAssemblyEmployment(job, columnValues, this);
			}
			else if (Object.Equals(employmentType, (int)Employment.EmploymentTypes.MaintenanceLaborResourceEmployment))
			{
				return new MaintenanceLaborResourceEmployment(job, columnValues, this);
			}
			else if (Object.Equals(employmentType, (int)Employment.EmploymentTypes.ResourceEmployment) || !Object.Equals(resourceUID, null) && !Object.Equals(resourceUID, Guid.Empty))
			{
				return new ResourceEmployment(job, columnValues, this);
			}
			else if (Object.Equals(employmentType, (int)Employment.EmploymentTypes.AssemblyEmployment) || !Object.Equals(resourceAssemblyUID, null) && !Object.Equals(resourceAssemblyUID, Guid.Empty))
			{
				return new AssemblyEmployment(job, columnValues, this);
			}
			else
			{
				return new ResourceEmployment(job, columnValues, this);
			}
		}

		// was not overridden at all before -- so inserting a resource assembly was done by paste only
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, Object source, Object dest) 
		{
			InsertActionFlags rv = InsertActionFlags.None;
			CostItem costItem = null;

			if (dest is CostItem)
			{
				costItem = (CostItem)dest;
			}
			else if (dest is Employment)
			{
				if (dest is ResourceEmployment && ((ResourceEmployment)dest).ResourceAssemblyUID == Guid.Empty)
					costItem = ((Employment)dest).CostItem;
				else if (dest is AssemblyEmployment && source is ResourceAssembly)
					costItem = ((Employment)dest).CostItem;
			}

			// read only costs don't react to drops. also, some other custom drops from this factory
			// to this one dont work in this mode
			if (costItem != null && costItem.CanInsertResource)
			{
				bool isSourceInJob = (source is BusinessObject && ((BusinessObject)source).JobAttachedTo == job);
				if (source is Resource && isSourceInJob)
				{
					rv = InsertActionFlags.InsertReference;
				}
				else if (source is ResourceAssembly && isSourceInJob)
				{
					rv = InsertActionFlags.InsertReference;
				}
				else if (source is Employment && ((Employment)source).ParentUID == Guid.Empty)
				{
					rv = InsertActionFlags.InsertInPlace;
				}
			}
			return rv;
		}

		// drag and drop of assemblies doesnt directly make a copy of the assembly, so
		// it must be wrapped in an employment when it is inserted - here we tell the kernal to use the Insert method for Resources and Assemblies and employments
		public override bool UseInsertWhenDragDrop(BusinessObject source, BusinessObject dest, bool isCopy) 
		{
			return 	source is Resource || 
					source is ResourceAssembly ||
					source is Employment;
		}



		//assemblies were opening to column "Name" in Business Object Explorer, which doesn't exist, the original fix included code all over the place with
		//a "Treat like Sub Taker" flag in the JobSettings, now instead of all that clutter this is a one-line code-smell

		public override bool ExpandDetailsWhenInserting(ArrayList objects)
		{
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				throw new ApplicationException("This method should never be called from BO thread.");
			}
			return objects == null || objects.Count == 0 || !(objects[0] is ResourceAssembly) || AppConfiguration.Instance.EmployedAssembliesCollapsed == false;
		}

		/// <summary>
		/// Checks employability for each parent and, when allowed, asks the cost item factory for
		/// the take-off and member-quantity answers. A BusinessObjectException is shown to the user
		/// when interaction is allowed and cancels the insert; any other exception is logged and
		/// rethrown wrapped.
		/// </summary>
		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			try
			{
				bool allow = true;
				bool isGlobal = false;
				bool keepTakeOffQuantity = true;
				bool adjustMemberQuantities = false;

				foreach (object parentObject in parentObjects)
				{
					Employment employment = parentObject as Employment;
					CostItem costItem = (employment == null) ? parentObject as CostItem : employment.CostItem;

					allow = costItem.VerifyEmployability(objects == null ? null : objects.OfType<BusinessObject>().ToArray());
					if (allow && objects != null && objects.Count > 0 && !isGlobal)
					{
						allow = (CostItemFactory.GetFactory().GetResourceEmploymentResponse(costItem, objects, out keepTakeOffQuantity, out adjustMemberQuantities, action));
					}
				}

				// InsertBusinessObjects reads these answers back from the same table.
				// Hashtable.Add throws if either key is already present.
				userResponses.Add("KeepTakeOffQuantity", keepTakeOffQuantity);
				userResponses.Add(CostItem.AdjustEmployedAssemblyMemberQuantityCode, adjustMemberQuantities);

				return allow;
			}
			catch (BusinessObjectException e)
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(e.Message, e.Message);
				}
				return false;
			}
			catch (Exception ex)
			{
				Configuration.LogManager.Log(ex);
				throw new ApplicationException(ex.ToString(), ex);
			}
		}

		/// <summary>
		/// Inserts each object under every parent cost item, or under the first parent employment's
		/// cost item, by reference or by cloning. The member-quantity flag is switched for the
		/// duration of the insert and restored in finally. Cost items that received clones are
		/// renumbered once at the end.
		/// </summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList rv = new ArrayList();
			var animatedCostItems = new LinkedHashSet<CostItem>();
			// true.Equals returns false for a missing or non-boolean entry, so an absent answer
			// means neither keeping the take-off quantity nor adjusting member quantities.
			bool keepTakeOffQuantity = true.Equals(userResponses["KeepTakeOffQuantity"]);
			bool adjustMemberQuantities = true.Equals(userResponses[CostItem.AdjustEmployedAssemblyMemberQuantityCode]);
			bool origMemberQuantity = mAdjustAssemblyMemberQuantities;

			using (new BatchHelper(job, this))
			{
				try
				{
					mAdjustAssemblyMemberQuantities = adjustMemberQuantities;
					foreach (Object obj in objects)
					{
						// The first parent decides how every parent in the list is treated.
						if (parentObjects[0] is CostItem)
						{
							if ((action & InsertActionFlags.InsertReference) > 0)
							{
								foreach (CostItem costItem in parentObjects)
								{
									if (obj is Resource)
									{
										ArrayList employed = costItem.EmployResource((Resource)obj);
										if (employed != null)
										{
											rv.AddRange(employed);
										}

									}
									else if (obj is ResourceAssembly)
									{
										ArrayList employed = costItem.EmployAssembly((ResourceAssembly)obj);
										if (employed != null)
										{
											rv.AddRange(employed);
										}
									}
								}
							}
							else if ((action & InsertActionFlags.InsertCopy) > 0 || (action & InsertActionFlags.InsertInPlace) > 0)
							{
								foreach (CostItem costItem in parentObjects)
								{
									if (obj is Employment && costItem.VerifyEmployability((Employment)obj))
									{

										bool mustAnimate;
										Employment insertedEmployment = ((Employment)obj).CloneTo(job, (action & InsertActionFlags.InsertInPlace) > 0, out mustAnimate, costItem, keepTakeOffQuantity, true);
										if (insertedEmployment != null)
										{
											animatedCostItems.Add(costItem);
											rv.Add(insertedEmployment);
										}
									}
								}
							}
						}
						else if (parentObjects[0] is Employment)
						{
							Employment parentEmployment = (Employment)parentObjects[0];
							CostItem costItem = parentEmployment.CostItem;


							if ((action & InsertActionFlags.InsertReference) > 0)
							{
								if (obj is Resource)
								{
									ArrayList employed = costItem.EmployResource((Resource)obj);
									if (employed != null)
									{
										rv.AddRange(employed);
									}

								}
								else if (obj is ResourceAssembly)
								{
									ArrayList employed = costItem.EmployAssembly((ResourceAssembly)obj);
									if (employed != null)
									{
										rv.AddRange(employed);
									}
								}
							}
							else if ((action & InsertActionFlags.InsertCopy) > 0 || (action & InsertActionFlags.InsertInPlace) > 0)
							{
								if (obj is Employment && costItem.VerifyEmployability((Employment)obj))
								{

									bool mustAnimate;
									Employment insertedEmployment = ((Employment)obj).CloneTo(job, (action & InsertActionFlags.InsertInPlace) > 0, out mustAnimate, costItem, keepTakeOffQuantity, true);
									if (insertedEmployment != null)
									{
										// A copy dropped onto an employment takes that
										// employment's row number, and the reorder below then
										// renumbers the whole cost item.
										insertedEmployment.SetColumnValueDirect("RowNumber", parentEmployment.RowNumber);
										animatedCostItems.Add(costItem);
										rv.Add(insertedEmployment);
									}
								}
							}



						}
					}
					// Only copy and in-place inserts add to animatedCostItems; reference inserts
					// through EmployResource or EmployAssembly are not renumbered here.
					if (animatedCostItems.Any())
					{
						ReorderEmployments(job, animatedCostItems);
					}
				}
				finally
				{
					mAdjustAssemblyMemberQuantities = origMemberQuantity;
				}
			}
			
			return rv;
		}

		protected override bool IsTrackingObjectsClonedInBatch
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// For a quantity change on an hourly, quantity-driven resource employment, the user is
		/// asked to confirm. For a resource or assembly replacement, the keep-setup, keep-quantity
		/// and member-adjust answers are stored on the request; on utilization-dependent cost items
		/// they are forced to false, and elsewhere they are taken from saved preferences.
		/// </summary>
		protected override void GetUserResponsesEx(ColumnChangeRequest request)
		{
			if (request.mColumnName == "Quantity")
			{
				bool isHourlyQtyDriven = false;
				bool multiChange = (request.ColumnChangeInfos.Count > 1);
				ColumnChangeInfo firstColumnInfo = (ColumnChangeInfo)request.ColumnChangeInfos[0];
				ResourceEmployment resource = request.GetBusinessObject(firstColumnInfo) as ResourceEmployment;
				
				// When the first changed object is not a resource employment, the remaining
				// changes are scanned until one is hourly and quantity-driven. The prompt then
				// names that employment; a single non-resource change prompts nothing.
				if (resource == null && multiChange)
				{
                    //This stuff does a poor job of handling mixed changes.
                    //If there are any resource based employments, it will assume all changes are to employments.
					for (int i = 1; i < request.ColumnChangeInfos.Count && !isHourlyQtyDriven; i++)
					{
						ColumnChangeInfo currentInfo = (ColumnChangeInfo)request.ColumnChangeInfos[i];
						resource = request.GetBusinessObject(currentInfo) as ResourceEmployment;
						if (resource != null)
						{
							isHourlyQtyDriven = (resource.IsHourly && resource.CostDriver.IsQuantity);
						}
					}
				}
				else if (resource != null)
				{
					isHourlyQtyDriven = (resource.IsHourly && resource.CostDriver.IsQuantity);
				}

				if (isHourlyQtyDriven)
				{
					BusinessObjectManager.Instance.GetConfirmationFromUser
					("ChangeQtyHourlyQtyDrivenEmployment"
						, UIContent.ResourceEmploymentHourlyQuantityDrivenChangeQuantity, resource, true, true, true);
				}
			}
			else if (request.mColumnName == "ResourceUID")
			{
				ColumnChangeInfo columnInfo = (ColumnChangeInfo) request.ColumnChangeInfos[0];
				ResourceEmployment emp = request.GetBusinessObject(columnInfo) as ResourceEmployment;
				if (emp != null && !Guid.Empty.Equals(columnInfo.mProposedValue)
					&& !Object.Equals(columnInfo.mProposedValue, columnInfo.mCurrentValue))
				{
					if (emp.CostItem is UtilizationDependentCostItemBase)
					{
						request.SetUserResponse("KeepSetupWhenReplacingResource", false);
					}
					else
					{
						// A missing or empty saved preference counts as false.
						bool[] response = UserPreferences.GetUserResponse("KeepSetupWhenReplacingResource");
						bool keepSetup = (response != null && response.Length > 0 && response[0]);
						request.SetUserResponse("KeepSetupWhenReplacingResource", keepSetup);
						return;
					}
				}
			}
			else if (request.mColumnName == "ResourceAssemblyUID")
			{
				ColumnChangeInfo columnInfo = (ColumnChangeInfo) request.ColumnChangeInfos[0];
				AssemblyEmployment emp = request.GetBusinessObject(columnInfo) as AssemblyEmployment;
				if (emp != null && !Guid.Empty.Equals(columnInfo.mProposedValue)
					&& !Object.Equals(columnInfo.mProposedValue, columnInfo.mCurrentValue))
				{
					if (emp.CostItem is UtilizationDependentCostItemBase)
					{
						// When replacing the assembly of an assembly employment on a take off, the quantity 
						// of the replacement assembly should not "inherrit" the assembly it replaces.
						request.SetUserResponse("KeepQuantityWhenReplacingAssembly", false);
						request.SetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode, false);
					}
					else
					{
						// We remember the setting of the "Keep Quantity" check box as it was during some prior use of the "replace" button, 
						// rather than force it to reset prior to each replacement, which required additional user interaction.  This allows a series of 
						// assemblies to be replaced without the user having to disable the Keep setting prior to each replacement.
						bool[] response;

						response = UserPreferences.GetUserResponse("KeepQuantityWhenReplacingAssembly");
						bool keepQuantity = (response != null && response.Length > 0 && response[0]);
						request.SetUserResponse("KeepQuantityWhenReplacingAssembly", keepQuantity);

						response = GetAdjustEmployedAssemblyMemberQuantitiesResponse(emp.ResourceAssembly);
						bool adjustQuantities = (response != null && response.Length > 0 && response[0]);
						request.SetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode, adjustQuantities);
					}
				}
			}
		}

		/// <summary>
		/// Returns the saved answer when one exists. Otherwise, it asks the user only if the
		/// assembly's unit is not a count unit and some member has the same measurement type, and
		/// it asks at most once. Example: an area-measured assembly with an area-measured member
		/// prompts, while one with no matching member returns the empty or null preference.
		/// </summary>
		public bool[] GetAdjustEmployedAssemblyMemberQuantitiesResponse(ResourceAssembly assembly)
		{
			bool[] response = UserPreferences.GetUserResponse(CostItem.AdjustEmployedAssemblyMemberQuantityCode);
			if (response == null || response.Length == 0)
			{
				if (assembly != null)
				{
					ArrayList members = assembly.Members;
					MeasurementType assemblyMeasurementType = assembly.UnitOfMeasure.MeasurementType;
					for (int i = 0; i < members.Count; i++)
					{
						MeasurementType memberMeasurementType = ((ResourceAssemblyMember)members[i]).UnitOfMeasure.MeasurementType;
						if (!assemblyMeasurementType.IsUnit && assemblyMeasurementType == memberMeasurementType)
						{
							bool adjustMemberQuantities = BusinessObjectManager.Instance.GetConfirmationFromUser(CostItem.AdjustEmployedAssemblyMemberQuantityCode, String.Format(UIContent.AssemblyEmploymentAdjustMemberQuantities, assembly.Code), assembly, false, true);
							response = new Boolean[] {adjustMemberQuantities};
							break;
						}
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Parent, cost item and fuel account links are not cloned; the clone receives its cost
		/// item and parent from the insert target.
		/// </summary>
		public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
		{
            if (columnName == "ParentUID" || columnName == "CostItemUID" || columnName == "FuelAccountUID") 
			{
				return false;
			}
			return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
		}

		/// <summary>
		/// Maps EmploymentType and PeriodQuantityOptionID to their enums; other columns use the
		/// base mapping.
		/// </summary>
		public override Type GetEnumeration(string columnName)
		{
			if (columnName == "EmploymentType")
			{
				return typeof(Employment.EmploymentTypes);
			}
			if (columnName == "PeriodQuantityOptionID")
			{
				return typeof(Employment.ResourcePeriodQuantityOption);
			}
			return base.GetEnumeration(columnName);
		}

		/// <summary>
		/// Only for an hourly resource employment whose resource names an existing maintenance
		/// labor assembly. It creates that assembly's employment with quantity 1, owned by the
		/// resource employment on the same cost item, updates it from the owner's hours, and
		/// returns it followed by its member employments. Otherwise it returns an empty list.
		/// </summary>
		public ArrayList CreateMaintenanceLaborAssemblyEmployment(Job job, ResourceEmployment resourceEmployment)
		{
			ArrayList rv = new ArrayList();
			if (resourceEmployment != null && resourceEmployment.IsHourly)
			{
				Resource resource = resourceEmployment.Resource;
				if (resource != null && resource.ActualMaintenanceLaborAssemblyUID != Guid.Empty)
				{
					ResourceAssembly assembly = ResourceAssemblyFactory.GetFactory().GetResourceAssembly(job, resource.ActualMaintenanceLaborAssemblyUID);
					if (assembly != null)
					{
						MaintenanceLaborAssemblyEmployment mlaEmployment = EmploymentFactory.GetFactory().CreateEmployment(job, resourceEmployment, assembly, 1, resourceEmployment.CostItem);
						mlaEmployment.OnOwnerEmploymentActualHoursChanged();
						rv.Add(mlaEmployment);
						rv.AddRange(mlaEmployment.MemberEmployments);
					}
				}
			}
			return rv;
		}
	}
}
