using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommonLib
{
	/// <summary>
	/// Checks shared by the MI data access classes.
	/// </summary>
	internal class CommonLib
	{
		private DataLib datalibrary;

		internal CommonLib(DataLib datalib)
		{
			datalibrary = datalib;
		}

		/// <summary>
		/// True when the policy's premium deposits are no longer just the one its save created:
		/// more than one deposit, or commission received against them.
		/// </summary>
		internal bool IsPremDepoOrRecordUpdated(int poliKey)
		{
			IDbDataParameter[] paraList = new IDbDataParameter[2];
			paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
			paraList[0].Value = poliKey;
			paraList[1] = new SqlParameter("@IsUpdated", SqlDbType.Bit);
			paraList[1].Direction = ParameterDirection.Output;

			datalibrary.ExecuteNonQuery(null, CommandType.StoredProcedure, DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIsPremDepoOrRecordUpdated", paraList);
			return Convert.ToBoolean(paraList[1].Value);
		}
	}
}
