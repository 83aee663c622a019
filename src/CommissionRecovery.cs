/*
 * Records and clears commission recoveries on received commission rows in SQL Server, building SQL
 * text against the database and owner from DBSettings and running it through the shared DataLib.
 * Reads go through stored procedures. Saving can first store a commission bill and copy its ID
 * into the master row's RecoBillId, then applies the whole CommRecovery table in one transaction.
 * Deleting clears one recovery in its own transaction. Both paths use IsCommissionTolerable to
 * decide whether a receivable's IsReco flag changes.
 */
namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI {

using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;



// <summary>
//		this class performs all the commision recovery opertions; Initiated by CommissionRecoveryMaster.cs class
//      - Available methods GetMasterKeyData(),GetMasterRow(),SaveMasterDetails(),DeleteMaster()
// </summary>
internal class CommissionRecovery
{
	# region private declaration
	/// <summary>
	/// Set only by the DataLib constructor; every method uses it, so an instance built with the
	/// parameterless constructor fails on its first call.
	/// </summary>
	private		DataLib		dataLibrary		= null;
	# endregion

	# region internal method(s)
	internal CommissionRecovery()
	{
	}

	internal CommissionRecovery(DataLib dataLib)
	{
		dataLibrary = dataLib;
	}

	/// <summary>
	/// Passes the sort column to spCommRecoGetKeyRows as one quoted string argument, with single
	/// quotes doubled so the literal stays closed. A blank name becomes ''. A null sortColumn fails
	/// at Trim and is wrapped as a system exception.
	/// </summary>
	internal DataTable GetMasterKeyData(string sortColumn)
	{
		DataTable dataTable = null;
		// The Trim is used only for the blank test, so " Code " is sent with its spaces as ' Code
		// '.
		string columns = "'" + ((sortColumn.Trim() != "") ? sortColumn.Replace("'", "''") : "") + "'";			

		try
		{
			dataTable	= dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommRecoGetKeyRows "+ columns);
		}
		catch (SqlException sqlException)
		{
			// SqlException is caught before the general handler so SQL errors carry their own
			// message prefix.
			throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.GetMasterKeyData() "+ sqlException.Message, sqlException);
		}
		catch (System.Exception exception)
		{
			throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.GetMasterKeyData() "+ exception.Message, exception);
		}

		return dataTable;
	}
		
	/// <summary>
	/// primaryKey must convert to Int32, or the conversion error is wrapped. Only the first
	/// returned row is used. With no rows, a new detached row with the result's schema is returned
	/// instead of null, so callers can fill it as a new record.
	/// </summary>
	internal DataRow GetMasterRow(object primaryKey)
	{
		DataTable dataTable = null;
		DataRow   dataRow 	= null;

		try
		{
			dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommRecoGetRow  "+Convert.ToInt32(primaryKey));
			dataRow = (dataTable.Rows.Count >= 1) ? dataTable.Rows[0] : dataTable.NewRow();
		}
		catch (SqlException sqlException)
		{
			throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.GetMasterRow() "+ sqlException.Message,sqlException);
		}
		catch (System.Exception exception)
		{
			throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.GetMasterRow() "+ exception.Message,exception);
		}

		return dataRow;
	}

	/// <summary>
	/// If detailsDataSet has a CommissionBillMasterTable, its first row is saved through the
	/// commission-bill DAL. The generated CommBillID is then read back by BillCode and AgenID into
	/// masterRow["RecoBillId"], which SaveCommissionRecovery stamps on every selected row. The ID
	/// lookup is not part of that later transaction.
	/// </summary>
	internal bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
	{
		bool result = false;
		
		try
		{
			//if the bill is generated in this flow, the billid generated has to be added to the dataset.
			IDEMasterDALExtended dalDEMaster;
			object commRecoID;
			string sqlString;
			// A null dataset skips the bill step, but SaveCommissionRecovery then reads its tables
			// and fails, and the error is wrapped there.
			if (detailsDataSet != null)
			{
				if (detailsDataSet.Tables.Contains("CommissionBillMasterTable"))
				{
					dalDEMaster = MIDEMasterDALFactory.GetDEMasterDALExtended(dataLibrary,MIDEMaster.CommissionBill);
					
					// If SaveMaster returns false, RecoBillId keeps whatever masterRow already
					// held and the recovery save still runs.
					if(dalDEMaster.SaveMaster(detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]))
					{
						commRecoID = null;
						sqlString = "SELECT CommBillID FROM  " 
							+ DBSettings.AppDBName(dataLibrary.DBInUse) 
							+ "." + DBSettings.DBObjectOwner 
							+ ". UXCommBillMast WHERE BillCode = '" 
							+ Convert.ToString(detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]["BillCode"]).Replace("'", "''") +"' AND AgenID = "
							+ Convert.ToInt64(detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]["AgenID"]).ToString(CultureInfo.InvariantCulture);
						// If no bill matches, the scalar is null and the cast to int throws. The
						// column must come back as Int32 for the cast to succeed.
						commRecoID = dataLibrary.ExecuteScalar(CommandType.Text,sqlString);
						masterRow["RecoBillId"] = (int)commRecoID;
					}
				}
			}
			result = this.SaveCommissionRecovery(masterRow, detailsDataSet);
		}
		catch (SystemException exception)
		{
			throw exception;
		}

		return result;
	}

	/// <summary>
	/// primaryKey is a ReceivedID. Returns true only after the commit. A SystemException rolls the
	/// transaction back and is rethrown.
	/// </summary>
	internal bool DeleteMaster(object primaryKey)
	{
		bool result = false;
		
		IDbTransaction transaction = null;
		IDbConnection connection = null;
		
		try
		{
			connection = dataLibrary.GetConnection();
			transaction = connection.BeginTransaction();

			this.DeleteCommissionRecovery(Convert.ToInt32(primaryKey), transaction);

			transaction.Commit();
			
			result = true;
		}
		catch (SystemException exception)
		{
			if (transaction != null) transaction.Rollback();
			
			throw exception;
		}
		
		return result;
	}
	# endregion

	# region private method(s)
	/// <summary>
	/// Applies every CommRecovery row in one transaction. For a selected row: a cheque-dishonour
	/// cause marks the deposit dishonoured, an out-of-tolerance balance clears IsReco, and the
	/// received row gets CommRecoID, RecoCaus and RecoAmou. An unselected row is reversed through
	/// DeleteCommissionRecovery. Any failure rolls back all rows and is wrapped, and the
	/// transaction is disposed in finally.
	/// </summary>
	private bool SaveCommissionRecovery(DataRow masterRow, DataSet detailsDataSet)
	{
		bool result = false;
		string sqlString = "";
		bool commissionRecoverySucceeded = false;
		IDbTransaction transaction = null;
		IDbConnection connection = null;
		
		try
		{
			connection = dataLibrary.GetConnection();
			transaction = connection.BeginTransaction();
			// A missing CommRecovery table throws here and is wrapped as a system exception.
			foreach (DataRow cominfoRow in detailsDataSet.Tables["CommRecovery"].Rows)
			{
				if (Convert.ToBoolean(cominfoRow["Select"]) == true)
				{
					// set recovery cause in Policy Table only for cheque dishonour
					if (Convert.ToByte(cominfoRow["RecoCaus"]) == Convert.ToByte(RecoCauses.ChequeDishonoured))
					{
						sqlString = "UPDATE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXPremDepo SET Dishonoured=1 WHERE PremDepoKey=" + Convert.ToInt64(cominfoRow["PremDepoKey"]).ToString(CultureInfo.InvariantCulture);
						dataLibrary.ExecuteNonQuery(transaction,CommandType.Text, sqlString);
					}
					//set IsReco =false flag in CommReceivable table if commission is not tolerable
					commissionRecoverySucceeded = IsCommissionTolerable(Convert.ToDouble(cominfoRow["CommReceivable"]), Convert.ToDouble(cominfoRow["CommReceived"]), Convert.ToDouble(cominfoRow["RecoAmou"]), Convert.ToDouble(cominfoRow["CommToleAmou"]),Convert.ToBoolean(cominfoRow["IsPlusTole"]),Convert.ToBoolean(cominfoRow["IsMinuTole"]));
					if (!commissionRecoverySucceeded)
					{
						sqlString = "UPDATE "+ DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner+ ".UXCommReceivable SET IsReco=0 WHERE ReceivableID="+ Convert.ToInt64(cominfoRow["ReceivableID"]).ToString(CultureInfo.InvariantCulture);
						dataLibrary.ExecuteNonQuery(transaction,CommandType.Text, sqlString);
					}

					// RecoBillId must hold a value; DBNull makes Convert.ToInt32 throw. Numbers
					// are formatted with the invariant culture, so decimals always use a dot.
					sqlString = "UPDATE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +  ".UXCommReceived SET CommRecoID=" + Convert.ToInt32(masterRow["RecoBillId"]).ToString(CultureInfo.InvariantCulture) + ", RecoCaus=" + Convert.ToByte(cominfoRow["RecoCaus"]).ToString(CultureInfo.InvariantCulture) + ", RecoAmou=" + Convert.ToDecimal(cominfoRow["RecoAmou"]).ToString(CultureInfo.InvariantCulture) + " WHERE ReceivedID=" + Convert.ToInt32(cominfoRow["ReceivedID"]).ToString(CultureInfo.InvariantCulture);
					dataLibrary.ExecuteNonQuery(transaction,CommandType.Text, sqlString);
				}
				else
				{
					// Reverses the row inside the same transaction, so clearing and recording are
					// committed together.
					this.DeleteCommissionRecovery(Convert.ToInt32(cominfoRow["ReceivedID"]), transaction);
				}
			}

			transaction.Commit();
			result = true;
		}
		catch (SqlException sqlException)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.SaveCommissionRecovery() "+ sqlException.Message, sqlException);
		}
		catch (System.Exception exception)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.SaveCommissionRecovery() "+ exception.Message, exception);
		}
		finally
		{
			if (transaction != null)
			{
				transaction.Dispose();
			}
		}
		
		return result;
	}

	/// <summary>
	/// These byte values are compared with the RecoCaus column. Only ChequeDishonoured gets special
	/// handling here.
	/// </summary>
	private enum RecoCauses : byte
	{
		ChequeDishonoured = 0x1, 
		Miscellaneous = 0x2, 
		PolicyAlteration = 0x3, 
		WrongAdjReversed = 0x4
	}

	/// <summary>
	/// Reverses one recovery inside the caller's transaction and never commits or rolls back
	/// itself. It restores IsReco when the balance without the recovery is tolerable, resets
	/// Dishonoured for a cheque-dishonour cause, and finally nulls the three recovery columns. The
	/// cause must be read before that last update, which erases it.
	/// </summary>
	private void DeleteCommissionRecovery(int receivedID, IDbTransaction trans)
	{			
		string sqlString = "";
		
		try
		{		
			
			DataRow dataRow;
			bool isCommissionTolerable;
			object cause;
			
			// The LEFT JOIN with ISNULL gives an insurer with no tolerance row a tolerance of 0
			// and both flags false, so only an exact balance counts as tolerable.
			sqlString = "SELECT CR.CommReceivable,R.CommReceived,ISNULL(T.CommToleAmou,0) AS CommToleAmou,ISNULL(T.IsPlusTole,0) AS IsPlusTole,ISNULL(T.IsMinuTole,0) AS IsMinuTole FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived R " + " INNER JOIN " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceivable CR ON R.ReceivableID=CR.ReceivableID " + "INNER JOIN " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXPremDepo D ON D.PremDepoKey=CR.PremDepoKey " + "INNER JOIN " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXPolicy P ON P.PoliKey=D.PoliKey " + "LEFT JOIN " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommTolerance T ON T.InsuId=P.InsuId " + "WHERE R.ReceivedID=" + receivedID;
				
			// Throws if the ReceivedID matches nothing or any inner join drops the row. The error
			// is wrapped below.
			dataRow = dataLibrary.GetDataTable(trans, sqlString).Rows[0];
			// The recovered amount is 0 here. Example: receivable 100, received 98, tolerance 5,
			// IsMinuTole true gives balance -2, so IsReco becomes 1. With IsMinuTole false, IsReco
			// is left untouched rather than set to 0.
			isCommissionTolerable = IsCommissionTolerable(Convert.ToDouble(dataRow["CommReceivable"]), Convert.ToDouble(dataRow["CommReceived"]), Convert.ToDouble(0), Convert.ToDouble(dataRow["CommToleAmou"]),Convert.ToBoolean(dataRow["IsPlusTole"]),Convert.ToBoolean(dataRow["IsMinuTole"]));
			if (isCommissionTolerable)
			{
				sqlString = "UPDATE "+ DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceivable SET IsReco=1  WHERE ReceivableID=(SELECT ReceivableID FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived WHERE ReceivedID="+ receivedID+")";					
				dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sqlString);
			}
			//delete cause for dishonour from Policy Table if the comission is being deleted
			sqlString = "SELECT RecoCaus FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived WHERE ReceivedID=" + receivedID;
			cause = dataLibrary.ExecuteScalar(trans, CommandType.Text, sqlString);
			// A null cause means no recovery was recorded, so Dishonoured stays as it is.
			if ((cause != System.DBNull.Value) && (cause != null))
			{
				if (Convert.ToByte(cause) == Convert.ToByte(RecoCauses.ChequeDishonoured))
				{
					sqlString = "UPDATE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +  ".UXPremDepo SET Dishonoured=0  WHERE PremDepoKey=(SELECT CR.PremDepoKey FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +  ".UXCommReceived R  INNER JOIN " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +  ".UXCommReceivable CR ON R.ReceivableID=CR.ReceivableID WHERE R.ReceivedID="+ receivedID+")";
					dataLibrary.ExecuteNonQuery(trans,CommandType.Text, sqlString);
				}
			}

			sqlString = "UPDATE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived SET CommRecoID=null, RecoCaus=null, RecoAmou=null WHERE ReceivedID=" + receivedID;
				
			dataLibrary.ExecuteNonQuery(trans,CommandType.Text, sqlString);
		}
		catch (SqlException sqlException)
		{				
			throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.DeleteCommissionRecovery() "+ sqlException.Message, sqlException);
		}
		catch (System.Exception exception)
		{
			throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionRecovery.DeleteCommissionRecovery() "+ exception.Message, exception);
		}
	}
	# endregion

	# region private utility method(s)
	/// <summary>
	/// balance = received − recovered − receivable. A zero balance is tolerable. A positive balance
	/// needs isPlusTole and |balance| ≤ tolerance; a negative one needs isMinuTole. Example:
	/// received 105, recovered 0, receivable 100 gives 5, tolerable with tolerance 5 and not with
	/// 4. These are double comparisons, so the zero case needs an exact match.
	/// </summary>
	private bool IsCommissionTolerable(double commReceivable, double commReceived, double commRecovered, double tolerance,bool isPlusTole,bool isMinuTole)
	{
		bool result = true;
		
		double balance = commReceived - commRecovered - commReceivable;
		
		if (balance > 0)
		{
			if (isPlusTole && (Math.Abs(balance) <= tolerance))
				result = true;
			else
				result = false;

		}
		else if (balance < 0)
		{
			if (isMinuTole && (Math.Abs(balance) <= tolerance)) 
				result = true;
			else
				result = false;
		}

		return result;
	}
	# endregion
}
}
