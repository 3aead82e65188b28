/*
 * Status dialog for benchmark refreshes whose liveness check re-authenticates the data sources it
 * was built with.
 */
using System;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.BenchmarkServices.GUI
{
    public class BenchmarkStatusDialog : TalvoNix.JobServices.GUI.ServerOperationStatusDialog
	{
		IBenchmarkDataSource mDataSourceAsEstimated;
		IBenchmarkDataSource mDataSourceAsBuilt;

		public BenchmarkStatusDialog(IBenchmarkDataSource dataSourceAsEstimated, IBenchmarkDataSource dataSourceAsBuilt)
		{
			mDataSourceAsEstimated = dataSourceAsEstimated;
			mDataSourceAsBuilt = dataSourceAsBuilt;
			Text = UIContent.StatusTitleBenchmarking;
		}

		protected override string ServerNotRespondingMessage => UIContent.ErrorBenchmarkDataSourceNotResponding;

		/// <summary>
		/// Returns true when every non-null source authenticates. A source that fills both roles is
		/// called once, and any exception gives false without being passed on.
		/// </summary>
		protected override bool Ping(Guid clientUid)
		{
			try
			{
				mDataSourceAsEstimated?.Authenticate();
				if (mDataSourceAsBuilt != mDataSourceAsEstimated) mDataSourceAsBuilt?.Authenticate();
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
