/*
 * Lists string identifiers for the message types sent to and from the job consolidation server:
 * start notice, status updates, and paired request and response kinds. Each constant's value
 * equals its own name.
 */
namespace TalvoNix.JobConsolidation.Common
{
	public class RequestTypes
	{
		public const string JobConsolidationServerStarted = "JobConsolidationServerStarted";
		public const string JobConsolidationServerRequest = "JobConsolidationServerRequest";
		public const string JobConsolidationServerResponse = "JobConsolidationServerResponse";
		public const string JobConsolidationStatusUpdate = "JobConsolidationStatusUpdate";
		public const string JobConsolidationServerBenchmarkRequest = "JobConsolidationServerBenchmarkRequest";
		public const string JobConsolidationServerBenchmarkResponse = "JobConsolidationServerBenchmarkResponse";
		public const string JobConsolidationServerDataRequest = "JobConsolidationServerDataRequest";
		public const string JobConsolidationServerDataResponse = "JobConsolidationServerDataResponse";
	}
}
