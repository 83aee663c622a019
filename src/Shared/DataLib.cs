using System;
using System.Data;
using System.Data.Common;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	/// Database server independent access: made from the provider's DbProviderFactory and a
	/// connection string. It holds one connection, opened on first use.
	/// </summary>
	public class DataLib
	{
		private DbProviderFactory factory;
		private string connectionString;
		private DbConnection connection;

		public DataLib(DbProviderFactory factory, string connectionString)
		{
			this.factory = factory;
			this.connectionString = connectionString;
		}

		/// <summary>
		/// The name of the database the connection is on.
		/// </summary>
		public string DBInUse
		{
			get { return GetConnection().Database; }
		}

		public IDbConnection GetConnection()
		{
			if (connection == null)
			{
				connection = factory.CreateConnection();
				connection.ConnectionString = connectionString;
			}
			if (connection.State != ConnectionState.Open)
				connection.Open();
			return connection;
		}

		public DataTable GetDataTable(string sql) { return GetDataTable(null, sql, CommandType.Text, "Table"); }
		public DataTable GetDataTable(string sql, string tableName) { return GetDataTable(null, sql, CommandType.Text, tableName); }
		public DataTable GetDataTable(IDbTransaction trans, string sql) { return GetDataTable(trans, sql, CommandType.Text, "Table"); }
		public DataTable GetDataTable(IDbTransaction trans, string sql, string tableName) { return GetDataTable(trans, sql, CommandType.Text, tableName); }
		public DataTable GetDataTable(IDbTransaction trans, string sql, CommandType commandType) { return GetDataTable(trans, sql, commandType, "Table"); }

		/// <summary>
		/// Reads the result into a table whose columns can be written, as the callers write into
		/// fetched rows. The rows come back unchanged (AcceptChanges).
		/// </summary>
		public DataTable GetDataTable(IDbTransaction trans, string sql, CommandType commandType, string tableName)
		{
			DataTable table = new DataTable(tableName);
			using (IDbCommand command = CreateCommand(trans, commandType, sql, null))
			using (IDataReader reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
					table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					table.Rows.Add(values);
				}
			}
			table.AcceptChanges();
			return table;
		}

		public object ExecuteScalar(CommandType commandType, string sql) { return ExecuteScalar(null, commandType, sql); }

		public object ExecuteScalar(IDbTransaction trans, CommandType commandType, string sql)
		{
			using (IDbCommand command = CreateCommand(trans, commandType, sql, null))
				return command.ExecuteScalar();
		}

		public int ExecuteNonQuery(CommandType commandType, string sql) { return ExecuteNonQuery(null, commandType, sql, null); }
		public int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string sql) { return ExecuteNonQuery(trans, commandType, sql, null); }

		/// <summary>
		/// Output and InputOutput values are read back into the parameters that were passed. The
		/// parameters are released afterwards, as callers reuse them for the next call.
		/// </summary>
		public int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string sql, IDbDataParameter[] parameters)
		{
			using (IDbCommand command = CreateCommand(trans, commandType, sql, parameters))
			{
				try
				{
					return command.ExecuteNonQuery();
				}
				finally
				{
					command.Parameters.Clear();
				}
			}
		}

		private IDbCommand CreateCommand(IDbTransaction trans, CommandType commandType, string sql, IDbDataParameter[] parameters)
		{
			IDbCommand command = GetConnection().CreateCommand();
			command.Transaction = trans;
			command.CommandType = commandType;
			command.CommandText = sql;
			if (parameters != null)
			{
				foreach (IDbDataParameter parameter in parameters)
					command.Parameters.Add(parameter);
			}
			return command;
		}
	}
}
