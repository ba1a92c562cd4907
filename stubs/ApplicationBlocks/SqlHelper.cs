// Replacement for Microsoft.ApplicationBlocks.Data's SqlHelper, in the form the data providers
// call it: it runs the named stored procedure on MariaDB through MySqlConnector, the values bound
// to the procedure's parameters by position.
using System;
using System.Data;
using System.Text;
using MySqlConnector;

namespace Microsoft.ApplicationBlocks.Data
{
	public sealed class SqlHelper
	{
		/// <summary>The rows of the procedure; closing the reader closes its connection.</summary>
		public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
		{
			MySqlCommand command = Command(connectionString, spName, parameterValues);
			try
			{
				return command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				command.Connection.Dispose();
				throw;
			}
		}

		/// <summary>The first column of the first row; a whole number that fits is given as an Int32.</summary>
		public static object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
		{
			using (MySqlCommand command = Command(connectionString, spName, parameterValues))
			using (command.Connection)
			{
				object value = command.ExecuteScalar();
				if (value is long || value is ulong || value is uint || value is short || value is decimal)
				{
					decimal whole = Convert.ToDecimal(value);
					if (whole == decimal.Truncate(whole) && whole >= int.MinValue && whole <= int.MaxValue)
						return (int)whole;
				}
				return value;
			}
		}

		public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
		{
			using (MySqlCommand command = Command(connectionString, spName, parameterValues))
			using (command.Connection)
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>"CALL name(@p0, @p1, ...)" on a new open connection; null goes as NULL.</summary>
		private static MySqlCommand Command(string connectionString, string spName, object[] parameterValues)
		{
			object[] values = parameterValues ?? new object[0];
			StringBuilder call = new StringBuilder("CALL ").Append(spName).Append('(');
			MySqlCommand command = new MySqlCommand();
			for (int i = 0; i < values.Length; i++)
			{
				call.Append(i == 0 ? "@p" : ", @p").Append(i);
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			}
			command.CommandText = call.Append(')').ToString();
			command.Connection = new MySqlConnection(connectionString);
			command.Connection.Open();
			return command;
		}
	}
}
