/*
 * Contract for a store of job data that benchmarks are computed from. Callers check
 * HasBenchmarkObjectType and call Authenticate before querying it. Job settings are then passed in
 * to count matching jobs, calculate benchmarks or fetch data points.
 */
using System.ComponentModel;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices.BenchmarkServices
{
	public interface IBenchmarkDataSource
	{
		string DataSourceName	{get;}
		bool HasAsEstimated	{get;}
		bool HasAsBuilt	{get;}
		bool HasBenchmarkObjectType(BenchmarkObjectType objectType);
		void Authenticate();
		PropertyDescriptorCollection GetJobFilterColumns();
		PropertyDescriptorCollection GetCostItemMatchingColumns();
		PropertyDescriptorCollection GetAccountMatchingColumns();
		/// <summary>
		/// CalculateBenchmarks takes an array of object settings, while GetDataPoints works on one
		/// object's settings.
		/// </summary>
		BenchmarkInfo[] CalculateBenchmarks(BenchmarkObjectType objectType,
			IBenchmarkJobSettings jobSettings, IBenchmarkObjectSettings[] objectSettingsArray);
		BenchmarkDataPointInfo[] GetDataPoints(BenchmarkObjectType objectType,
			IBenchmarkJobSettings jobSettings, IBenchmarkObjectSettings objectSettings);
		object[] GetJobFilterChoices(string jobColumnName);
		int GetNumberOfMatchingJobs(BenchmarkObjectType objectType, IBenchmarkJobSettings jobSettings);

		// Returns a caption provider that will be able to resolve a job column name to its caption.
		ICaptionProvider GetJobColumnCaptionProvider();
	}
}
