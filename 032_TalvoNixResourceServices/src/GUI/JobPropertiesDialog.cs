using System;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices.GUI
{
	/// <summary>
	/// The job properties window. So far it holds only what other parts use: the event raised
	/// when a change of the job's properties asks for the plug days of its rolled-up cost items
	/// to be calculated again (the cost item actions listen to it). Its tabs (cash flow, cost
	/// basis, competitors, cover sheet, fuel costs, folder tags) are not written yet.
	/// </summary>
	public class JobPropertiesDialog : HDBaseForm
	{
		public static event Action<Job> RecalculatePlugDays;
	}
}
