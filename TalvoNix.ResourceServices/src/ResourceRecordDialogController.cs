using System;
using System.Windows.Forms;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// The controller of the record dialog of a resource and of its cost records (which open the
	/// dialog of their resource).
	/// </summary>
	public class ResourceRecordDialogController : RecordDialogController
	{
		public ResourceRecordDialogController(Job job, Control parentControl, BusinessObjectFactory factory, Type businessObjectType)
			: base(job, parentControl, factory, businessObjectType)
		{
		}
	}
}
