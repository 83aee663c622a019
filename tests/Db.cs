using System;
using System.Collections.Generic;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Npgsql;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VMGold.MI.Tests
{
	/// <summary>
	/// The test database: a DataLib on the SQL Server stand-in, and direct reads and inserts for the
	/// lookup rows a test puts in place and the rows it checks.
	/// </summary>
	internal static class Db
	{
		private static int sequence = Environment.TickCount & 0xFFFFF;

		internal static DataLib NewDataLib()
		{
			return new DataLib(StandInFactory.Instance, StandInFactory.ConnectionString);
		}

		/// <summary>A text no other test uses, for policy numbers and bill codes.</summary>
		internal static string Unique(string prefix)
		{
			return prefix + (++sequence);
		}

		internal static DBParameters Parameters(params object[] namesAndValues)
		{
			DBParameters parameters = new DBParameters();
			for (int i = 0; i < namesAndValues.Length; i += 2)
				parameters.Add(new DBParameter((string)namesAndValues[i], namesAndValues[i + 1]));
			return parameters;
		}

		/// <summary>Inserts a row into a dbo table and gives its first column (the key).</summary>
		internal static int Insert(string table, params object[] columnsAndValues)
		{
			List<string> columns = new List<string>();
			List<string> placeholders = new List<string>();
			List<object> values = new List<object>();
			for (int i = 0; i < columnsAndValues.Length; i += 2)
			{
				columns.Add((string)columnsAndValues[i]);
				placeholders.Add("@p" + values.Count);
				values.Add(columnsAndValues[i + 1]);
			}
			return Convert.ToInt32(Scalar("INSERT INTO dbo." + table + " (" + string.Join(", ", columns) + ") VALUES ("
				+ string.Join(", ", placeholders) + ") RETURNING *", values.ToArray()));
		}

		/// <summary>Runs a query whose @p0, @p1 ... are the values given, and gives its first value.</summary>
		internal static object Scalar(string sql, params object[] values)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(StandInFactory.ConnectionString))
			using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
			{
				connection.Open();
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
				return command.ExecuteScalar();
			}
		}
	}
}
