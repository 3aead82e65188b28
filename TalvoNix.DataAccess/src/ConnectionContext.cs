/*
 * Bundles a SQL connection, its transaction wrapper and a table prefix for one unit of work.
 * Disposing closes the connection through DataAccessManager only when this context owns it, so a
 * borrowed connection stays open for its owner.
 */
using System;
using System.Data.SqlClient;

namespace TalvoNix.DataAccess
{
   public class ConnectionContext : IDisposable
   {
      internal ConnectionContext(SqlConnection connection, TransactionWrapper transaction, bool ownsConnection, string tablePrefix)
      {
         Connection = connection;
         Transaction = transaction;
         OwnsConnection = ownsConnection;
         TablePrefix = tablePrefix;
      }

      public void Dispose()
      {
         if (OwnsConnection)
         {
            DataAccessManager.CloseDatabaseConnection(Connection);
         }
      }

      public SqlConnection Connection { get; }
      public TransactionWrapper Transaction { get; }
      public string TablePrefix { get; }

      private bool OwnsConnection { get; }
   }
}
