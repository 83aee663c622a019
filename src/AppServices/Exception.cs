using System.Collections;

namespace Bralerio.AppServices.Exception
{
	/// <summary>
	/// The kind of an error. Insurer and BusinessLogicErrors are one value: InsurerUlip raises its
	/// unit-balance errors under the one name and PremiumDeposits reads them under the other.
	/// </summary>
	public enum ErrorTypes
	{
		Error = 0,
		Bralerio = 2,
		BusinessLogicErrors = 3,
		Insurer = BusinessLogicErrors
	}

	public enum SeverityTypes
	{
		Warning,
		Important,
		HIGH
	}

	/// <summary>
	/// One error or warning raised by the data access layer.
	/// </summary>
	public class Error
	{
		private ErrorTypes errorType;
		private SeverityTypes severity;
		private int fieldID;
		private string errorSource;
		private string message;

		public Error(ErrorTypes errorType, SeverityTypes severity, int fieldID, string errorSource, string message)
		{
			this.errorType = errorType;
			this.severity = severity;
			this.fieldID = fieldID;
			this.errorSource = errorSource;
			this.message = message;
		}

		public ErrorTypes ErrorType { get { return errorType; } }
		public SeverityTypes Severity { get { return severity; } }
		public int FieldID { get { return fieldID; } }
		public string ErrorSource { get { return errorSource; } }
		public string Message { get { return message; } }
	}

	/// <summary>
	/// The errors gathered by one call.
	/// </summary>
	public class ErrorCollection : IEnumerable
	{
		private ArrayList errors = new ArrayList();

		public int Count { get { return errors.Count; } }

		public void Add(Error error)
		{
			errors.Add(error);
		}

		/// <summary>
		/// Adds an error written as "type~fieldID~column~message", as InsurerPolicy writes them.
		/// The column becomes the error's source.
		/// </summary>
		public void Add(string error)
		{
			string[] parts = error.Split(new char[] { '~' }, 4);
			Add(new Error((ErrorTypes)System.Convert.ToInt32(parts[0]), SeverityTypes.HIGH, System.Convert.ToInt32(parts[1]), parts[2], parts[3]));
		}

		public ErrorCollection Filter(ErrorTypes errorType)
		{
			ErrorCollection filtered = new ErrorCollection();
			foreach (Error error in errors)
			{
				if (error.ErrorType == errorType)
					filtered.Add(error);
			}
			return filtered;
		}

		public IEnumerator GetEnumerator()
		{
			return errors.GetEnumerator();
		}
	}

	/// <summary>
	/// The application's exception: either a wrapped system failure or a collection of errors. It is a
	/// SystemException, so callers that roll back in catch (SystemException) catch it too.
	/// </summary>
	public class Exception : System.SystemException
	{
		private ErrorCollection errors;

		public Exception(string message, System.Exception innerException) : base(message, innerException)
		{
			errors = new ErrorCollection();
		}

		public Exception(ErrorCollection errors) : base(JoinMessages(errors))
		{
			this.errors = errors;
		}

		public ErrorCollection Errors { get { return errors; } }

		private static string JoinMessages(ErrorCollection errors)
		{
			string text = "";
			foreach (Error error in errors)
				text = text + (text == "" ? "" : "\n") + error.Message;
			return text;
		}
	}
}
