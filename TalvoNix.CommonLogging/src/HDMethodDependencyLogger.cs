using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CommonLogging
{
	/// <summary>
	/// Times one call of a method that other work depends on (loading a job, archiving it, ...)
	/// and logs, when disposed, its name, type and data, how long it took, whether it succeeded
	/// and the custom properties the method set on the way.
	/// </summary>
	public sealed class HDMethodDependencyLogger : IDisposable
	{
		private readonly Stopwatch mStopwatch = Stopwatch.StartNew();
		private bool mDisposed;

		public HDMethodDependencyLogger(string name, string type = null, string data = null, IDictionary<string, object> customProperties = null)
		{
			Name = name;
			Type = type;
			Data = data;
			CustomProperties = customProperties != null ? new Dictionary<string, object>(customProperties) : new Dictionary<string, object>();
			Success = true;
		}

		public string Name { get; }
		public string Type { get; }
		public string Data { get; }
		public bool Success { get; set; }
		public IDictionary<string, object> CustomProperties { get; }

		public void Dispose()
		{
			if (mDisposed)
				return;
			mDisposed = true;
			mStopwatch.Stop();

			string properties = string.Join(", ", CustomProperties.Select(p => p.Key + "=" + p.Value));
			LogManager.Log(Success ? Level.Debug : Level.Warning, "Dependency {0} [{1}: {2}] took {3} ms, success={4} {5}",
				Name, Type, Data, mStopwatch.ElapsedMilliseconds, Success, properties);
		}
	}
}
