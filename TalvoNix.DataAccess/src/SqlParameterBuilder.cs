/*
 * Collects SqlParameter objects one call at a time and later attaches them all to a SqlCommand in
 * the order they were added, putting an @ in front of any name that lacks one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace TalvoNix.DataAccess
{
	public class SqlParameterBuilder : IDisposable
	{
		List<SqlParameter> mParameters;

		public SqlParameterBuilder()
		{
			mParameters = new List<SqlParameter>();
		}

		public void AddInputParameter(string paramName, SqlDbType dbType, int size, object value)
		{
			if (!paramName.StartsWith("@"))
				paramName = "@" + paramName;

			var param = new SqlParameter(paramName, dbType, size);
			param.Direction = ParameterDirection.Input;
			param.Value = value;

			mParameters.Add(param);
		}

		/// <summary>
		/// An output parameter gets no Value here; ADO.NET fills it in on the command's parameter
		/// after the command runs.
		/// </summary>
		public void AddOutputParameter(string paramName, SqlDbType dbType, int size)
		{
			if (!paramName.StartsWith("@"))
				paramName = "@" + paramName;

			var param = new SqlParameter(paramName, dbType, size);
			param.Direction = ParameterDirection.Output;

			mParameters.Add(param);
		}

		public void AddToCommand(SqlCommand command)
		{
			command.Parameters.AddRange(mParameters.ToArray());
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose only sets the list to null, so any Add call or AddToCommand after it throws
		/// NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			mParameters = null;
		}

		#endregion
	}
}
