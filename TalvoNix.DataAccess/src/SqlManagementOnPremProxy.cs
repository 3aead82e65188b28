using System;
using System.IO;
using System.Threading.Tasks;
using TalvoNix.Shared;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Implementation of the services provided by the proxies.
	/// </summary>
	internal class SqlManagementOnPremProxy : SqlManagementProxy
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlManagementOnPremProxy"/> class.
		/// </summary>
		/// <param name="services">SQL services the proxy is to use.</param>
		public SqlManagementOnPremProxy(SqlManagementServices services)
		{
			Services = services;
		}

		/// <summary>
		/// Gets the services this instance uses.
		/// </summary>
		/// <value>The services.</value>
		public SqlManagementServices Services
		{
			get;
		}

		/// <summary>
		/// Clones the template job's policies and settings to the target database asynchronously.
		/// </summary>
		/// <param name="targetDatabase">Name of the target database.</param>
		public override Task CloneTemplateJobPoliciesAndSettingsAsync(string targetDatabase)
		{
			// do nothing for on-premise
			return Task.CompletedTask;
		}

		/// <summary>
		/// Asynchronously drops the database objects.
		/// </summary>
		/// <param name="database">The database.</param>
		public override Task DropDatabaseObjectsAsync(string database)
		{
			try
			{
				// Errors are logged here and rethrown unchanged, so callers still see the original
				// exception and stack.
				Services.DropDatabaseObjects(database, LogManager.GetLogger());
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Asynchronously exports the database to the specified stream as a BacPac.
		/// </summary>
		/// <param name="database">The database.</param>
		/// <param name="tables">Tables to be exported with data</param>
		public override Task<Stream> ExportDatabaseBacPacAsync(string database, string[] tables)
		{
			try
			{
				// A null table list becomes an empty array before reaching the services; the whole
				// export is buffered in memory before the stream is returned.
				return Task.FromResult<Stream>(new MemoryStream(Services.ExportDatabase(database, tables ?? new string[0], LogManager.GetLogger())));
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Asynchronously exports the database to the specified stream as a script.
		/// </summary>
		/// <param name="database">The database.</param>
		/// <param name="excludedTables"></param>
		public override Task<Stream> ExportDatabaseScriptAsync(string database, string[] excludedTables)
		{
			try
			{
				// Null excludedTables is treated as excluding nothing.
				return Task.FromResult<Stream>(new MemoryStream(Services.ExportScript(database, excludedTables ?? new string[0], LogManager.GetLogger())));
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw;
			}
		}

		public override Task ImportBacpacIntoEmptyDatabaseAsync(string database, string blobContainer, string blobFileName)
		{
			// Callers on premise must not route bacpac imports here; this always throws.
			throw new NotImplementedException("Not implemented in on-prem Estimate");
		}

		/// <summary>
		/// Asynchronously transfers tables from one database to another.
		/// </summary>
		/// <param name="fromDatabase">From database.</param>
		/// <param name="toDatabase">To database.</param>
		/// <param name="tablesWithData">The tables with data.</param>
		/// <param name="tablesWithSchemaOnly">The tables with schema only.</param>
		public override Task TransferTablesAsync(string fromDatabase, string toDatabase, string[] tablesWithData, string[] tablesWithSchemaOnly)
		{
			try
			{
				// The table arrays are passed through as given, null included.
				Services.TransferTables(fromDatabase, toDatabase, tablesWithData, tablesWithSchemaOnly, LogManager.GetLogger());
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw;
			}
		}
	}
}
