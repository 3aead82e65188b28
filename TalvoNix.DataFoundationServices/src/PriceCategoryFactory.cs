/*
 * Serves one shared factory for the PriceCategories table: it creates price categories by
 * description, lists a job's live ones in DisplayOrder, and names the dialogs that show and edit
 * them. SetAssignments rebuilds a job's whole PriceCategoryAssignments table from a map of price
 * category UIDs to cost categories. It works through PriceCategoryAssignmentFactory inside a
 * single BatchHelper scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the price categories of a job (table PriceCategories).
	/// </summary>
	public class PriceCategoryFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.PriceCategoryFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly PriceCategoryFactory mInstance = new PriceCategoryFactory();

		public static void Initialize()
		{
			mInstance.Init(new PriceCategory(), "PriceCategories");
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}

		/// <summary>Foundation data is edited in the foundation data dialog of the estimate program.</summary>
		public override Type GetRegisterDialogTypeForEditing()
		{
			// Type.GetType returns null when the estimate assembly or the dialog type cannot be
			// found, so callers get null instead of a type.
			return Type.GetType("TalvoNix.MainInterface.GUI.FoundationDataDialog, " +
				TalvoNix.CommonStrings.Tokens.FoldersAndFiles.EstimateAssemblyName);
		}

		protected PriceCategoryFactory()
		{
		}

		public static PriceCategoryFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>The job's price categories in display order.</summary>
		public PriceCategory[] GetPriceCategories(Job job)
		{
			// Deleted categories are filtered out before sorting; categories with equal
			// DisplayOrder keep the factory's order, because OrderBy is stable.
			return GetBusinessObjects(job).OfType<PriceCategory>().Where(p => !p.IsDeleted).OrderBy(p => p.DisplayOrder).ToArray();
		}

		/// <summary>
		/// Replaces the assignments of cost categories to price categories by the given ones (cost
		/// categories by price category UID).
		/// </summary>
		public void SetAssignments(Job job, Dictionary<Guid, List<CostCategory>> costCategoriesByPriceCategory)
		{
			PriceCategoryAssignmentFactory assignmentFactory = PriceCategoryAssignmentFactory.GetFactory();
			using (new BatchHelper(job, assignmentFactory))
			{
				// A snapshot of every live assignment of the job, not only those of the price
				// categories named in the map.
				ArrayList oldAssignments = new ArrayList(assignmentFactory.GetBusinessObjects(job).OfType<PriceCategoryAssignment>().Where(a => !a.IsDeleted).ToArray());
				if (oldAssignments.Count > 0)
				{
					assignmentFactory.DeleteBusinessObjects(job, oldAssignments);
				}
				// An empty map therefore leaves the job with no assignments, and a price category
				// that is missing from the map loses all of its cost categories.
				foreach (KeyValuePair<Guid, List<CostCategory>> pair in costCategoriesByPriceCategory)
				{
					foreach (CostCategory costCategory in pair.Value)
					{
						// Makes one assignment per cost category, stored by its Name; for example,
						// {P1: [A, B], P2: [C]} makes three rows.
						assignmentFactory.CreatePriceCategoryAssignment(job, pair.Key, costCategory.Name);
					}
				}
			}
		}

		public PriceCategory CreatePriceCategory(Job job, string description)
		{
			return (PriceCategory)CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default price category gets an empty description; the PriceCategory constructor
			// sets its DisplayOrder to the current count.
			return CreatePriceCategory(job, string.Empty);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PriceCategory(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string description)
			{
				mColumnValues["Description"] = description;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mDescription;

			public CreateCommand(Job job, string description)
			{
				mJob = job;
				mDescription = description;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new PriceCategory(mJob, mDescription, (PriceCategoryFactory)factory);
			}
		}
	}
}
