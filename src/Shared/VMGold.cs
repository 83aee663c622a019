namespace Bralerio.Shared.VMGold
{
	public class DBSettings
	{
		/// <summary>
		/// The owner (schema) of the application's tables and procedures.
		/// </summary>
		public const string DBObjectOwner = "dbo";

		/// <summary>
		/// The application database's name: the database the DataLib is connected to.
		/// </summary>
		public static string AppDBName(string dbInUse)
		{
			return dbInUse;
		}
	}

	/// <summary>
	/// The state a detail row carries from the screen; the default (0) is an unchanged row.
	/// </summary>
	public enum RowStatus : byte
	{
		Delete = 3
	}
}

namespace Bralerio.Shared.VMGold.MI
{
	public enum MITransaction
	{
		CommissionReceivedInsurer = 1
	}

	public enum MIDEMaster
	{
		CommissionBill = 1
	}

	/// <summary>
	/// UXUlipTran.TranTypeId. The database also knows 2 (top-up), 3 (withdrawal) and 5 (adjustment).
	/// </summary>
	public enum MIUlipTransactionType
	{
		OBP = 1,
		SwitchOut = 4
	}
}

namespace Bralerio.Shared.VMGold.Common { }
namespace Bralerio.Shared.VMGold.MI.Common { }
namespace Bralerio.Shared.CommonLibrary { }
