using System;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The event args class for the ShowPickRegister event.
	/// </summary>
	public class ShowPickRegisterEventArgs : EventArgs
	{
		public Job Job { get; private set; }

		public BusinessObjectFactory Factory { get; private set; }

		/// <summary>
		/// Has a public setter so handlers can change the filter used by the default register.
		/// </summary>
		public Filter Filter { get; set; }

		/// <summary>
		/// This is used to determine if the event is sufficiently handled. If an event handler sets the value to true, then the
		/// default register will not be displayed. Otherwise the default register is displayed.
		/// </summary>
		public bool IsHandled { get; set; }

		public ShowPickRegisterEventArgs(Job job, BusinessObjectFactory factory, Filter filter)
		{
			Job = job;
			Factory = factory;
			Filter = filter;
			// Starts unhandled, so the default register is shown unless a handler sets IsHandled
			// to true.
			IsHandled = false;
		}
	}	
}
