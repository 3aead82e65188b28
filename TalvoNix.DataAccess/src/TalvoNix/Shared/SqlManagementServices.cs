/*
 * Wraps SQL Server management tasks: importing a bacpac into an empty database, exporting a bacpac
 * or a T-SQL script, dropping user objects, and copying tables between databases. Each public
 * operation runs inside TrackOperation, which logs the start, the outcome and any exception. SMO
 * work goes through GetSqlServer, which opens a non-pooled connection, and each caller disconnects
 * it in a finally block. DAC work goes through DacServices, built from the connection-string
 * delegate. The host and credentials given to the constructor are shared by both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Polly;
using Polly.Retry;

namespace TalvoNix.Shared
{
    internal class SqlManagementServices
    {
        public const int NetworkTimeoutLong = 60; // seconds
        private string DatabaseHost { get; }
        private string DatabaseUser { get; }
        private string DatabasePassword { get; }
        private int CommandTimeout { get; }
        private int LongRunningCommandTimeout { get; }

        /// <summary>
        /// Maps a database name to a connection string; it is called with "master" for bacpac
        /// import and with the target database name for bacpac export.
        /// </summary>
        private Func<string, string> GetConnectionString { get; }

        /// <summary>
        /// A null databaseUser selects integrated Windows login in both GetSqlServer and
        /// CreateTransfer; databasePassword is only read when a user is given.
        /// </summary>
        public SqlManagementServices(string databaseHost, string databaseUser, string databasePassword, Func<string, string> getConnectionStringFunc, int commandTimeout, int longRunningCommandTimeout)
        {
            this.DatabaseHost = databaseHost;
            this.DatabaseUser = databaseUser;
            this.DatabasePassword = databasePassword;
            this.GetConnectionString = getConnectionStringFunc;
            this.CommandTimeout = commandTimeout;
            this.LongRunningCommandTimeout = longRunningCommandTimeout;
        }

        private const long OneGB = 1073741824L;
        private const int DacServicesRetryCount = 3;
        /// <summary>
        /// Retries only DacServicesException whose message contains one of the two phrases; any
        /// other exception propagates on the first attempt. The wait is 2^(attempt-1) seconds, so
        /// the three retries wait 1, 2 and 4 seconds, for up to four calls in all. The log callback
        /// reads "logger" and "action" from the Polly Context, so every Execute must set both keys
        /// before the DAC call can fail.
        /// </summary>
        private readonly RetryPolicy mDacServicesRetryPolicy = Policy
            .Handle<DacServicesException>(dse => dse.Message.Contains("Internal service error") || dse.Message.Contains("Please retry"))
            .WaitAndRetry(DacServicesRetryCount,
                          retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt - 1)),
                          (exception, timeSpan, retryAttempt, context) =>
                          {
                              var logger = context["logger"] as ILogger;
                              var action = context["action"];
                              logger?.LogWarning($"Error in {context.OperationKey} while {action}; attempt={retryAttempt}, will retry after {timeSpan.TotalSeconds} seconds.");
                          });

        /// <summary>
        /// The target database is reached through the master connection string, and ImportBacpac
        /// creates it under databaseName. The stream is read through BacPackage.Load, and the
        /// package is disposed before this method returns.
        /// </summary>
        public void ImportBacPacIntoEmptyDatabase(string databaseName, Stream bacpacStream, ILogger logger)
        {
            TrackOperation($"databaseName={databaseName}", logger, () =>
            {
                // Both handlers are kept in locals so the finally block can unsubscribe the same
                // delegate instances.
                EventHandler<DacProgressEventArgs> onProgress = (o, a) => logger.LogDebug($"DacServices.OnProgress - [{a.Status}] {a.Message}");
                EventHandler<DacMessageEventArgs> onMessage = (o, a) => logger.LogDebug($"DacServices.OnMessage - {a.Message}");

                var dacServices = new DacServices(GetConnectionString("master"));
                try
                {
                    dacServices.ProgressChanged += onProgress;
                    dacServices.Message += onMessage;

                    using (var bacPackage = BacPackage.Load(bacpacStream))
                    {
                        var importOptions = new DacImportOptions()
                        {
                            CommandTimeout = CommandTimeout,
                            LongRunningCommandTimeout = LongRunningCommandTimeout,
                            RebuildIndexesOfflineForDataPhase = true,
                        };

                        // The context keys are set inside the delegate so they are present on
                        // every attempt and before the retry callback reads them. OperationKey
                        // comes from the Context name passed below.
                        mDacServicesRetryPolicy.Execute(context =>
                            {
                                context["action"] = $"Importing bacpac into target db '{databaseName}'";
                                context["logger"] = logger;
                                dacServices.ImportBacpac(bacPackage, databaseName, importOptions);
                            },
                            new Context("ImportBacPacIntoEmptyDatabase"));
                    }
                }
                finally
                {
                    dacServices.ProgressChanged -= onProgress;
                    dacServices.Message -= onMessage;
                }

                // TrackOperation needs a Func<T>, so void operations return a placeholder true.
                return true;
            });
        }

        public void DropDatabaseObjects(string databaseName, ILogger logger)
        {
            TrackOperation($"databaseName={databaseName}", logger, () =>
                {
                    Server server = null;
                    try
                    {
                        server = GetSqlServer();
                        var database = server.GetDatabaseWithRetry(databaseName, logger);

                        // The lists are materialized before any Drop so that dropping does not
                        // change the SMO collections while they are being enumerated.
                        var userTables = database.Tables.OfType<Table>().Where(x => !x.IsSystemObject).ToList();
                        var userFunctions = database.UserDefinedFunctions.OfType<UserDefinedFunction>().Where(x => !x.IsSystemObject).ToList();
                        var userProcedures = database.StoredProcedures.OfType<StoredProcedure>().Where(x => !x.IsSystemObject).ToList();

                        // Objects are dropped in this order: all tables, then functions, then
                        // procedures.
                        userTables.ForEach(x => x.Drop());
                        userFunctions.ForEach(x => x.Drop());
                        userProcedures.ForEach(x => x.Drop());

                        return true;
                    }
                    finally
                    {
                        if (server != null && server.ConnectionContext.IsOpen)
                            server.ConnectionContext.Disconnect();
                    }
                });
        }

        public byte[] ExportDatabase(string databaseName, string[] optionalTables, ILogger logger)
        {
            return TrackOperation($"databaseName={databaseName}", logger, () =>
            {
                string tempDacFile = null;
                try
                {
                    // Fetches the database through the retry helper on its own SMO connection,
                    // which is closed before DacServices opens its own connection for the export.
                    Server server = null;
                    try
                    {
                        server = GetSqlServer();
                        server.GetDatabaseWithRetry(databaseName, logger);
                    }
                    finally
                    {
                        if (server != null && server.ConnectionContext.IsOpen)
                            server.ConnectionContext.Disconnect();
                    }

                    var dacServices = new DacServices(GetConnectionString(databaseName));

                    tempDacFile = Path.GetTempFileName();
                    IEnumerable<Tuple<string, string>> tablesToIncludeData = null;
                    // A null or empty optionalTables leaves the table list null. Otherwise each
                    // name is paired with the "dbo" schema, so ["Orders"] becomes ("dbo",
                    // "Orders").
                    if (optionalTables?.Any() == true)
                    {
                        tablesToIncludeData = optionalTables.Select(tableName => new Tuple<string, string>("dbo", tableName));
                    }

                    var package = new DacExportOptions
                    {
                        CommandTimeout = CommandTimeout,
                        LongRunningCommandTimeout = LongRunningCommandTimeout,
                    };
                    dacServices.ExportBacpac(tempDacFile, databaseName, package, tablesToIncludeData);

                    FileInfo fi = new FileInfo(tempDacFile);
                    logger.LogWarning($"{nameof(SqlManagementServices)}.{nameof(ExportDatabase)}({databaseName}) - Exported to {tempDacFile} - {fi.Length} bytes");

                    // The whole bacpac is read into memory; the finally block deletes the temp
                    // file whether the export succeeded or threw.
                    return File.ReadAllBytes(tempDacFile);
                }
                finally
                {
                    if (tempDacFile != null)
                    {
                        try { File.Delete(tempDacFile); } catch { }
                    }
                }
            });
        }

        public byte[] ExportScript(string databaseName, string[] optionalExcludeTables, ILogger logger)
        {
            return TrackOperation($"databaseName={databaseName}", logger, () =>
            {
                Server server = null;
                string tempMigrationScriptFile = null;
                try
                {
                    server = GetSqlServer();

                    var scripter = new Scripter(server);
                    ScriptingOptions so = scripter.Options;

                    // GetTempFileName creates the file, so it is deleted right away. AppendToFile
                    // then lets the schema pass and the data pass write into one file, one after
                    // the other.
                    so.FileName = tempMigrationScriptFile = Path.GetTempFileName();
                    File.Delete(so.FileName); // Scripter does not like it if file already exists.
                    so.AppendToFile = true;

                    // Set our well known Azure scripting options
                    so.IncludeHeaders = true;
                    so.Indexes = true;
                    so.ClusteredIndexes = true;
                    so.NonClusteredIndexes = true;
                    so.TargetServerVersion = SqlServerVersion.Version100;
                    so.ToFileOnly = true;
                    so.Encoding = UTF8Encoding.UTF8;

                    var database = server.GetDatabaseWithRetry(databaseName, logger);

                    var userTables = database.Tables.OfType<Table>().Where(x => !x.IsSystemObject).ToList();
                    var userFunctions = database.UserDefinedFunctions.OfType<UserDefinedFunction>().Where(x => !x.IsSystemObject).ToList();
                    var userProcedures = database.StoredProcedures.OfType<StoredProcedure>().Where(x => !x.IsSystemObject).ToList();

                    // The schema pass scripts the database itself first, then the tables, each
                    // table's indexes, then functions and procedures, so the script creates
                    // objects in that order.
                    var allUserObjects = new List<SqlSmoObject>();
                    allUserObjects.Add(database);
                    allUserObjects.AddRange(userTables);
                    foreach (var table in userTables)
                    {
                        foreach (var index in table.Indexes)
                        {
                            allUserObjects.Add(index);
                        }
                    }

                    allUserObjects.AddRange(userFunctions);
                    allUserObjects.AddRange(userProcedures);
                    so.ScriptSchema = true;
                    so.ScriptData = false;
                    scripter.EnumScript(allUserObjects.ToArray());

                    so.ScriptSchema = false;
                    so.ScriptData = true;
                    // The data pass covers every user table unless its name is in
                    // optionalExcludeTables, compared with exact string equality. A null array
                    // gives null != true, so all tables are included. For example, with ["Log"],
                    // the Log table gets schema but no data rows.
                    scripter.EnumScript(userTables.Where(t => optionalExcludeTables?.Contains(t.Name) != true).ToArray());

                    return File.ReadAllBytes(so.FileName);
                }
                finally
                {
                    if (server != null && server.ConnectionContext.IsOpen)
                        server.ConnectionContext.Disconnect();

                    if (tempMigrationScriptFile != null)
                    {
                        try { File.Delete(tempMigrationScriptFile); } catch { }
                    }
                }
            });
        }

        public void TransferTables(string fromDatabaseName, string toDatabaseName, string[] tablesWithData, string[] schemaOnlyTables, ILogger logger)
        {
            TrackOperation($"from={fromDatabaseName} to={toDatabaseName}", logger, () =>
                {
                    Server server = null;
                    try
                    {
                        server = GetSqlServer();

                        // Both databases are fetched through the retry helper; the destination
                        // lookup only touches it, and CreateTransfer receives just its name.
                        var fromDatabase = server.GetDatabaseWithRetry(fromDatabaseName, logger);
                        server.GetDatabaseWithRetry(toDatabaseName, logger);
                        var transferDataContent = CreateTransfer(fromDatabase, toDatabaseName, tablesWithData, copyData: true);
                        // A null or empty list copies all tables, so the schema-only transfer is
                        // created and run only when schemaOnlyTables names at least one table.
                        var transferExcludeData = schemaOnlyTables?.Any() == true
                            ? CreateTransfer(fromDatabase, toDatabaseName, schemaOnlyTables, copyData: false)
                            : null;

                        // The full-data transfer runs before the schema-only one. Both set
                        // DropDestinationObjectsFirst, so the second run drops and recreates the
                        // objects it covers.
                        transferDataContent.TransferData();
                        transferExcludeData?.TransferData();

                        return true;
                    }
                    finally
                    {
                        if (server != null && server.ConnectionContext.IsOpen)
                            server.ConnectionContext.Disconnect();
                    }
                });
        }

        /// <summary>
        /// CallerMemberName fills actionName with the public method's name, for example
        /// "ExportScript". The finally block logs "succeeded" or "failed" after the catch has set
        /// the flag. The bare throw rethrows the original exception with its stack trace.
        /// </summary>
        private T TrackOperation<T>(string actionParameters, ILogger logger, Func<T> doTheWork, [CallerMemberName] string actionName = null)
        {
            var completedMessage = "succeeded";
            logger.LogInformation($"{nameof(SqlManagementServices)}:{actionName} started, {actionParameters}");
            try
            {
                return doTheWork();
            }
            catch (Exception ex)
            {
                completedMessage = "failed";
                logger.LogError(0, ex, $"{nameof(SqlManagementServices)}:{actionName} - Exception occurred.");
                throw;
            }
            finally
            {
                logger.LogInformation($"{nameof(SqlManagementServices)}:{actionName} {completedMessage}, {actionParameters}");
            }
        }

        /// <summary>
        /// Builds a Transfer that always copies schema and copies data only when copyData is set.
        /// It targets destinationDatabaseName on the same host with the same credentials as the
        /// source connection.
        /// </summary>
        public Transfer CreateTransfer(Database sourceDb, string destinationDatabaseName, string[] tables, bool copyData)
        {
            var transfer = new Transfer(sourceDb);

            transfer.CopyData = copyData;
            transfer.CopySchema = true;
            transfer.DestinationDatabase = destinationDatabaseName;
            if (DatabaseUser == null)
            {
                transfer.DestinationLoginSecure = true;
            }
            else
            {
                transfer.DestinationLoginSecure = false;
                transfer.DestinationLogin = DatabaseUser;
                transfer.DestinationPassword = DatabasePassword;
            }

            transfer.DestinationServer = DatabaseHost;
            transfer.DropDestinationObjectsFirst = true;
            // CopyAllObjects is false and dependencies are off, so only the categories enabled
            // below are copied: users, functions, procedures, database triggers and, with indexes
            // and triggers, the tables.
            transfer.Options.WithDependencies = false;

            transfer.CopyAllObjects = false;

            transfer.CopyAllUsers = true;
            transfer.CopyAllUserDefinedFunctions = true;
            transfer.CopyAllStoredProcedures = true;
            transfer.CopyAllDatabaseTriggers = true;
            transfer.Options.ClusteredIndexes = true;
            transfer.Options.Indexes = true;
            transfer.Options.NonClusteredIndexes = true;
            transfer.Options.Triggers = true;
            // A null or empty tables array copies every table. Otherwise each name is looked up in
            // sourceDb.Tables and added to ObjectList.
            transfer.CopyAllTables = tables == null || !tables.Any();

            if (!transfer.CopyAllTables)
            {
                foreach (var table in tables)
                {
                    transfer.ObjectList.Add(sourceDb.Tables[table]);
                }
            }

            return transfer;
        }

        /// <summary>
        /// Returns a connected Server; the caller owns the connection and must call Disconnect.
        /// </summary>
        public Server GetSqlServer()
        {
            var server = new Server();
            // Without pooling, Disconnect in the callers closes the physical connection rather
            // than returning it to a pool.
            server.ConnectionContext.NonPooledConnection = true;

            server.ConnectionContext.ServerInstance = DatabaseHost;
            server.ConnectionContext.ConnectTimeout = NetworkTimeoutLong; // timeout in    seconds

            if (DatabaseUser == null)
            {
                server.ConnectionContext.LoginSecure = true;
            }
            else
            {
                server.ConnectionContext.LoginSecure = false;
                server.ConnectionContext.Login = DatabaseUser;
                server.ConnectionContext.Password = DatabasePassword;
            }

            ((Action)server.ConnectionContext.Connect).ExecuteWithRetry();
            return server;
        }
    }

    internal static class SqlServerExt
    {
        /// <summary>
        /// Runs the Databases indexer lookup through the shared retry helper, because resolving the
        /// collection entry talks to the server. The logger parameter is accepted but not passed
        /// on.
        /// </summary>
        public static Database GetDatabaseWithRetry(this Server server, string database, ILogger logger)
        {
            return PollySqlExtensions.ExecuteWithRetry(() => server.Databases[database]);
        }
    }
}
