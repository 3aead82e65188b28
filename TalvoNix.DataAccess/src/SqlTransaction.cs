/*
 * Puts two ways of running SQL commands in a transaction behind one abstract type: an explicit
 * SqlTransaction begun on the connection, or a new ambient TransactionScope that the connection
 * enlists in. Callers call Assign on each command, then Commit or Rollback, then Dispose.
 */
using System;
using System.Data.SqlClient;
using System.Transactions;

namespace TalvoNix.DataAccess
{
	public abstract class TransactionWrapper : IDisposable
	{
		public abstract void Commit();

		public abstract void Dispose();
		public abstract void Rollback();
		public abstract void Assign(SqlCommand command);
		
		public abstract SqlTransaction GetExplicitTransaction();
	}

	public class SqlTransactionWrapper : TransactionWrapper
	{
		SqlTransaction mTransaction;

		public SqlTransactionWrapper(SqlConnection connection)
		{
			mTransaction = connection.BeginTransaction();
		}

		public override void Commit()
		{
			mTransaction.Commit();
		}

		public override void Dispose()
		{
			mTransaction.Dispose();
		}

		public override void Rollback()
		{
			mTransaction.Rollback();
		}

		public override void Assign(SqlCommand command)
		{
			command.Transaction = mTransaction;
		}

		public override SqlTransaction GetExplicitTransaction()
		{
			return mTransaction;
		}
	}

	public class TransactionScopeWrapper : TransactionWrapper
	{
		TransactionScope mTransactionScope;
		bool mIsComplete;
		bool mIsDisposed;

		public TransactionScopeWrapper(SqlConnection connection)
		{
			// RequiresNew starts a separate transaction even when one is already ambient.
			mTransactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TimeSpan());
			// Transaction.Current is now the scope just created, so enlisting here ties the
			// connection's later commands to it.
			connection.EnlistTransaction(Transaction.Current);
		}

		public override void Commit()
		{
			ValidateTransactionStateChange();
			// Complete only marks the scope as finished; the commit itself happens when the scope
			// is disposed, which is why Dispose follows.
			mTransactionScope.Complete();
			mIsComplete = true;
			Dispose();
		}

		public override void Dispose()
		{
			// Commit and Rollback already dispose the scope and a using block disposes it again,
			// so later calls must do nothing.
			if ( mIsDisposed )
				return;

			mTransactionScope.Dispose();
			mIsDisposed = true;
		}

		public override void Rollback()
		{
			ValidateTransactionStateChange();
			// Disposing the scope without calling Complete rolls the transaction back.
			Dispose();
		}

		void ValidateTransactionStateChange()
		{
			// After Commit both flags are set, so this check must come first to report a commit
			// rather than a rollback.
			if ( mIsComplete )
				throw new InvalidOperationException("The transaction has already been committed.");
			if ( mIsDisposed )
				throw new InvalidOperationException("The transaction has already been rolled back.");
		}

		public override void Assign(SqlCommand command)
		{
			//Cannot assign a TransactionScope, it gets automatically treated as an explicit transaction.
		}

		public override SqlTransaction GetExplicitTransaction()
		{
			return null;
		}
	}
}
