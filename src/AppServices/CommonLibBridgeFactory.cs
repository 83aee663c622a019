using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.IBridge.VMGold.MI;

namespace Bralerio.AppServices.BridgeFactory.VMGold.MI
{
	public class CommonLibBridgeFactory
	{
		private DataLib dataLibrary;

		public CommonLibBridgeFactory(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		public ICalculatorBridge GetCalculatorBridge()
		{
			return new CalculatorBridge(dataLibrary);
		}
	}

	/// <summary>
	/// Policy date and commission calculations.
	/// </summary>
	internal class CalculatorBridge : ICalculatorBridge
	{
		private DataLib dataLibrary;

		internal CalculatorBridge(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// The cover ends on the anniversary after the term: 01 Apr 2020 for 10 years gives 01 Apr 2030.
		/// </summary>
		public DateTime GetMaturityDate(DateTime commDate, int term)
		{
			return commDate.AddYears(term);
		}

		/// <summary>
		/// Premiums are due up to the day before the anniversary that closes the premium term:
		/// 01 Apr 2020 for 5 years gives 31 Mar 2025.
		/// </summary>
		public DateTime GetPremEndDate(DateTime commDate, int term)
		{
			return commDate.AddYears(term).AddDays(-1);
		}

		/// <summary>
		/// The commission rate (percent) of the policy's product for its policy year (PoliYear), 0
		/// when the rate table has none. The commission type is not used by the rate table.
		/// </summary>
		public double GetCommissionRate(DataRow policyRow, string commissionType)
		{
			IDbDataParameter[] paraList = new IDbDataParameter[3];
			paraList[0] = new SqlParameter("@ProdID", SqlDbType.Int);
			paraList[0].Value = policyRow["ProdID"];
			paraList[1] = new SqlParameter("@PoliYear", SqlDbType.Int);
			paraList[1].Value = policyRow["PoliYear"];
			paraList[2] = new SqlParameter("@CommRate", SqlDbType.Float);
			paraList[2].Direction = ParameterDirection.Output;

			dataLibrary.ExecuteNonQuery(null, CommandType.StoredProcedure, DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommissionRateGet", paraList);
			return Convert.ToDouble(paraList[2].Value);
		}
	}
}
