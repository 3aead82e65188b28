using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Summary description for the CostItemAssemblyCalculationLinkActionConsumer class.
	/// </summary>
	public class CostItemAssemblyCalculationLinkActionConsumer : IActionConsumer
	{
		#region IActionConsumer Members

		/// <summary>
		/// Constructor that initializes the action in the CostItemAssemblyCalculationLink grids.
		/// </summary>
		public CostItemAssemblyCalculationLinkActionConsumer()
		{
			// None.			
		}

		public Type GetDestinationDialogType(TalvoNix.SecurityServices.Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			// NOTE: The destination dialog is based solely on the action identifier.			
			return action.DestinationDialogType;
		}

		public bool IsFocusRequired
		{
			get
			{
				return true;
			}
		}

		public bool IsActionAvailable(TalvoNix.SecurityServices.Action action)
		{			
			return true;
		}

		public bool IsActionVisible(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
		{			
			return true;
		}

		public bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs boEventArgs = (BusinessObjectActionEventArgs)e;
			// Exactly one column with at least one row must be selected; any other selection
			// disables both actions.
			if (boEventArgs.SelectedObjectCount >= 1 && boEventArgs.SelectedColumnNames != null &&
                boEventArgs.SelectedColumnNames.Count == 1)
			{
				// NOTE: A grid only allows one cell to be selected at a time. However, multiple rows
				// can be selected. So a single column name is used in combination with one or more
				// business objects to determine the proper state of the command. Basically, this means 
				// that at most one column name will be selected and it will contain a value. However, 
				// there can be multiple rows selected.

				// Gets the selected column name.
				string selectedColumnName = boEventArgs.SelectedColumnNames.OfType<string>().First();  				
				
				// Gets all of the selected business objects as a collection.
				// NOTE: First convert to an IEnumerable<BusinessObject> since all system functions work on
				// IEnumerable.
				IEnumerable<BusinessObject> selectedmBusinessObjects = boEventArgs.SelectedObjects.OfType<BusinessObject>();
				
				// Determine which action we are determing the enabled status for.
				switch (action.Identifier)
				{
					case "UnlinkFromAssemblyCalculation": // Unlink cells from calc link				
						// Unlinking is enabled if any selected row has a link, since rows without
						// a link are skipped when unlinking.
						return selectedmBusinessObjects.Any(bo => this.CanUnlinkFromAssemblyCalculation(bo, selectedColumnName)); // Use Any
					case "LinkToAssemblyCalculation": // Link cells to cost calc link
						// Linking is enabled only if every selected row can be linked, because all
						// selected rows receive the same link.
						return selectedmBusinessObjects.All(bo => this.CanLinkFromAssemblyCalculation(bo, selectedColumnName)); // Use All
					default: // An action was selected that we do not understand so return false
						return false;
				}
			}
			return false;
		}

		private bool CanLinkFromAssemblyCalculation(BusinessObject businessObject, string selectedColumnName)
		{
			// Do not allow linking on columns that do not allow calculation linking.
			if (!businessObject.Factory.GetColumnInfo(selectedColumnName).IsCalculationLinkingAllowed)
			{
				return false;
			}

			// A column that is read-only for calculation input cannot be linked or unlinked.
			if (businessObject.IsColumnReadOnly(selectedColumnName, InputSource.Calculation))
			{
				return false;
			}

			CostItemAssemblyEmployment costItemAssemblyEmployment = (businessObject as ICostItemAssemblyEmploymentComponent)?.GetCostItemAssemblyEmployment();

			// Rows that belong to a sub-assembly employment cannot be linked.
			if (costItemAssemblyEmployment?.GetCostItemSubAssembly() != null)
			{
				return false;
			}

			// Only allow linking to a calc if an existing link doesn't already exist
			return CostItemAssemblyCalculationLinkFactory.GetLink(businessObject, selectedColumnName) == null;
		}

		private bool CanUnlinkFromAssemblyCalculation(BusinessObject businessObject, string selectedColumnName)
		{			
			// Do not allow unlinking on columns that do not allow calculation linking.
			if (!businessObject.Factory.GetColumnInfo(selectedColumnName).IsCalculationLinkingAllowed)
			{
				return false;
			}

			if (businessObject.IsColumnReadOnly(selectedColumnName, InputSource.Calculation))
			{
				return false;
			}

			// Only allow unlinking if a link exists
			return CostItemAssemblyCalculationLinkFactory.GetLink(businessObject, selectedColumnName) != null;
		}
		#endregion		

		private void HandleLinkToAssemblyCalculation(object sender, BusinessObjectActionEventArgs e)
		{
			// The assembly shown by the controller sets which calculations are offered; with none,
			// nothing happens.
			CostItemAssembly costItemAssembly = e.Controller.RecordBusinessObjects.OfType<CostItemAssembly>().FirstOrDefault();
			if (costItemAssembly == null)
			{
				return;
			}

			List<BusinessObject> selectedObjects = e.SelectedObjects?.OfType<BusinessObject>().ToList();
			if (selectedObjects == null || selectedObjects.Count < 1)
			{
				return;
			}

			string selectedColumnName = e.SelectedColumnNames?.OfType<string>().FirstOrDefault();
			if (selectedColumnName == null)
			{
				return;
			}

			Filter filter = new Filter();
			// The filter value is taken as a literal, so the picker lists only calculations of
			// this assembly.
			filter.AddCondition("CostItemAssemblyUID", Condition.OperatorType.EQUAL, costItemAssembly.UID).IsLiteral = true;

			SelectionRegister selectionRegister = DialogManager.Instance.ShowSelectionRegisterDialog(e.Job, CostItemAssemblyCalculationFactory.GetFactory(), false, e.ParentForm, filter);

			if (selectionRegister.Cancelled)
			{
				return;
			}

			CostItemAssemblyCalculation calc = selectionRegister.SelectedRow as CostItemAssemblyCalculation;
			if (calc == null)
			{
				return;
			}

			Guid[] businessObjectUIDs = selectedObjects.Select(bo => bo.UID).ToArray();
			// Links are created by a background request using the UIDs and the factory type name
			// of the first selected row, so all selected rows are assumed to share that factory.
			BusinessObjectRequestManager.RequestWork(e.JobArray, CostItemAssemblyCalculationLinkFactory.GetFactory(), "CreateCostItemAssemblyCalculationLinks", null, e.Job, calc, selectedObjects.First().Factory.GetType().FullName, selectedColumnName, businessObjectUIDs);
			// Read-only states change once a cell is linked, so the grid refreshes them.
			e.Grid.UpdateReadOnlyColumns();
		}

		private void HandleUnlinkFromAssemblyCalculation(object sender, BusinessObjectActionEventArgs e)
		{
			IEnumerable<BusinessObject> selectedObjects = e.SelectedObjects?.OfType<BusinessObject>();
			string selectedColumnName = e.SelectedColumnNames?.OfType<string>().FirstOrDefault();

			List<CostItemAssemblyCalculationLink> links = new List<CostItemAssemblyCalculationLink>();

			if (selectedObjects != null)
			{
				foreach (BusinessObject bo in selectedObjects)
				{
					CostItemAssemblyCalculationLink link = CostItemAssemblyCalculationLinkFactory.GetLink(bo, selectedColumnName);
					if (link != null)
					{
						links.Add(link);
					}
				}
			}

			// Rows without a link add nothing; the delete request is still sent, and may be empty.
			CostItemAssemblyCalculationLinkFactory.GetFactory().RequestDeleteBusinessObjects(e.Job, new ArrayList(links));
		}

		
	}
}
