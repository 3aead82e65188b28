/*
 * Deletes, for one transaction UID, the rows held in the "_TW_I_" and "_TW_D_" tables derived from
 * each timesheet and timesheet-child factory. A request of type RequestType carries the UID as its
 * data, and ProcessRequest passes it to CleanUp. CleanUp either hands the work to
 * DataAccessManager when no database connection is allowed, or runs one DELETE per table inside a
 * single transaction. A single SqlCommand is reused across calls under mLock, and the table list
 * is built once on first use.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;

using TalvoNix.NetworkServices.Common;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    public class TimesheetWasteManager : BaseRequestConsumer
    {
        /// <summary>
        /// The only type GetTypesConsumed reports for this consumer.
        /// </summary>
        public const string RequestType = "TimesheetWasteManagerRequest";


        private object          mLock                = new object();

        /// <summary>
        /// One command shared by every CleanUp call; its connection, transaction, parameter value
        /// and text are rewritten on each call, so they are only touched inside the lock.
        /// </summary>
        private SqlCommand      mCommand             = null;
        private string[]        mTableNames          = null;
        /// <summary>
        /// The table name is formatted into the text while the UID goes in as the only parameter,
        /// so one parameter set-up serves every table.
        /// </summary>
        private string          mCommandTextFormat   = "DELETE FROM {0} WHERE TransactionUID = @TransactionUID";


        //
        // Constructors
        //
        public TimesheetWasteManager()
            : base(ThreadingModel.DedicatedThread)
        {
            mCommand = new SqlCommand();
            // CleanUp fills this parameter by position, as index 0.
            mCommand.Parameters.Add("@TransactionUID", SqlDbType.UniqueIdentifier, 16);
        }


        //
        // Consumer Requests
        //
        public override string[] GetTypesConsumed()
        {
            return new string[] { RequestType };
        }

        protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
        {
            // The request data must be a boxed Guid; any other type makes the cast throw.
            CleanUp((Guid) request.Data);

            response = null;
            result   = null;
            return true;
        }


        //
        // Timesheet Wast Management
        //
        private string[] TableNames
        {
            // Built once and cached, so the list holds only the factories present at the first
            // read.
            get
            {
                if (mTableNames == null)
                {
                    List<string> tableNames = new List<string>();
                    foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
                    {
                        if (factory is ITimesheetFactory || factory is ITimesheetChildFactory)
                        {
                            // Each qualifying factory adds two names: a factory whose table name
                            // is "Timesheet" yields "_TW_I_Timesheet" and "_TW_D_Timesheet".
                            tableNames.Add(string.Format("_TW_I_{0}", factory.TableName));
                            tableNames.Add(string.Format("_TW_D_{0}", factory.TableName));
                        }
                    }
                    mTableNames = tableNames.ToArray();
                }

                return mTableNames;
            }
        }

        private void CleanUp(Guid transactionUid)
        {
            // When no connection may be opened here, the same cleanup is queued with
            // DataAccessManager under the method name "CleanUp", and this call does nothing more.
            if (DataAccessManager.IsDatabaseConnectionAllowed == false)
            {
                DataAccessManager.RequestDatabaseWork(this, "CleanUp", transactionUid);
                return;
            }

            lock (mLock)
            {
                using (SqlConnection connection = DataAccessManager.GetDatabaseConnection("ElnoRen", true, false))
                using (TransactionWrapper transaction = DataAccessManager.BeginTransaction(connection))
                {
                    try
                    {
                        mCommand.Connection = connection;
                        // With no transaction, the deletes run on the connection alone.
                        if (transaction != null)
                        {
                            transaction.Assign(mCommand);
                        }

                        mCommand.Parameters[0].Value = transactionUid;
                        foreach (string tableName in TableNames)
                        {
                            mCommand.CommandText = String.Format(mCommandTextFormat, tableName);
                            mCommand.ExecuteNonQuery();
                        }

                        // Commits only after every table's delete has succeeded; the first failure
                        // skips the remaining tables, is logged, and rolls back.
                        DataAccessManager.CommitTransaction(transaction);
                    }
                    catch (Exception exception)
                    {
                        LogManager.Log(exception);
                        DataAccessManager.RollbackTransaction(transaction);
                    }
                }
            }
        }
    }
}
