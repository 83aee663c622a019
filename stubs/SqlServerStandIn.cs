// The SQL Server stand-in. SQL Server does not run on these machines, so this ADO.NET provider takes
// what the DAL sends to SQL Server (T-SQL text, EXEC batches, stored procedure calls with
// SqlParameters) and runs it on PostgreSQL through Npgsql, where db/VMGold.sql holds the database.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
	public sealed class StandInFactory : DbProviderFactory
	{
		public static readonly StandInFactory Instance = new StandInFactory();

		/// <summary>VMGOLD_CONNECTION, or the database that stubs/start-db.sh makes on this machine.</summary>
		public static string ConnectionString
		{
			get
			{
				return Environment.GetEnvironmentVariable("VMGOLD_CONNECTION")
					?? "Host=localhost;Database=vmgold;Username=vmgold;Password=vmgold";
			}
		}

		public override DbConnection CreateConnection()
		{
			return new StandInConnection();
		}
	}

	internal sealed class StandInConnection : DbConnection
	{
		internal readonly NpgsqlConnection Npgsql = new NpgsqlConnection();
		public override string ConnectionString { get { return Npgsql.ConnectionString; } set { Npgsql.ConnectionString = value; } }
		public override string Database { get { return Npgsql.Database; } }
		public override string DataSource { get { return Npgsql.DataSource; } }
		public override string ServerVersion { get { return Npgsql.ServerVersion; } }
		public override ConnectionState State { get { return Npgsql.State; } }
		public override void ChangeDatabase(string databaseName) { Npgsql.ChangeDatabase(databaseName); }
		public override void Open() { Npgsql.Open(); }
		public override void Close() { Npgsql.Close(); }

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return Npgsql.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			StandInCommand command = new StandInCommand();
			command.Connection = this;
			return command;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) Npgsql.Dispose();
			base.Dispose(disposing);
		}
	}

	internal sealed class StandInCommand : DbCommand
	{
		// EXEC name args, or a batch that starts with a three-part procedure name.
		private static readonly Regex ProcedureCall = new Regex(@"^\s*(EXEC(UTE)?\s+)?(\w+\s*\.\s*\w+\s*\.\s*\w+|\w+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private readonly SqlParameterCollection parameters = new SqlCommand().Parameters;

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public override bool DesignTimeVisible { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbTransaction DbTransaction { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new SqlParameter(); }

		public override int ExecuteNonQuery()
		{
			using (NpgsqlCommand command = Translate())
			{
				foreach (SqlParameter parameter in parameters)
				{
					if (parameter.Direction != ParameterDirection.Input)
						return CopyOutputs(Load(command));
				}
				return command.ExecuteNonQuery();
			}
		}

		public override object ExecuteScalar()
		{
			using (NpgsqlCommand command = Translate())
			{
				DataTable table = Load(command);
				return table.Rows.Count == 0 ? null : table.Rows[0][0];
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			using (NpgsqlCommand command = Translate())
				return Load(command).CreateDataReader();
		}

		/// <summary>
		/// A procedure call becomes SELECT * FROM the function; a stored procedure's parameters go by
		/// name, Output ones left out. Other text runs as it is, with [name] quoted and @name bound.
		/// </summary>
		private NpgsqlCommand Translate()
		{
			StandInConnection connection = (StandInConnection)Connection;
			NpgsqlCommand command = new NpgsqlCommand();
			command.Connection = connection.Npgsql;
			command.Transaction = (NpgsqlTransaction)Transaction;

			Match call = ProcedureCall.Match(CommandText);
			if (CommandType == CommandType.StoredProcedure)
			{
				StringBuilder arguments = new StringBuilder();
				foreach (SqlParameter parameter in parameters)
				{
					if (parameter.Direction != ParameterDirection.Input && parameter.Direction != ParameterDirection.InputOutput)
						continue;
					string name = parameter.ParameterName.TrimStart('@');
					arguments.Append(arguments.Length == 0 ? "" : ", ").Append(name).Append(" => @").Append(name);
					command.Parameters.Add(ToNpgsql(parameter));
				}
				command.CommandText = "SELECT * FROM " + CommandText.Trim() + "(" + arguments + ")";
			}
			else if (call.Groups[1].Success || call.Groups[3].Value.Contains("."))
			{
				command.CommandText = "SELECT * FROM " + call.Groups[3].Value + "(" + QuoteBrackets(call.Groups[4].Value) + ")";
			}
			else
			{
				command.CommandText = QuoteBrackets(CommandText);
				foreach (SqlParameter parameter in parameters)
					command.Parameters.Add(ToNpgsql(parameter));
			}
			return command;
		}

		/// <summary>T-SQL's [name] is a quoted identifier; string literals are left alone.</summary>
		private static string QuoteBrackets(string sql)
		{
			StringBuilder text = new StringBuilder();
			bool inLiteral = false;
			foreach (char c in sql)
			{
				if (c == '\'') inLiteral = !inLiteral;
				text.Append(!inLiteral && (c == '[' || c == ']') ? '"' : c);
			}
			return text.ToString();
		}

		/// <summary>The value converted by the parameter's SqlDbType, as SqlClient converts it.</summary>
		private static NpgsqlParameter ToNpgsql(SqlParameter parameter)
		{
			NpgsqlParameter result = new NpgsqlParameter();
			result.ParameterName = parameter.ParameterName.TrimStart('@');
			object value = parameter.Value;
			bool isNull = value == null || value == DBNull.Value;
			switch (parameter.SqlDbType)
			{
				case SqlDbType.Int:
				case SqlDbType.SmallInt:
				case SqlDbType.TinyInt:
					result.NpgsqlDbType = NpgsqlDbType.Integer;
					result.Value = isNull ? DBNull.Value : (object)Convert.ToInt32(value);
					break;
				case SqlDbType.Bit:
					result.NpgsqlDbType = NpgsqlDbType.Integer;
					result.Value = isNull ? DBNull.Value : (object)(Convert.ToBoolean(value) ? 1 : 0);
					break;
				case SqlDbType.Decimal:
					result.NpgsqlDbType = NpgsqlDbType.Numeric;
					result.Value = isNull ? DBNull.Value : (object)Convert.ToDecimal(value);
					break;
				case SqlDbType.Float:
					result.NpgsqlDbType = NpgsqlDbType.Double;
					result.Value = isNull ? DBNull.Value : (object)Convert.ToDouble(value);
					break;
				case SqlDbType.DateTime:
				case SqlDbType.SmallDateTime:
					result.NpgsqlDbType = NpgsqlDbType.Timestamp;
					result.Value = isNull ? DBNull.Value : (object)DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Unspecified);
					break;
				default:
					result.NpgsqlDbType = NpgsqlDbType.Text;
					result.Value = isNull ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
					break;
			}
			return result;
		}

		/// <summary>
		/// Reads the result set into a table. COUNT's bigint comes back as int, as on SQL Server; a
		/// result that is one refcursor is read as the result set it points to.
		/// </summary>
		private static DataTable Load(NpgsqlCommand command)
		{
			DataTable table = Read(command);
			if (table.Columns.Count != 1 || table.Rows.Count != 1 || table.Columns[0].Caption != "refcursor")
				return table;
			if (command.Transaction != null)
				return Fetch(command, table);
			// Outside a transaction the cursor closed with the call, so it is opened again in one.
			using (command.Transaction = command.Connection.BeginTransaction())
				return Fetch(command, Read(command));
		}

		private static DataTable Fetch(NpgsqlCommand command, DataTable cursor)
		{
			string name = "\"" + cursor.Rows[0][0].ToString().Replace("\"", "\"\"") + "\"";
			using (NpgsqlCommand fetch = new NpgsqlCommand("FETCH ALL FROM " + name, command.Connection, command.Transaction))
				return Read(fetch);
		}

		private static DataTable Read(NpgsqlCommand command)
		{
			DataTable table = new DataTable();
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					Type type = reader.GetFieldType(i);
					table.Columns.Add(reader.GetName(i), type == typeof(long) ? typeof(int) : type).Caption = reader.GetDataTypeName(i);
				}
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					for (int i = 0; i < values.Length; i++)
					{
						if (values[i] is long) values[i] = Convert.ToInt32(values[i]);
					}
					table.Rows.Add(values);
				}
			}
			return table;
		}

		private int CopyOutputs(DataTable result)
		{
			foreach (SqlParameter parameter in parameters)
			{
				string name = parameter.ParameterName.TrimStart('@');
				if (parameter.Direction != ParameterDirection.Input && result.Rows.Count > 0 && result.Columns.Contains(name))
					parameter.Value = result.Rows[0][name];
			}
			return result.Rows.Count;
		}
	}
}
