using System;
using System.Collections;
using System.Windows.Forms;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.JobServices
{
	public abstract partial class BusinessObjectFactory
	{
		/// <summary>
		/// Asks, for each object whose unit of measure the request changes, whether its values that
		/// depend on the unit are converted and by which factor (UnitOfMeasureRequestConversionFactorDialog).
		/// The answers go on the request, where BusinessObject reads them when the unit changes:
		/// ConvertUMDependentValuesResponseCode and the factors by object UID under
		/// UMConversionFactorResponseCode.
		/// </summary>
		protected void GetUnitOfMeasureConversionResponse(ColumnChangeRequest request, bool isMultiple)
		{
			bool convert = false;
			Hashtable factors = new Hashtable();

			foreach (ColumnChangeInfo info in request.ColumnChangeInfos)
			{
				BusinessObject businessObject = request.GetBusinessObject(info);
				if (businessObject == null || !(info.mCurrentValue is Guid) || !(info.mProposedValue is Guid))
					continue;

				UnitOfMeasure oldUM = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(request.Job, (Guid)info.mCurrentValue);
				UnitOfMeasure newUM = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(request.Job, (Guid)info.mProposedValue);
				if (oldUM == null || newUM == null || oldUM == newUM)
					continue;

				using (GUI.UnitOfMeasureRequestConversionFactorDialog dialog = new GUI.UnitOfMeasureRequestConversionFactorDialog())
				{
					dialog.Init(businessObject, isMultiple, oldUM, newUM);
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						convert = true;
						factors[businessObject.UID] = dialog.Factor;
					}
				}
			}

			request.SetUserResponse(BusinessObject.ConvertUMDependentValuesResponseCode, convert);
			request.SetUserResponse(BusinessObject.UMConversionFactorResponseCode, factors);
		}
	}
}
