/*
 * Controller for a job and factory that raises UndoRequest with an IRequest.
 */
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
	public interface IUndoableController
	{
		Job Job {get;}
		BusinessObjectFactory Factory {get;}
		event UndoRequestHandler UndoRequest;
	}
}
