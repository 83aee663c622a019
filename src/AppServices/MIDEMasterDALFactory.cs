/*
 * Maps an MIDEMaster value to the class that saves it, and saves commission bills. The factory
 * knows only CommissionBill and throws ArgumentException for any other value. SaveMaster writes
 * the row's BillCode, AgenID and BillDate in its own transaction on the DataLib's shared
 * connection. It rolls back and rethrows any failure as the application's exception, keeping the
 * original as the inner exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI
{
	public class MIDEMasterDALFactory
	{
		public static IDEMasterDALExtended GetDEMasterDALExtended(DataLib dataLib, MIDEMaster master)
		{
			switch (master)
			{
				case MIDEMaster.CommissionBill:
					return new CommissionBillMaster(dataLib);
			}
			throw new ArgumentException("No DEMaster DAL for " + master);
		}
	}
}

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// Saves a commission bill (the CommissionBillMasterTable row) into UXCommBillMast. A bill that
	/// is already there for the same BillCode and AgenID is kept as it is.
	/// </summary>
	internal class CommissionBillMaster : IDEMasterDALExtended
	{
		private DataLib dataLibrary;

		internal CommissionBillMaster(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		public bool SaveMaster(DataRow masterRow)
		{
			IDbTransaction trans = null;
			try
			{
				IDbDataParameter[] paraList = new IDbDataParameter[3];
				paraList[0] = new SqlParameter("@BillCode", SqlDbType.VarChar, 20);
				paraList[0].Value = masterRow["BillCode"];
				paraList[1] = new SqlParameter("@AgenID", SqlDbType.Int);
				paraList[1].Value = masterRow["AgenID"];
				paraList[2] = new SqlParameter("@BillDate", SqlDbType.SmallDateTime);
				paraList[2].Value = masterRow["BillDate"];
				// The table is named through the connected database and owner, so the insert goes
				// to whichever database the DataLib is on.
				string table = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommBillMast";

				trans = dataLibrary.GetConnection().BeginTransaction();
				// The NOT EXISTS check sits in the same statement as the insert, so saving the
				// same BillCode and AgenID twice adds nothing and still returns true.
				dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "INSERT INTO " + table + " (BillCode, AgenID, BillDate) SELECT @BillCode, @AgenID, @BillDate"
					+ " WHERE NOT EXISTS (SELECT 1 FROM " + table + " WHERE BillCode = @BillCode AND AgenID = @AgenID)", paraList);
				trans.Commit();
				return true;
			}
			catch (System.Exception ex)
			{
				// trans is still null when reading a column or opening the connection fails, so
				// there is nothing to roll back then.
				if (trans != null) trans.Rollback();
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionBillMaster.SaveMaster() " + ex.Message, ex);
			}
			finally
			{
				if (trans != null) trans.Dispose();
			}
		}
	}
}
