/*
 * Creates, finds and copies shift rate calculators for a job, and clears their values. Calculators
 * are found by name or UID through the base factory, and all callers share the single instance in
 * mInstance. Work that changes calculator values runs between BeginBatchOperation and
 * EndBatchOperation. Calculators passed to SetCalculatorDirty are collected per job in
 * mDirtyCalculators. EndBatchOperationEx then calls SetCalculatorDirty on each calculator that is
 * not deleted, so they are updated in one pass.
 */
#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

#endregion // Using Directives

namespace TalvoNix.CostItemServices 
{
	public class ShiftRateCalculatorFactory : BusinessObjectFactory
	{
		#region Static Public Methods

		/// <summary>
		/// Gives the base Init a prototype calculator and the name "ShiftRateCalculators" on the
		/// single shared instance.
		/// </summary>
		public static void Initialize()
		{	
			mInstance.Init(new ShiftRateCalculator(), "ShiftRateCalculators");
		}

		#endregion // Static Public Methods

		#region Constructors
		
		/// <summary>
		/// Private, so mInstance is the only instance and callers reach it through GetFactory.
		/// </summary>
		private ShiftRateCalculatorFactory()
		{
		}

		#endregion // Constructors
		
		#region Static Public Methods

		public static ShiftRateCalculatorFactory GetFactory()
		{
			return mInstance;
		}

		#endregion // Static Public Methods

		#region BusinessObjectFactory Overrides

		public override System.Type GetRegisterDialogType()
		{
			return typeof(GUI.ShiftRateCalculatorRegisterDialog);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default object has a null name, and the create and get commands both receive
			// that null.
			return CreateShiftRateCalculator(job, (string) null);
		}


		public ShiftRateCalculator CreateShiftRateCalculator
			(Job job, string name)
		{
			// Guid.Empty means the new calculator is tied to no cost item.
			return CreateShiftRateCalculator(job, name, Guid.Empty);
		}

		public ShiftRateCalculator CreateShiftRateCalculator(Job job, 
			string name, Guid costItemUID)
		{
			// The CreateCommand builds the new calculator, and the GetCommand looks up an existing
			// one by the same Name.
			return (ShiftRateCalculator) CreateBusinessObject(job, 
				new CreateCommand(job, name, costItemUID),
				new GetCommand(name));
		}

		public ShiftRateCalculator GetShiftRateCalculator(Job job, string name)
		{
			// Looks up by the Name column, so it returns null when no calculator in the job has
			// that name.
			return (ShiftRateCalculator) GetBusinessObject(job, "Name", name);
		}
		
		public ShiftRateCalculator GetShiftRateCalculator(Job job, Guid UID)
		{
			return (ShiftRateCalculator) GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Create an instance of an existing business object of the class appropriate for this
		/// BusinessObjectFactory given an array of column values to populate the instance with.
		/// </summary>
		/// <param name="job">The job onwhich the business object exists.</param>
		/// <param name="columnValues">The column values to populate the object with.</param>
		/// <returns>The newly created business object with the properties set according to the columnValues.</returns>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) 
		{
			return new ShiftRateCalculator(job, columnValues, this);
		}

		/// <summary>
		/// Gets an indication whether instances handled by this factory have columns that include
		/// max rights security tracking fields.
		/// </summary>
		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}

		#endregion // BusinessObjectFactory Overrides

		#region Optimizing Calculator Evaluations

		/// <summary>
		/// Used to keep track of the shift rates that are dirty. When a batch operation ends,
		/// and we detect any of they are dirty, we update their cost category costs.
		/// 
		/// This is done in order to prevent cost category totals from being updated one at a time.
		/// 
		/// The key is the Job. The value a sorted list of shift rate calculators.
		/// </summary>
		private Hashtable mDirtyCalculators = new Hashtable();

		private ArrayList mJobsNeedingRefresh = new ArrayList();

		/// <summary>
		/// Starts each batch with a new empty list for the job, replacing any list left from
		/// before.
		/// </summary>
		protected override void BeginBatchOperationEx(Job job)
		{
			mDirtyCalculators[job] = new ArrayList();
		}

		/// <summary>
		/// Adds the calculator to its job's list, which is kept sorted and without duplicates; a
		/// null calculator is ignored.
		/// </summary>
		public void SetCalculatorDirty(ShiftRateCalculator calculator)
		{
			if (calculator != null)
			{
				ArrayList calcs = (ArrayList) mDirtyCalculators[calculator.JobAttachedTo];
				// The list is created here when no batch has started one for this job yet.
				if (calcs == null)
				{
					calcs = new ArrayList();
					mDirtyCalculators[calculator.JobAttachedTo] = calcs;
				}
				
				// ArrayList.BinarySearch uses the default comparer, so ShiftRateCalculator must be
				// comparable. When the item is missing, the result is the bitwise complement of
				// its insertion point. For example, searching for B in [A, C] gives -2, and ~(-2)
				// is 1, so B is inserted between A and C.
				int index = calcs.BinarySearch(calculator);
				if (index < 0) // not found
				{
					calcs.Insert(~index, calculator);
				}
			}
		}

		protected override void EndBatchOperationEx(Job job)
		{
			ArrayList calcs = (ArrayList) mDirtyCalculators[job];
			if (calcs != null)
			{
				for (int i = 0; i < calcs.Count; i++) 
				{
					ShiftRateCalculator calculator = (ShiftRateCalculator) calcs[i];
					// Calculators deleted during the batch are skipped.
					if (!calculator.IsDeleted)
					{
						calculator.SetCalculatorDirty();
					}
				}
				// The list stays in the table but is emptied, so a later EndBatchOperationEx for
				// this job does not process these calculators again.
				calcs.Clear();
			}
		}

		#endregion

		#region Insertable Behavior

		public override BusinessObjectFactory.InsertActionFlags 
			GetAllowedInsertAction(Job job, object source, object dest)
		{
			// Only Copy is offered, and only when the source is a shift rate calculator; any other
			// source gets no actions.
			InsertActionFlags allowed = 0;
			if (source is ShiftRateCalculator )
			{
				allowed = InsertActionFlags.Copy;
			}
			return allowed;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, 
			ArrayList objects, BusinessObjectFactory.InsertActionFlags action, 
			Hashtable userResponses)
		{
			BusinessObject newBiz = null;
			ArrayList newBizs = new ArrayList();
			// The batch lets EndBatchOperationEx handle any calculators marked dirty while cloning
			// together.
			BeginBatchOperation(job);
			foreach (object original in objects)
			{
				if (original is ShiftRateCalculator)
				{
					// The Cut flag makes the clone a move; a null clone is left out of the result.
					newBiz = ((ShiftRateCalculator) original).CloneTo
						(job, (action & InsertActionFlags.Cut) > 0);
					if (newBiz != null)
					{
						newBizs.Add(newBiz);
					}
				}
			}
			EndBatchOperation(job);

			return newBizs;
		}

		#endregion

		#region Save As

		/// <summary>
		/// If the destination job already has a calculator with the source's name, its values are
		/// overwritten. Otherwise the source is cloned with its name and no cost item.
		/// </summary>
		public void SaveAs(Job destinationJob, ShiftRateCalculator source)
		{
			try
			{
				BeginBatchOperation(destinationJob);
				ShiftRateCalculator dest = GetFactory().GetShiftRateCalculator(destinationJob, source.Name);
				if (dest == null)
				{
					dest = (ShiftRateCalculator) source.CloneTo(destinationJob, false);
					dest.Name = source.Name;
					dest.CostItemUID = Guid.Empty;
				}
				else
				{
					CopyToExisting(source, dest);
				}
			}
			finally
			{
				EndBatchOperation(destinationJob);
			}
		}

		/// <summary>
		/// Copies 84 values: for each of shifts 1 to 3 and days 0 to 6, the work hours and three
		/// scales. For example, shift 2, day 0 gives "Shift2Day0WorkHours" and "Shift2Day0Scale1"
		/// to "Shift2Day0Scale3".
		/// </summary>
		public void CopyToExisting(ShiftRateCalculator source, ShiftRateCalculator dest)
		{
			try
			{
				BeginBatchOperation(dest.JobAttachedTo);

				for (int shiftNumber = 1; shiftNumber <= 3;
					shiftNumber++)
				{
					for (int dayIndex = 0; dayIndex <= 6; dayIndex++)
					{
						string dayColumnNamePrefix = string.Format("Shift{0}Day{1}", 
							shiftNumber, dayIndex);
						string workHourColumnName = dayColumnNamePrefix + "WorkHours";
						dest.SetColumnValueDirect(workHourColumnName, 
							source.GetColumnDouble(workHourColumnName));
						
						for (int factRateIndex = 1; factRateIndex <= 3; factRateIndex++)
						{
							string factColumnName = dayColumnNamePrefix + "Scale" + 
								factRateIndex;
							dest.SetColumnValueDirect(factColumnName, 
								source.GetColumnDouble(factColumnName));
						}
					}
				}

				// Marks the destination dirty after the direct column writes.
				dest.SetCalculatorDirty();
				
				// If looking up the source's name in this job does not return dest (another
				// calculator has the name, or none does), MakeUnique is called with that name.
				if (GetFactory().GetShiftRateCalculator(dest.JobAttachedTo, source.Name) != dest)
				{
					dest.MakeUnique(source.Name);
				}
				
				dest.UserTag1UID = source.UserTag1UID;
				dest.UserTag2UID = source.UserTag2UID;
				dest.UserTag3UID = source.UserTag3UID;
			}
			finally
			{
				EndBatchOperation(dest.JobAttachedTo);
			}
		}

		#endregion

		#region Clear Context Menu

		/// <summary>
		/// Sets the same 84 work hour and scale columns to zero, then marks the calculator dirty.
		/// </summary>
		public void ClearAll(ShiftRateCalculator calc)
		{
			try
			{
				BeginBatchOperation(calc.JobAttachedTo);

				for (int shiftNumber = 1; shiftNumber <= 3;
					shiftNumber++)
				{
					for (int dayIndex = 0; dayIndex <= 6; dayIndex++)
					{
						string dayColumnNamePrefix = string.Format("Shift{0}Day{1}",
							shiftNumber, dayIndex);
						string workHourColumnName = dayColumnNamePrefix + "WorkHours";
						calc.SetColumnValueDirect(workHourColumnName, 0.0);
						for (int factRateIndex = 1; factRateIndex <= 3; factRateIndex++)
						{
							string factColumnName = dayColumnNamePrefix + "Scale" + 
								factRateIndex;
							calc.SetColumnValueDirect(factColumnName, 0.0);
						}
					}
				}

				
				calc.SetCalculatorDirty();
			}
			finally
			{
				EndBatchOperation(calc.JobAttachedTo);
			}
		}

		#endregion

		#region Inner Classes

		/// <summary>
		/// Finds an existing calculator by matching the Name column.
		/// </summary>
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(string name)
			{
				mColumnValues["Name"] = name;
			}
		}

		/// <summary>
		/// Holds the job, name and cost item UID given to the new calculator's constructor.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mName;
			private Guid mCostItemUid;

			public CreateCommand(Job job, string name, Guid costItemUid)
			{
				mJob = job;
				mName = name;
				mCostItemUid = costItemUid;
			}
			
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ShiftRateCalculator(mJob, mName, mCostItemUid, (ShiftRateCalculatorFactory) factory);
			}

			// We don't throw an exception as we handle the checking in the CreateBusinessObject method.
			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return null;
			}
		}

		#endregion

		#region Member Variables
		
		/// <summary>
		/// Created when the type is first initialized; GetFactory and Initialize both use this
		/// instance.
		/// </summary>
		private static readonly ShiftRateCalculatorFactory mInstance = new ShiftRateCalculatorFactory();
		
		#endregion // Member Variables
	}
}
