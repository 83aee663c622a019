using System;
using System.Collections;

namespace Bralerio.Shared
{
	/// <summary>
	/// A named value handed to a GetMasterDetailData call.
	/// </summary>
	public class DBParameter
	{
		private string name;
		private object value;

		public DBParameter(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name { get { return name; } }
		public object Value { get { return value; } }
	}

	/// <summary>
	/// The parameters of a GetMasterDetailData call, in the order they were added.
	/// </summary>
	public class DBParameters : IEnumerable
	{
		private ArrayList parameters = new ArrayList();

		public void Add(DBParameter parameter)
		{
			parameters.Add(parameter);
		}

		public DBParameter Item(int index)
		{
			return (DBParameter)parameters[index];
		}

		public IEnumerator GetEnumerator()
		{
			return parameters.GetEnumerator();
		}
	}

	public class DBLibrary
	{
		/// <summary>
		/// Gives the value, or the default of the type (0 for numbers) when it is null or DBNull.
		/// </summary>
		public static object IsNull(object value, Type type)
		{
			if (value == null || value == DBNull.Value)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			return value;
		}
	}
}
