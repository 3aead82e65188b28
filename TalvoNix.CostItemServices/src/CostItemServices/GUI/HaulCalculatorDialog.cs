/*
 * Edits one haul calculator record through a record dialog controller. Init attaches to the
 * controller, takes the single selected calculator, binds each form control to a named calculator
 * property on the first successful call, and subscribes one shared handler to update events from
 * the calculator, its cost item and its employment. A unit of measure change refreshes the
 * unit-bearing captions through UpdateLabels, which moves itself onto the UI thread when needed. A
 * change of the employment's cost driver to a quantity driver shows an error and cancels the
 * dialog. Subscriptions are removed when the controller raises FormAboutToClose, or when Init runs
 * again while a controller is already set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using TalvoNix.JobServices;
using static TalvoNix.JobServices.BusinessObject;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	public class HaulCalculatorDialog : HaulCalculatorForm, IRecordDialog
	{
		private Container components;
		private RecordDialogController mDialogController;
		private Job mJob;
		private HaulCalculator mCalculator;
		/// <summary>
		/// Stays true until an Init call gets exactly one calculator, so an Init that returns early
		/// leaves the bindings still to be made.
		/// </summary>
		private bool mIsFirstTime = true;
		/// <summary>
		/// Both delegates are created once in the constructor, and the same instances are used for
		/// every subscribe and unsubscribe.
		/// </summary>
		private EventHandler mFormAboutToCloseHandler;
		private BusinessObjectUpdatedEventHandler mBusinessObjectUpdatedHandler;

		public HaulCalculatorDialog()
		{
			this.InitializeComponent();

			this.mFormAboutToCloseHandler = new EventHandler(this.HandleFormAboutToClose);
			this.mBusinessObjectUpdatedHandler = new BusinessObjectUpdatedEventHandler(this.HandleBusinessObjectUpdated);
		}

		public void Init(RecordDialogController controller)
		{
			// On a repeat Init, the handlers are detached from the previous controller and
			// calculator first. mCalculator still refers to the old calculator here, so those are
			// the objects released.
			if (this.mDialogController != null)
			{
				this.HandleFormAboutToClose(this, EventArgs.Empty);
			}

			this.mDialogController = controller;
			this.mDialogController.FormAboutToClose += this.mFormAboutToCloseHandler;
			if (controller.Job != this.mJob)
			{
				this.mJob = controller.Job;
			}

			ArrayList selectedObjectList = controller.GetBusinessObjects();
			// A null list, an empty selection or several selected objects leave the dialog with no
			// calculator. Only the controller's FormAboutToClose subscription remains, and that is
			// the only thing HandleFormAboutToClose then removes.
			if ((selectedObjectList == null) || (selectedObjectList.Count != 1))
			{
				this.mCalculator = null;
				return;
			}

			// The single selected object must be a HaulCalculator, or this cast throws
			// InvalidCastException.
			this.mCalculator = (HaulCalculator)selectedObjectList[0];
			// Bindings are registered only once. Later Init calls, even with a different
			// controller, add no new bindings.
			if (this.mIsFirstTime)
			{
				this.mDialogController.BindControlToProperty(this.rbDuration, "IsDurationMode");
				this.mDialogController.BindControlToProperty(this.rbQuantity, "IsQuantityMode");
				this.mDialogController.BindControlToProperty(this.lkupUM, "UnitOfMeasureUID");
				this.mDialogController.BindControlToProperty(this.txtQuantity1, "Quantity1");
				this.mDialogController.BindControlToProperty(this.txtQuantity2, "Quantity2");
				this.mDialogController.BindControlToProperty(this.txtQuantity3, "Quantity3");
				this.mDialogController.BindControlToProperty(this.lblQuantityTotal, "QuantityTotal");
				this.mDialogController.BindControlToProperty(this.txtHaulDistance1, "HaulDistance1");
				this.mDialogController.BindControlToProperty(this.txtHaulDistance2, "HaulDistance2");
				this.mDialogController.BindControlToProperty(this.txtHaulDistance3, "HaulDistance3");
				this.mDialogController.BindControlToProperty(this.lblHaulDistanceTotal, "HaulDistanceTotal");
				this.mDialogController.BindControlToProperty(this.txtAveragePayload1, "AveragePayload1");
				this.mDialogController.BindControlToProperty(this.txtAveragePayload2, "AveragePayload2");
				this.mDialogController.BindControlToProperty(this.txtAveragePayload3, "AveragePayload3");
				this.mDialogController.BindControlToProperty(this.lblAveragePayloadTotal, "AveragePayloadTotal");
				this.mDialogController.BindControlToProperty(this.txtTotalLoads1, "TotalLoads1");
				this.mDialogController.BindControlToProperty(this.txtTotalLoads2, "TotalLoads2");
				this.mDialogController.BindControlToProperty(this.txtTotalLoads3, "TotalLoads3");
				this.mDialogController.BindControlToProperty(this.lblTotalLoadsTotal, "TotalLoadsTotal");
				this.mDialogController.BindControlToProperty(this.txtLoadTime1, "LoadTime1");
				this.mDialogController.BindControlToProperty(this.txtLoadTime2, "LoadTime2");
				this.mDialogController.BindControlToProperty(this.txtLoadTime3, "LoadTime3");
				this.mDialogController.BindControlToProperty(this.lblLoadTimeTotal, "LoadTimeTotal");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedFull1, "TravelSpeedFull1");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedFull2, "TravelSpeedFull2");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedFull3, "TravelSpeedFull3");
				this.mDialogController.BindControlToProperty(this.lblTravelSpeedFullTotal, "TravelSpeedFullTotal");
				this.mDialogController.BindControlToProperty(this.txtDumpTime1, "DumpTime1");
				this.mDialogController.BindControlToProperty(this.txtDumpTime2, "DumpTime2");
				this.mDialogController.BindControlToProperty(this.txtDumpTime3, "DumpTime3");
				this.mDialogController.BindControlToProperty(this.lblDumpTimeTotal, "DumpTimeTotal");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedEmpty1, "TravelSpeedEmpty1");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedEmpty2, "TravelSpeedEmpty2");
				this.mDialogController.BindControlToProperty(this.txtTravelSpeedEmpty3, "TravelSpeedEmpty3");
				this.mDialogController.BindControlToProperty(this.lblTravelSpeedEmptyTotal, "TravelSpeedEmptyTotal");
				this.mDialogController.BindControlToProperty(this.txtCycleTime1, "CycleTime1");
				this.mDialogController.BindControlToProperty(this.txtCycleTime2, "CycleTime2");
				this.mDialogController.BindControlToProperty(this.txtCycleTime3, "CycleTime3");
				this.mDialogController.BindControlToProperty(this.lblCycleTimeFull, "CycleTimeTotal");
				this.mDialogController.BindControlToProperty(this.txtWorkEfficiency1, "WorkEfficiency1");
				this.mDialogController.BindControlToProperty(this.txtWorkEfficiency2, "WorkEfficiency2");
				this.mDialogController.BindControlToProperty(this.txtWorkEfficiency3, "WorkEfficiency3");
				this.mDialogController.BindControlToProperty(this.lblWorkEfficiencyTotal, "WorkEfficiencyTotal");
				this.mDialogController.BindControlToProperty(this.lblHaulerHours1, "HaulerHours1");
				this.mDialogController.BindControlToProperty(this.lblHaulerHours2, "HaulerHours2");
				this.mDialogController.BindControlToProperty(this.lblHaulerHours3, "HaulerHours3");
				this.mDialogController.BindControlToProperty(this.lblHaulerHoursTotal, "HaulerHoursTotal");
				// All four hours-per-shift labels bind to the same HoursPerShift property, so they
				// always show one value.
				this.mDialogController.BindControlToProperty(this.lblHoursPerShift1, "HoursPerShift");
				this.mDialogController.BindControlToProperty(this.lblHoursPerShift2, "HoursPerShift");
				this.mDialogController.BindControlToProperty(this.lblHoursPerShift3, "HoursPerShift");
				this.mDialogController.BindControlToProperty(this.lblHoursPerShiftTotal, "HoursPerShift");
				this.mDialogController.BindControlToProperty(this.lblConcurrentHaulers1, "ConcurrentHaulers1");
				this.mDialogController.BindControlToProperty(this.lblConcurrentHaulers2, "ConcurrentHaulers2");
				this.mDialogController.BindControlToProperty(this.lblConcurrentHaulers3, "ConcurrentHaulers3");
				this.mDialogController.BindControlToProperty(this.txtConcurrentHaulersTotal, "ConcurrentHaulersTotal");
				this.mDialogController.BindControlToProperty(this.lblTotalDuration1, "TotalDuration1");
				this.mDialogController.BindControlToProperty(this.lblTotalDuration2, "TotalDuration2");
				this.mDialogController.BindControlToProperty(this.lblTotalDuration3, "TotalDuration3");
				this.mDialogController.BindControlToProperty(this.txtTotalDurationTotal, "TotalDurationTotal");
			}

			// The CostItem property reads from mCalculator, so these subscriptions must come after
			// the assignment above. All three sources feed one handler, which filters by changed
			// property name.
			this.CostItem.BusinessObjectUpdated += this.mBusinessObjectUpdatedHandler;
			this.mCalculator.BusinessObjectUpdated += this.mBusinessObjectUpdatedHandler;
			this.mCalculator.Employment.BusinessObjectUpdated += this.mBusinessObjectUpdatedHandler;
			// Runs after subscribing, so the captions reflect the current units before any update
			// event arrives.
			this.UpdateLabels();
			this.mIsFirstTime = false;
		}

		/// <summary>
		/// Returns null when there is no calculator. The code here only uses it after checking that
		/// mCalculator is set.
		/// </summary>
		private CostItem CostItem
		{
			get
			{
				if (this.mCalculator == null)
				{
					return null;
				}
				return this.mCalculator.CostItem;
			}
		}

		/// <summary>
		/// The unit of measure test comes first, so an event that names both a unit and
		/// CostDriverUID only refreshes the labels.
		/// </summary>
		private void HandleBusinessObjectUpdated(BusinessObjectUpdatedEventArgs e)
		{
			// A change to any of the three unit of measure properties, on any subscribed object,
			// refreshes the unit captions.
			if ((e.Contains("UnitOfMeasureUID") == true) || (e.Contains("StoredUnitOfMeasureUID") == true) || (e.Contains("AlternateUnitOfMeasureUID") == true))
			{
				this.UpdateLabels();
			}
			else if ((e.UpdatedObject is Employment == true) && (e.Contains("CostDriverUID") == true) && (this.mCalculator.Employment.CostDriver.IsQuantity == true))
			{
				// Cancel the form if the cost driver has changed and the new type is Quantity
				ErrorHandler.Instance.ShowError(UIContent.Attention, String.Format(UIContent.HaulCalculatorErrorCostDriver, this.mCalculator.Employment.CostDriver.Description), null);
				// The Cancel result is set before Close so the dialog's caller sees it as
				// cancelled.
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.Close();
			}
		}

		/// <summary>
		/// This handler is also called directly by Init to release a previous binding.
		/// mDialogController is always set by then, because the event is only subscribed after
		/// assignment and Init checks it before calling.
		/// </summary>
		private void HandleFormAboutToClose(object sender, EventArgs e)
		{
			if (this.mCalculator != null)
			{
				this.CostItem.BusinessObjectUpdated -= this.mBusinessObjectUpdatedHandler;
				this.mCalculator.BusinessObjectUpdated -= this.mBusinessObjectUpdatedHandler;
				this.mCalculator.Employment.BusinessObjectUpdated -= this.mBusinessObjectUpdatedHandler;
			}
			this.mDialogController.FormAboutToClose -= this.mFormAboutToCloseHandler;
		}

		/// <summary>
		/// Can be reached from update events. Off the UI thread it re-posts itself asynchronously
		/// with BeginInvoke, and if no window handle exists yet the refresh is dropped.
		/// </summary>
		private void UpdateLabels()
		{
			if (this.IsHDDisposed == true)
			{
				return;
			}
			if (this.InvokeRequired == true)
			{
				if (this.IsHandleCreated == true)
				{
					this.BeginInvoke(new MethodInvoker(this.UpdateLabels));
				}
			}
			else
			{
				// The form is checked again on the UI thread because it can be disposed between
				// posting and running.
				if (this.IsDisposed == true)
				{
					return;
				}
				// The calculator's unit labels haul distance and speeds, while the cost item's
				// unit labels quantity and payload. For a calculator unit named km and an hour
				// text of HR, the speed unit reads km/HR.
				string hcUMName = this.mCalculator.DisplayedUnitOfMeasure.Name;
				string costItemUMName = this.CostItem.DisplayedUnitOfMeasure.Name;
				string perHourUMName = String.Format("{0}/{1}", hcUMName, UIContent.HourUppercase);
				
				// The calculator's resource code goes into both mode buttons and the concurrent
				// haulers caption.
				this.rbQuantity.Text = String.Format(UIContent.HaulCalculatorFormatModeQuantity, this.mCalculator.ResourceCode);
				this.rbDuration.Text = String.Format(UIContent.HaulCalculatorFormatModeDuration, this.mCalculator.ResourceCode);
				this.lblConcurrentHaulers.Text = String.Format(UIContent.HaulCalculatorFormatResourceQuantity, this.mCalculator.ResourceCode);

				this.lblQuantity.Text = String.Format(UIContent.HaulCalculatorFormatQuantity, costItemUMName);
				this.lblQuantityUM.Text = costItemUMName;
				this.lblHaulDistance.Text = String.Format(UIContent.HaulCalculatorFormatHaulDistance, hcUMName);
				this.lblAveragePayload.Text = String.Format(UIContent.HaulCalculatorFormatAveragePayload, costItemUMName);
				this.lblAveragePayloadUM.Text = costItemUMName;
				this.lblTravelSpeedFull.Text = String.Format(UIContent.HaulCalculatorFormatTravelSpeedFull, perHourUMName);
				this.lblTravelSpeedFullUM.Text = perHourUMName;
				this.lblTravelSpeedEmpty.Text = String.Format(UIContent.HaulCalculatorFormatTravelSpeedEmpty, perHourUMName);
				this.lblTravelSpeedEmptyUM.Text = perHourUMName;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called first in the constructor. It creates the container that Dispose releases.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			Text = "HaulCalculatorDialog";
		}
	}
}
