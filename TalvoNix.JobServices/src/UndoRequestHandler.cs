/*
 * Handler type for IUndoableController.UndoRequest, receiving the undo request.
 */
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
	public delegate void UndoRequestHandler(IRequest undoRequest);
}
