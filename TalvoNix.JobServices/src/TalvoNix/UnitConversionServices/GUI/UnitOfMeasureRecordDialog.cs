/*
 * Record dialog for a unit of measure. On the first Init it binds each editor and label to a named
 * property through the controller.
 */
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UnitConversionServices.GUI
{
	public class UnitOfMeasureRecordDialog : UnitOfMeasureRecordForm, IRecordDialog
	{
		private RecordDialogController mDialogController;

		public UnitOfMeasureRecordDialog() :
			base()
		{
		}

		public void Init(RecordDialogController controller)
		{
			if(mDialogController == null)
			{
				mDialogController = controller;

				mDialogController.BindControlToProperty(txtUMName, "Name");
				// The name is bound twice, to the editable box and to the label.
				mDialogController.BindControlToProperty(lblMeasureName, "Name");
				mDialogController.BindControlToProperty(txtFactor, "Factor");
				mDialogController.BindControlToProperty(lkUpMeasureType, "MeasurementTypeUID");
				mDialogController.BindControlToProperty(lkUpMeasureSystem, "MeasurementSystemUID");
				mDialogController.BindControlToProperty(lkUpAlternateUM, "DefaultAlternateUID");
				mDialogController.BindControlToProperty(lblBase, "BaseName");
				mDialogController.BindControlToProperty(txtAgency, "Agency");
				mDialogController.BindControlToProperty(txtUDF1, "UserDefined1");
				mDialogController.BindControlToProperty(txtUDF2, "UserDefined2");
				mDialogController.BindControlToProperty(txtUDF3, "UserDefined3");
			}
			// Later Init calls replace the controller without repeating the bindings.
			mDialogController = controller;
		}
	}
}
