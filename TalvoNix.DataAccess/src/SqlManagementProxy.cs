using System.IO;
using System.Threading.Tasks;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Contract for database management operations; implementations decide whether work is truly
	/// asynchronous.
	/// </summary>
	public abstract class SqlManagementProxy
	{
		/// <summary>
		/// Asynchronously drops the database objects.
		/// </summary>
		/// <param name="database">The database.</param>
		public abstract Task DropDatabaseObjectsAsync(string database);

		/// <summary>
		/// Asynchronously exports the database to the specified stream as a BacPac.
		/// </summary>
		/// <param name="database">The database.</param>
		/// <param name="tables">Tables to be exported with data</param>
		public abstract Task<Stream> ExportDatabaseBacPacAsync(string database, string[] tables);

		/// <summary>
		/// Asynchronously exports the database to the specified stream as a script.
		/// </summary>
		/// <param name="database">The database.</param>
		/// <param name="excludedTables"></param>
		public abstract Task<Stream> ExportDatabaseScriptAsync(string database, string[] excludedTables);

		/// <summary>
		/// Asynchronously transfers tables from one database to another.
		/// </summary>
		/// <param name="fromDatabase">From database.</param>
		/// <param name="toDatabase">To database.</param>
		/// <param name="tablesWithData">The tables with data.</param>
		/// <param name="tablesWithSchemaOnly">The tables with schema only.</param>
		public abstract Task TransferTablesAsync(string fromDatabase, string toDatabase, string[] tablesWithData, string[] tablesWithSchemaOnly);

		/// <summary>
		/// Clones the template job's policies and settings to the target database asynchronously.
		/// </summary>
		/// <param name="targetDatabase">Name of the target database.</param>
		public abstract Task CloneTemplateJobPoliciesAndSettingsAsync(string targetDatabase);

		/// <summary>
		/// Imports a bacpac stored in a blob container into a database that must already exist and
		/// be empty; some implementations throw instead.
		/// </summary>
		public abstract Task ImportBacpacIntoEmptyDatabaseAsync(string database, string blobContainer, string blobFileName);
	}
}
