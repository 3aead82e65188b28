/*
 * Keeps the ExcelLink records of each job through one shared factory instance, which GetFactory
 * returns and Initialize sets up by passing a prototype ExcelLink and the name "ExcelLinks" to
 * Init. CreateExcelLink first runs ValidateLink, then hands a CreateCommand and a GetCommand to
 * the base CreateBusinessObject. The delete overloads wrap each link's Delete in a
 * Begin/EndBatchOperation pair. The string[] overload first moves itself onto the business object
 * thread through RequestWork. UpgradeData rewrites stored factory names in rows saved by older
 * versions.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class ExcelLinkFactory : BusinessObjectFactory, IDirtyManager
	{
		/// <summary>
		/// The private constructor plus the static readonly mInstance make this a singleton, so
		/// every caller shares the same factory state.
		/// </summary>
		private ExcelLinkFactory() 
		{
		}
		
		public static ExcelLinkFactory GetFactory()
		{
			return mInstance;
		}
		
		public static void Initialize()
		{
			mInstance.Init(new ExcelLink(), "ExcelLinks");
		}

		public override bool IsDataCopiedToNewJobs
		{
			get 
			{ 
				// Returning true tells the base factory that ExcelLink data takes part in copying
				// data to new jobs.
				return true;
			}
		}
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default link is not a push link, so ValidateLink accepts it without querying
			// existing links.
			return CreateExcelLink(job, String.Empty, String.Empty, Guid.Empty,
				false, false, String.Empty, false, String.Empty, false);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ExcelLink(job, columnValues, this);
		}

		public ExcelLink CreateExcelLink(Job job, string linkFactoryFullName, string linkFieldName,
			Guid linkBusinessObjectUID,	bool isPushToExcel, bool prorate, string excelCellName,
			bool cellNameExists, string excelValue, bool isCloning)
		{
			// A rejected link yields null rather than an exception, so callers must check the
			// result.
			if (!ValidateLink(job, isPushToExcel, excelCellName, isCloning))
			{
				return null;
			}
			else
			{
				// GetCommand carries the linked UID and field name, the same pair that
				// GetExcelLink matches on.
				return (ExcelLink) CreateBusinessObject(job, 
					new CreateCommand(job, linkFactoryFullName, linkFieldName,
					linkBusinessObjectUID, isPushToExcel, prorate, excelCellName, 
					cellNameExists, excelValue),  
					new GetCommand(linkBusinessObjectUID, linkFieldName));

			}
		}
		/// <summary>
		/// Only push links are checked: a push link is refused when any link in the job with the
		/// same cell name already pushes. For example, if "A1" already has a push link, a new push
		/// to "A1" returns false, while a new pull from "A1" returns true.
		/// </summary>
		private bool ValidateLink(Job job, bool isPushToExcel, string excelCellName, bool isCloning)
		{
			bool isValid = true;

			//if it is not push, allow it to be saved to the database - we do not return valid, but LEAVE isValid=True
			if (isPushToExcel)
			{
				foreach (ExcelLink existingLink in GetBusinessObjects(job, ExcelLinkFactory.ExcelCellFieldName, excelCellName))
				{
					if (existingLink.IsPushToExcel)
					{
						isValid = false;
						// The result is false whether or not a message can be shown; this check
						// only decides if the user is told.
						if (UIHelper.IsUserInteractionAllowed)
						{
							// While cloning, a bubble help with its own suppression key is shown
							// instead of an error dialog.
							if (isCloning)
							{
								string message = UIContent.ExcelLinkFactoryBubbleHelpLinkNotCopied;
								BubbleHelp.Show("NeverDisplayBubbleHelpForExcelLinkNotCopied", message, (Control) null);
							}
							else
							{
								BusinessObject bo = existingLink.GetLinkedBusinessObject();
								ColumnInfo columnInfo = existingLink.GetLinkedColumnInfo();
								
								string errorMessage = string.Format(UIContent.ExcelLinkFactoryErrorDuplicateLink, 
																	excelCellName, 
																	bo,
																	columnInfo == null ? "?" : columnInfo.CleanCaption);
								ErrorHandler.Instance.ShowError(errorMessage, (string) null);
							}
						}
					}
				}
			}
						
			return isValid;
		}		

		public ExcelLink[] GetExcelLinks(Job job)
		{
			return (ExcelLink[]) GetBusinessObjects(job).ToArray(typeof(ExcelLink));
		}

		public ExcelLink GetExcelLink(Job job, Guid businessObjectUid, string fieldName)
		{
			// The query narrows the links by business object UID, then the loop returns the first
			// one whose field name matches, or null if none does.
			foreach(ExcelLink excelLink in GetBusinessObjects(job, BoUidFieldName, businessObjectUid))
			{
				if (excelLink.FieldName == fieldName)
				{
					return excelLink;
				}
			}

			return null;
		}


		public bool IsLinked(Job job, Guid businessObjectUid, string fieldName)
		{
			return GetExcelLink(job,businessObjectUid,fieldName) != null;
		}
	
		public bool HasExcelLinks(BusinessObject bo)
		{
			// The count is taken in the job the object is attached to, so no caller has to pass
			// the job.
			return GetBusinessObjectsCount(bo.JobAttachedTo, BoUidFieldName, bo.UID) > 0;
		}

		public void DeleteLinks(Job job, Guid boUid)
		{
			DeleteLinks(job, ExcelLinkFactory.GetFactory().GetBusinessObjects(job, ExcelLinkFactory.BoUidFieldName, boUid));
		}

		public void DeleteLinks(Job job, string[] linkNames)
		{
			// An empty array does nothing, not even the thread hand-off.
			if (linkNames.Length > 0)
			{
				if (!BusinessObjectFactory.IsBusinessObjectThread)
				{
					// The call re-runs this method by name with the same arguments on the business
					// object thread.
					BusinessObjectFactory.RequestWork(new Job[] {job}, this, "DeleteLinks", true, new Object[] {job, linkNames});
				}
				else
				{
					ExcelLinkFactory.GetFactory().BeginBatchOperation(job);
					try
					{
						foreach(string linkName in linkNames)
						{
							// The loop walks a copy so that deleting links does not change the
							// list being enumerated.
							foreach(ExcelLink link in new ArrayList(ExcelLinkFactory.GetFactory().GetBusinessObjects(job, ExcelLinkFactory.ExcelCellFieldName, linkName)))
							{
								link.Delete();
							}									
						}
					}
					finally
					{
						// Being in finally, the batch is ended even if a Delete throws.
						ExcelLinkFactory.GetFactory().EndBatchOperation(job);
					}
				}
			}
		}

		private void DeleteLinks(Job job, ArrayList links)
		{
			if (links.Count > 0)
			{
				ArrayList listOfLinksToDelete = new ArrayList(links);
				
				//starting batch operation to avoid constant change event trigger
				ExcelLinkFactory.GetFactory().BeginBatchOperation(job);
				try
				{
					foreach(ExcelLink link in listOfLinksToDelete)
					{
						link.Delete();
					}
				}
				finally
				{
					//ending batch operation to allow notifications
					ExcelLinkFactory.GetFactory().EndBatchOperation(job);
				}
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// Rows saved before "2004.3" may still name the old employment factory, so they are
			// renamed to the current name.
			if(BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.3") == true)
			{
				foreach(DataRow row in table.Rows)
				{
					if(DataAccessManager.GetSafeDbString(row["FactoryFullName"]) == "TalvoNix.CostItemServices.ResourceEmploymentFactory")
					{
						row["FactoryFullName"] = "TalvoNix.CostItemServices.EmploymentFactory";
					}
				}
			}
		}

		public static readonly string ExcelCellFieldName = "ExcelCellName";
		public static readonly string BoUidFieldName = "BusinessObjectUID";
		private static readonly ExcelLinkFactory mInstance = new ExcelLinkFactory();

		#region Classes

		/// <summary>
		/// The command keeps every creation argument so that the ExcelLink can be built later, when
		/// the base factory calls NewBusinessObject.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			public CreateCommand(Job job, string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID, bool isPushToExcel, bool prorate, string excelCellName, bool cellNameExists, string excelValue)
			{
				mJob = job;
				mLinkFactoryFullName = linkFactoryFullName;
				mLinkFieldName = linkFieldName;
				mLinkBusinessObjectUID = linkBusinessObjectUID;
				mIsPushToExcel = isPushToExcel;
				mProrate = prorate;
				mExcelCellName = excelCellName;
				mCellNameExists = cellNameExists;
				mExcelValue = excelValue;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ExcelLink(mJob, 
					(ExcelLinkFactory) factory, mLinkFactoryFullName, mLinkFieldName,
					mLinkBusinessObjectUID, mIsPushToExcel, mProrate, mExcelCellName, 
					mCellNameExists, mExcelValue);
			}
			private Job mJob;
			private string mLinkFactoryFullName;
			private string mLinkFieldName;
			private Guid mLinkBusinessObjectUID;
			private bool mIsPushToExcel;
			private bool mProrate;
			private string mExcelCellName;
			private bool mCellNameExists;
			private string mExcelValue;
		}	

		
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(Guid linkBusinessObjectUID, string linkFieldName)
			{
				// These column values identify a link by its linked UID and field name.
				mColumnValues["BusinessObjectUID"] = linkBusinessObjectUID;
				mColumnValues["FieldName"] = linkFieldName;
			}
		}

		#endregion
	}
}
