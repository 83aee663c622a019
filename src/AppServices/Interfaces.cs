/*
 * Declares what the data access and calculation classes offer their callers. Transaction masters
 * list keys, fetch one row or a detail set, and save or delete. Data entry masters only save a
 * row. The calculator bridge gives policy dates and commission rates from a policy row.
 */
using System.Data;
using Bralerio.Shared;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI
{
	/// <summary>
	/// What a business layer calls on a transaction master (the ...Master classes).
	/// </summary>
	public interface ITransactionDAL
	{
		DataTable GetMasterKeyData(string sortColumn);
		/// <summary>
		/// The key's type is left to each master: the example passes 0 for a new policy and the
		/// ReceivableID taken from a key list for a receipt.
		/// </summary>
		DataRow GetMasterRow(object primaryKey);
		DataSet GetMasterDetailData(DBParameters parameters);
		bool SaveMaster(DataRow masterRow);
		/// <summary>
		/// The detail tables are found by name in the DataSet, so a caller that builds the DataSet
		/// itself must use the names the master expects.
		/// </summary>
		bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet);
		bool DeleteMaster(object primaryKey);
	}
}

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold
{
	public interface IDEMasterDAL
	{
		bool SaveMaster(DataRow masterRow);
	}

	/// <summary>
	/// Adds no members; it is the type MIDEMasterDALFactory hands out, so callers can only call
	/// SaveMaster on it.
	/// </summary>
	public interface IDEMasterDALExtended : IDEMasterDAL
	{
	}
}

namespace Bralerio.AppServices.IBridge.VMGold.MI
{
	public interface ICalculatorBridge
	{
		System.DateTime GetMaturityDate(System.DateTime commDate, int term);
		System.DateTime GetPremEndDate(System.DateTime commDate, int term);
		double GetCommissionRate(DataRow policyRow, string commissionType);
	}
}

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMaster { }
namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMasterExtended { }
namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.Transaction { }
namespace Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI.DEMaster { }
namespace Bralerio.AppServices.IBridge.VMGold.MI.CommonLib { }
namespace Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib { }
