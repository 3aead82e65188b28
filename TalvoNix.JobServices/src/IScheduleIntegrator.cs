/*
 * Plug-in contract for a scheduling link. Each of the six operations takes the main form and has a
 * matching Can property that a caller can check first. IsDefault and IsManual describe the
 * integrator itself.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	public interface IScheduleIntegrator
	{
		string ProductID { get; } // Scheduling Plug-In ProgID.
		bool IsDefault { get; } // Default Integrator? True/False
		bool IsManual { get; } // Manual Link to Schedule? True/False

		void ActivateScheduleApplication(Form mainForm);
		void ExportScheduleFile(Form mainForm);
		void UpdateEstimateDatesFromSchedule(Form mainForm);
		void UpdateScheduleCostsFromEstimate(Form mainForm);
		void UpdateEstimateFromSchedule(Form mainForm);
		void UpdateScheduleFromEstimate(Form mainForm);
		bool HasExtendedOptions { get; }
		bool CanActivateScheduleApplication { get; }
		bool CanExportScheduleFile { get; }
		bool CanUpdateEstimateDatesFromSchedule { get; }
		bool CanUpdateScheduleCostsFromEstimate { get; }
		bool CanUpdateEstimateFromSchedule { get; }
		bool CanUpdateScheduleFromEstimate { get; }
	}
}
