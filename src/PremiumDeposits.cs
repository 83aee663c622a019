/*
 * Reads, saves and deletes premium deposit rows in SQL Server, and keeps the policy's dates,
 * status and total paid, the commission receivable rows and the linked unit (ULIP) transaction in
 * step with each deposit. Reads are EXEC strings run through the shared DataLib. DeleteMaster and
 * SaveMasterDetails each open one transaction and pass it to SaveMaster, UpdatePolicy,
 * UpdatePremiumDishonoured, SaveCommissionData, SaveULIPData and DeleteULIPData, which never
 * commit or roll back themselves. A deposit whose commission is already received cannot be deleted
 * or dishonoured. A unit reversal refused with Insurer errors is committed as an adjustment and
 * then reported to the caller as a warning.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// Summary description for PremiumDeposits.
	/// </summary>
	internal class PremiumDeposits
	{
		/// <summary>
		/// The data access object every statement goes through. Its DBInUse value also picks the
		/// database name used in each object path. It is set once, by the constructor.
		/// </summary>
		DataLib datalibrary = null;

		internal PremiumDeposits(DataLib datalib)
		{
			datalibrary = datalib;
		}

		#region "Master and Detail"

		/// <summary>
		/// This method fetches the master key information.
		/// </summary>
		/// <param name="orderByColumn">Columnname passed for the sorting.</param>
		/// <returns>A datatable.</returns>
		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			DataTable masterkeyDT = null;
			string query = "";
			// The sort column goes to the procedure as a quoted string literal. Single quotes
			// inside it are doubled so the literal stays closed: Due'To becomes 'Due''To'. A name
			// that is blank after trimming is sent as ''.
			string parameter = "'" + (orderByColumn.Trim() != "" ? orderByColumn.Replace("'", "''") : "") + "'";
			try
			{
				// Every statement in this class names its object as database.owner.object, taking
				// both parts from DBSettings.
				query = "EXEC " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsGetKeyRows " + parameter;
				masterkeyDT = datalibrary.GetDataTable(query);
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterKeyData() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterKeyData() " + sysEx.Message, sysEx);
			}
			return masterkeyDT;
		}


		/// <summary>
		/// This method fetches the mastetr row.
		/// </summary>
		/// <param name="premiumID">Current row dayabase id.</param>
		/// <returns>A datarow.</returns>
		internal DataRow GetMasterRow(object premiumID)
		{
			DataTable premiumDT = null;
			DataRow premiumDR = null;
			string query = "";
			try
			{
				// The key is converted to int before it is put into the text, so a non-numeric key
				// fails in Convert and is wrapped as a system exception.
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsGetRow " + Convert.ToInt32(premiumID);
				premiumDT = datalibrary.GetDataTable(query);
				// When no row matches, a new detached row with the table's schema and column
				// defaults is returned instead of null, so callers always get a row.
				premiumDR = premiumDT.Rows.Count >= 1 ? premiumDT.Rows[0] : premiumDT.NewRow();
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterRow() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterRow() " + sysEx.Message, sysEx);
			}
			return premiumDR;
		}


		/// <summary>
		/// This method deletes a master row.
		/// </summary>
		/// <param name="premiumID">Current row database id.</param>
		/// <returns>A bool value indicating success or failure of the operation.</returns>
		internal bool DeleteMaster(object premiumID)
		{
			bool retValue = false;
			string query = "";
			string parameter = "";
			IDbTransaction trans = null;
			IDbConnection conn = null;
			DataTable premiumDT = null;
			DataRow premiumDR = null;
			string msg = "";
			int recCount = 0;
			object obj = null;
			
			
			try
			{
				// This check runs before any transaction exists and is not given one. If any
				// receivable of this deposit has a received entry, the delete is refused with a
				// "CommReceived" warning. The application-exception catch below then sees trans as
				// null, so nothing is rolled back.
				if(IsCommissionReceived(Convert.ToInt32(premiumID)))
				{
					ErrorCollection polErrors = new ErrorCollection();
					msg = "Commission received for the transaction,\nCannot allow to delete this transaction.";
					polErrors.Add(new Error(ErrorTypes.Insurer, SeverityTypes.Warning, 0, "CommReceived", msg));
					throw new Exception.Exception(polErrors);
				}

				// From here on, every statement in this method passes trans. Either all of them
				// take effect together, or the catch blocks roll them all back.
				conn = datalibrary.GetConnection();
				trans =  conn.BeginTransaction();
				//Get this premium deposit row

				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsGetRow " + Convert.ToInt32(premiumID);
				premiumDT = datalibrary.GetDataTable(trans, query);
				// The row is read inside the transaction. NewRow never gives null, so the check
				// below always passes. For a missing deposit the empty row has DBNull in every
				// column: TranType reads as "", and Convert.ToInt32 on PoliKey then throws. That
				// exception is wrapped and rolled back.
				premiumDR = premiumDT.Rows.Count >= 1 ? premiumDT.Rows[0] : premiumDT.NewRow();

				if(premiumDR != null)
				{
					// Deposits of type "T" leave the policy alone. Every other type writes the
					// policy back before the deposit is removed.
					if(premiumDR["TranType"].ToString() != "T")
					{
						//Check the Record count in the table.
						query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsRecordCount " + Convert.ToInt32(premiumDR["PoliKey"]) + " , '" + Convert.ToDateTime(premiumDT.Rows[0]["DueTo"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
						// The count comes from spPremiumDepositsRecordCount for this policy and
						// the deposit's DueTo. DueTo is formatted with invariant-culture month
						// names, so the text does not depend on the server culture. A null scalar
						// leaves the count at 0.
						obj = datalibrary.ExecuteScalar(trans, CommandType.Text, query);
						if(obj != null)
							recCount = Convert.ToInt16(obj);
						
						// With a count of 0, the policy's follow-up and due dates both move back
						// to this deposit's DueFrom. With any other count, both are cleared to
						// DBNull. The status is set to 1 in both branches.
						if(recCount == 0)
						{
							//Update the FUPDate, PoliStatCode to 1(inforce), Due Date, Premium, TotaPremPaid
							DataTable dtPolicyDetail = new DataTable("PolicyDetail");
							// UpdatePolicy reads only the first row of this table, and its
							// conversions expect these column types.
							dtPolicyDetail.Columns.Add("FUPDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("PoliStatCode",typeof(short));
							dtPolicyDetail.Columns.Add("PoliKey",typeof(int));
							dtPolicyDetail.Columns.Add("DueDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("Premium",typeof(decimal));
							dtPolicyDetail.Columns.Add("TotaPremPaid",typeof(decimal));

							DataRow dr= dtPolicyDetail.NewRow();
							dr["FUPDate"] = premiumDR["DueFrom"];
							dr["PoliStatCode"] = 1;
							dr["PoliKey"] = premiumDR["PoliKey"];
							dr["DueDate"] = premiumDR["DueFrom"];
							// For type "P", Premium and TotaPremPaid both become the deposit's
							// TotaPremPaid less its Premium. For example, 12000 paid and a 1000
							// premium give 11000. Every other type writes 0 to both.
							if(premiumDR["TranType"].ToString() != "P")
							{
								dr["Premium"] = 0;
								dr["TotaPremPaid"] = 0;
							}
							else
							{
								dr["Premium"] = Convert.ToDecimal(premiumDR["TotaPremPaid"]) - Convert.ToDecimal(premiumDR["Premium"]);
								dr["TotaPremPaid"] = dr["Premium"];
							}
							dtPolicyDetail.Rows.Add(dr);
							UpdatePolicy(dtPolicyDetail, trans);
						}
						else
						{
							//Update the FUPDate to null, PoliStatCode to 1(inforce), Due Date to null.
							DataTable dtPolicyDetail = new DataTable("PolicyDetail");
							dtPolicyDetail.Columns.Add("FUPDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("PoliStatCode",typeof(short));
							dtPolicyDetail.Columns.Add("PoliKey",typeof(int));
							dtPolicyDetail.Columns.Add("DueDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("Premium",typeof(decimal));
							dtPolicyDetail.Columns.Add("TotaPremPaid",typeof(decimal));

							DataRow dr= dtPolicyDetail.NewRow();
							dr["FUPDate"] = System.DBNull.Value;
							dr["PoliStatCode"] = 1;
							dr["PoliKey"] = premiumDR["PoliKey"];
							dr["DueDate"] = System.DBNull.Value;
							// Same "P" rule as the branch above. Only the two dates differ between
							// the branches.
							if(premiumDR["TranType"].ToString() != "P")
							{
								dr["Premium"] = 0;
								dr["TotaPremPaid"] = 0;
							}
							else
							{
								dr["Premium"] = Convert.ToDecimal(premiumDR["TotaPremPaid"]) - Convert.ToDecimal(premiumDR["Premium"]);
								dr["TotaPremPaid"] = dr["Premium"];
							}
							dtPolicyDetail.Rows.Add(dr);
							UpdatePolicy(dtPolicyDetail, trans);
						}

					}
				}
				// Commission receivable rows go first and inside the transaction, so any later
				// rollback restores them.
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommReceivableDelete "+ Convert.ToInt32(premiumID);
				datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
				try
				{
					// Reverses the deposit's unit transaction. An application exception with
					// Insurer errors means DeleteULIPData wrote an adjustment in place of the
					// reversal, and the delete is then completed and committed below. Any other
					// application exception rolls everything back and returns false without
					// throwing.
					DeleteULIPData(Convert.ToInt32(premiumID), trans, "Delete");
				}
				catch(Exception.Exception polEx)
				{
					if(polEx.Errors.Filter(ErrorTypes.Insurer).Count > 0)
					{
						query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsDelete " + Convert.ToInt32(premiumID);
						datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
						ErrorCollection polErrors = new ErrorCollection();
						msg = "Units entry of this premium deposit cannot be Deleted as \nthe balances will become negative. \nso an adjustment entry has been created with the remark \n 'From deleted premium deposit entry'";
						// The deposit row and the adjustment written by DeleteULIPData are
						// committed here, before the warning is thrown. The caller therefore gets
						// an exception even though the delete has been stored. The "FundRow"
						// source lets the caller tell this case apart from a failure. The
						// committed transaction is let go, so the catch below does not roll it
						// back.
						trans.Commit();
						trans = null;
						retValue = true;
						polErrors.Add(new Error(ErrorTypes.Insurer, SeverityTypes.Warning, 0, "FundRow", msg));
						throw new Exception.Exception(polErrors);
					}
					else
					{
						// After the rollback, finally still disposes trans, because it was not set
						// to null on this path.
						trans.Rollback();
						return retValue;
					}

				}
				// Reached only when the unit reversal threw nothing, or when the deposit had no
				// unit transaction.
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsDelete " + Convert.ToInt32(premiumID);
				datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
				trans.Commit();
				retValue = true;
			}
			catch(Exception.Exception polEx)
			{
				if(trans != null)
				{
					// Every error is rolled back, unless its work was already committed, and then
					// rethrown, either as it is or wrapped with the method name.
					trans.Rollback();
				}
				throw polEx;
			}
			catch(SqlException sqlEx)
			{
				if(trans != null)
				{
					trans.Rollback();
				}
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.DeleteMaster() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				if(trans != null)
				{
					trans.Rollback();
				}
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.DeleteMaster() " + sysEx.Message, sysEx);
			}
			finally
			{
				// After the warning path has committed, trans is null and this step is skipped.
				if(trans != null)
				{
					trans.Dispose();
				}
			}
			return retValue;
		}


		/// <summary>
		/// This method saves the master row.
		/// </summary>
		/// <param name="premium">Premim row which has to be saved.</param>
		/// <param name="trans">Transaction object.</param>
		/// <returns>A bool value indicating success or failure.</returns>
		internal bool SaveMaster(DataRow premium, IDbTransaction trans)
		{
			// Writes one deposit row through spPremiumDepositsSave, inside the caller's
			// transaction. It neither commits nor rolls back. It returns true or throws; it never
			// returns false.
			bool retValue = false;
			int primaryKey = 0;
			string sp = "";
			// 21 parameters, one for each column read from the row. A column missing from the row
			// makes the indexer throw, and that is wrapped as a system exception.
			IDbDataParameter[] paramArray = new IDbDataParameter[21];
			try
			{
				sp = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsSave";
				paramArray[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
				paramArray[0].Value = premium["PoliKey"];

				paramArray[1] = new SqlParameter("@DueFrom", SqlDbType.SmallDateTime);
				paramArray[1].Value = premium["DueFrom"];

				paramArray[2] = new SqlParameter("@NumbOfPrem", SqlDbType.SmallInt);
				paramArray[2].Value = premium["NumbOfPrem"];

				paramArray[3] = new SqlParameter("@DueTo", SqlDbType.SmallDateTime);
				paramArray[3].Value = premium["DueTo"];

				paramArray[4] = new SqlParameter("@DateOfPaym", SqlDbType.SmallDateTime);
				paramArray[4].Value = premium["DateOfPaym"];

				paramArray[5] = new SqlParameter("@Premium", SqlDbType.Decimal);
				paramArray[5].Value = premium["Premium"];

				paramArray[6] = new SqlParameter("@LateFees", SqlDbType.Decimal);
				paramArray[6].Value = premium["LateFees"];

				paramArray[7] = new SqlParameter("@MiscChar", SqlDbType.Decimal);
				paramArray[7].Value = premium["MiscChar"];

				paramArray[8] = new SqlParameter("@TotaAmou", SqlDbType.Decimal);
				paramArray[8].Value = premium["TotaAmou"];

				paramArray[9] = new SqlParameter("@TranType", SqlDbType.VarChar,50);
				paramArray[9].Value = premium["TranType"];

				paramArray[10] = new SqlParameter("@TranNumb", SqlDbType.VarChar, 15);
				paramArray[10].Value = premium["TranNumb"];

				paramArray[11] = new SqlParameter("@Dishonoured", SqlDbType.Bit);
				paramArray[11].Value = premium["Dishonoured"];

				paramArray[12] = new SqlParameter("@ModeofPaym", SqlDbType.SmallInt);
				paramArray[12].Value = premium["ModeofPaym"];

				paramArray[13] = new SqlParameter("@CheqNumb", SqlDbType.VarChar, 16);
				paramArray[13].Value = premium["CheqNumb"];

				paramArray[14] = new SqlParameter("@Bank", SqlDbType.VarChar, 50);
				paramArray[14].Value = premium["Bank"];

				paramArray[15] = new SqlParameter("@Branch", SqlDbType.VarChar, 15);
				paramArray[15].Value = premium["Branch"];

				paramArray[16] = new SqlParameter("@CollCent", SqlDbType.VarChar, 25);
				paramArray[16].Value = premium["CollCent"];

				paramArray[17] = new SqlParameter("@Remarks", SqlDbType.VarChar, 255);
				paramArray[17].Value = premium["Remarks"];

				paramArray[18] = new SqlParameter("@PaymMode", SqlDbType.Char, 1);
				paramArray[18].Value = premium["PaymMode"];

				paramArray[19] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
				paramArray[19].Value = premium["ModiBy"];

				paramArray[20] = new SqlParameter("@PremDepoKey", SqlDbType.Int);
				// The key is sent as in/out, but the value coming back is not read here, so the
				// caller's row keeps the key it had.
				paramArray[20].Direction = ParameterDirection.InputOutput;
				paramArray[20].Value = premium["PremDepoKey"];

				datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sp, paramArray);
				
				retValue = true;
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveMaster() " + sqlEx.Message , sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveMaster() " + sysEx.Message , sysEx);
			}
			finally
			{
				paramArray = null;
			}
			return retValue;
		}


		/// <summary>
		/// This method returns the dataset.
		/// </summary>
		/// <param name="parameters">A parameter collection.</param>
		/// <returns>A dataset.</returns>
		/// 
		internal DataSet GetMasterDetailData(DBParameters parameters)
		{
			DataSet dsMasterDetail = new DataSet();
			int ulipTranID = 0;
			int premiumID = 0;
			string query = "";
			try
			{
				// Only the first parameter is used, as the deposit key.
				premiumID = Convert.ToInt32(parameters.Item(0).Value); 
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositUlipTranGet " + premiumID;
				// The table names "UlipTransaction" and "UlipDetailTable" are the ones
				// SaveULIPData and DeleteULIPData look up.
				dsMasterDetail.Tables.Add(datalibrary.GetDataTable(query, "UlipTransaction"));
				// With no unit transaction, ulipTranID stays 0 and the detail query still runs,
				// with 0.
				if(dsMasterDetail.Tables["UlipTransaction"].Rows.Count > 0)
				{
					ulipTranID = Convert.ToInt32(dsMasterDetail.Tables["UlipTransaction"].Rows[0]["TranID"]);
				}
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositUlipTranDetailGet " + ulipTranID;
				dsMasterDetail.Tables.Add(datalibrary.GetDataTable(query, "UlipDetailTable"));
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterDetailsData() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.GetMasterDetailsData() " + sysEx.Message, sysEx);
			}
			return dsMasterDetail;
		}

		/// <summary>
		/// Saves a deposit with its unit transaction, commission receivables and policy update in
		/// one transaction that this method opens and owns. detailsDataSet may hold
		/// "UlipTransaction", "CommissionReceivable" and "PolicyDetail". It returns false only when
		/// the unit or commission save returns false, after rolling back. Other failures throw.
		/// </summary>
		internal bool SaveMasterDetails(DataRow premium, DataSet detailsDataSet)
		{
			bool retValue = false;
			bool commissionReceived = false;
			int primaryKey = 0;
			string sp = "";
			string query = "";
			IDbDataParameter[] paramArray = new IDbDataParameter[21];
			IDbTransaction trans = null;
			IDbConnection conn = null;
			int recCount = 0;
			int numRecs = 0;
			object obj = null;
			int dishonouredKey = 0;
			bool commissionReceivedForDishonoured = false;
			string msg = "";

			try
			{
				//Check if commission received
				if(premium["PremDepoKey"] != System.DBNull.Value)
				{
					primaryKey = Convert.ToInt32(premium["PremDepoKey"]);
					commissionReceived = IsCommissionReceived(primaryKey);
				}
				//Check the dishonoured premim has been shifted.
				if(premium["DishonouredPremDepoKey"] != System.DBNull.Value)
				{
					dishonouredKey = Convert.ToInt32(premium["DishonouredPremDepoKey"]);
				}
				// The check runs when the row is marked dishonoured or names an earlier deposit.
				// The flag ends true only when the action may go ahead. With no earlier key and
				// this deposit's commission received, the action is refused. Otherwise the earlier
				// key is checked; with no earlier key, that means checking key 0. If any
				// commission was received there, the action is refused too.
				if(Convert.ToBoolean(premium["Dishonoured"]) || dishonouredKey != 0)
				{
					if(dishonouredKey == 0 && commissionReceived)
						commissionReceivedForDishonoured = false;
					else if(IsCommissionReceived(dishonouredKey))
						commissionReceivedForDishonoured = false;
					else
						commissionReceivedForDishonoured = true;
					
					if(!commissionReceivedForDishonoured)
					{
						ErrorCollection polErrors = new ErrorCollection();
						msg = "Commission received for the transaction,\nCannot allow to Dishnoure this transaction.";
						polErrors.Add(new Error(ErrorTypes.Insurer, SeverityTypes.Warning, 0, "CommReceived", msg));
						throw new Exception.Exception(polErrors);
					}
				}

				// The transaction opens only after the checks pass, so a refusal leaves nothing to
				// roll back.
				conn = datalibrary.GetConnection();
				trans =  conn.BeginTransaction();
				sp = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsSave";
				paramArray[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
				paramArray[0].Value = premium["PoliKey"];

				paramArray[1] = new SqlParameter("@DueFrom", SqlDbType.SmallDateTime);
				paramArray[1].Value = premium["DueFrom"];

				paramArray[2] = new SqlParameter("@NumbOfPrem", SqlDbType.SmallInt);
				paramArray[2].Value = premium["NumbOfPrem"];

				paramArray[3] = new SqlParameter("@DueTo", SqlDbType.SmallDateTime);
				paramArray[3].Value = premium["DueTo"];

				paramArray[4] = new SqlParameter("@DateOfPaym", SqlDbType.SmallDateTime);
				paramArray[4].Value = premium["DateOfPaym"];

				paramArray[5] = new SqlParameter("@Premium", SqlDbType.Decimal);
				paramArray[5].Value = premium["Premium"];

				paramArray[6] = new SqlParameter("@LateFees", SqlDbType.Decimal);
				paramArray[6].Value = premium["LateFees"];

				paramArray[7] = new SqlParameter("@MiscChar", SqlDbType.Decimal);
				paramArray[7].Value = premium["MiscChar"];

				paramArray[8] = new SqlParameter("@TotaAmou", SqlDbType.Decimal);
				paramArray[8].Value = premium["TotaAmou"];

				paramArray[9] = new SqlParameter("@TranType", SqlDbType.VarChar,50);
				paramArray[9].Value = premium["TranType"];

				paramArray[10] = new SqlParameter("@TranNumb", SqlDbType.VarChar, 15);
				paramArray[10].Value = premium["TranNumb"];

				paramArray[11] = new SqlParameter("@Dishonoured", SqlDbType.Bit);
				paramArray[11].Value = premium["Dishonoured"];

				paramArray[12] = new SqlParameter("@ModeofPaym", SqlDbType.SmallInt);
				paramArray[12].Value = premium["ModeofPaym"];

				paramArray[13] = new SqlParameter("@CheqNumb", SqlDbType.VarChar, 16);
				paramArray[13].Value = premium["CheqNumb"];

				paramArray[14] = new SqlParameter("@Bank", SqlDbType.VarChar, 50);
				paramArray[14].Value = premium["Bank"];

				paramArray[15] = new SqlParameter("@Branch", SqlDbType.VarChar, 15);
				paramArray[15].Value = premium["Branch"];

				paramArray[16] = new SqlParameter("@CollCent", SqlDbType.VarChar, 25);
				paramArray[16].Value = premium["CollCent"];

				paramArray[17] = new SqlParameter("@Remarks", SqlDbType.VarChar, 255);
				paramArray[17].Value = premium["Remarks"];

				paramArray[18] = new SqlParameter("@PaymMode", SqlDbType.Char, 1);
				paramArray[18].Value = premium["PaymMode"];

				paramArray[19] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
				paramArray[19].Value = premium["ModiBy"];

				paramArray[20] = new SqlParameter("@PremDepoKey", SqlDbType.Int);
				paramArray[20].Direction = ParameterDirection.InputOutput;
				// Unlike SaveMaster, this sends primaryKey, which is 0 for a row with a DBNull
				// key. The output is read back on the next line, so every later step uses the key
				// as stored.
				paramArray[20].Value = primaryKey;


				datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sp, paramArray);

				primaryKey = Convert.ToInt32(paramArray[20].Value);

				//Save ULIP Data
				numRecs = detailsDataSet.Tables.Count;
				// Unit data is saved only when the set holds more than one table and
				// UlipTransaction has a row, and never for a dishonoured deposit. The stored key
				// is first written into that row so the unit transaction points at this deposit.
				if(numRecs > 1)
				{
					if(detailsDataSet.Tables["UlipTransaction"] != null)
					{
						if(detailsDataSet.Tables["UlipTransaction"].Rows.Count > 0)
						{
							
							if(!Convert.ToBoolean(premium["Dishonoured"]))
							{
								detailsDataSet.Tables["UlipTransaction"].Rows[0]["PremDepoKey"] = primaryKey;
								retValue = SaveULIPData(detailsDataSet, trans);
								if(!retValue)
								{
									trans.Rollback();
									return retValue;
								}
							}
						}
					}
				}
				//Save Commission Data
				if(!commissionReceived && detailsDataSet.Tables["CommissionReceivable"] != null)
				{
					if(!Convert.ToBoolean(premium["Dishonoured"]))
					{
						retValue = SaveCommissionData(primaryKey, detailsDataSet.Tables["CommissionReceivable"], trans);
						if(!retValue)
						{
							trans.Rollback();
							return retValue;
						}
					}
					else
					{
						query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommReceivableDelete "+ (primaryKey);
						datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
					}
				}
				// As in DeleteMaster, type "T" never touches the policy.
				if(premium["TranType"].ToString() != "T")
				{
					//Check the Record count in the table.
					query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsRecordCount " + Convert.ToInt32(premium["PoliKey"]) + ",'" + Convert.ToDateTime(premium["DueTo"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
					// Same count as in DeleteMaster, against this row's DueTo. A null result
					// leaves recCount at 0.
					obj = datalibrary.ExecuteScalar(trans, CommandType.Text, query);
					if(obj != null)
						recCount = Convert.ToInt16(obj);
					// A deposit newly marked dishonoured, with no earlier key, rebuilds the policy
					// row itself when the count is 0. Any other deposit passes the caller's
					// PolicyDetail table on unchanged when the count is 0. With a non-zero count,
					// the policy is left as it is.
					if(Convert.ToBoolean(premium["Dishonoured"]) && dishonouredKey == 0)
					{
						if(recCount == 0)
						{
							//Here it is an insert operation
							//TotalPrem Paid should caluclated based on the frequency
							DataTable dtPolicyDetail = new DataTable("PolicyDetail");
							dtPolicyDetail.Columns.Add("FUPDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("PoliStatCode",typeof(short));
							dtPolicyDetail.Columns.Add("PoliKey",typeof(int));
							dtPolicyDetail.Columns.Add("DueDate",typeof(DateTime));
							dtPolicyDetail.Columns.Add("Premium",typeof(decimal));
							dtPolicyDetail.Columns.Add("TotaPremPaid",typeof(decimal));

							DataRow dr= dtPolicyDetail.NewRow();
                            // The total is recomputed from the first PolicyDetail row's PaymMode
                            // and CommDate, so that table must have a row. The result is also
                            // written back into the caller's premium row.
                            premium["TotaPremPaid"] = CalCulateTotalPreVal(Convert.ToString(detailsDataSet.Tables["PolicyDetail"].Rows[0]["PaymMode"]),
								   Convert.ToString(detailsDataSet.Tables["PolicyDetail"].Rows[0]["CommDate"]), Convert.ToDateTime(premium["DueFrom"]),
								   Convert.ToDouble(premium["Premium"]), Convert.ToDouble(premium["Premium"]));
                            dr["FUPDate"] = premium["DueFrom"];
							dr["PoliStatCode"] = 1;
							dr["PoliKey"] = premium["PoliKey"];
							dr["DueDate"] = premium["DueFrom"];

                            dr["Premium"] = premium["Premium"];
                            dr["TotaPremPaid"] = premium["TotaPremPaid"];

							dtPolicyDetail.Rows.Add(dr);
							UpdatePolicy(dtPolicyDetail, trans);
						}
					}
					else
					{
						if(recCount == 0)
						{
							//Here it is an insert operation
							UpdatePolicy(detailsDataSet.Tables["PolicyDetail"], trans);
						}
					}
				}
				try
				{
					// When an earlier deposit is named, that deposit is marked dishonoured and its
					// units are reversed. Otherwise a deposit marked dishonoured has its own units
					// reversed.
					if(dishonouredKey > 0)
					{
						UpdatePremiumDishonoured(dishonouredKey,trans);
						DeleteULIPData(dishonouredKey, trans, "Dishonour");
					}
					else if(Convert.ToBoolean(premium["Dishonoured"]))
					{
						DeleteULIPData(primaryKey, trans, "Dishonour");
					}
				}
				catch(Exception.Exception polEx)
				{
					if(polEx.Errors.Filter(ErrorTypes.Insurer).Count > 0)
					{
						ErrorCollection polErrors = new ErrorCollection();
						msg = "Units entry of this premium deposit cannot be reverted as \nthe balances will become negative. \n An adjustment entry has been created with the remark \n 'From dishonour premium deposit entry'";
						// As in DeleteMaster, the save and the unit adjustment are committed
						// first and the transaction is let go. The "Dishonoured" warning is then
						// thrown, so the caller sees an exception for stored work. Any other error
						// goes on to the catch below, which rolls the save back.
						trans.Commit();
						trans = null;
						retValue = true;
						polErrors.Add(new Error(ErrorTypes.Insurer, SeverityTypes.Warning, 0, "Dishonoured", msg));
						throw new Exception.Exception(polErrors);
					}
					// Rethrows with the stack kept. The outer catch then rolls back the whole
					// save.
					throw;
				}
				// Normal end of the method: every step above is committed together.
				trans.Commit();
				retValue = true;

			}
			catch(Exception.Exception polEx)
			{
				if(trans != null)
				{
					trans.Rollback();
				}
				throw polEx;
			}
			catch(SqlException sqlEx)
			{
				if(trans != null)
				{
					trans.Rollback();
				}
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveMasterDetails() " + sqlEx.Message , sqlEx);
			}
			catch(System.Exception sysEx)
			{
				if(trans != null)
				{
					trans.Rollback();
				}
				throw new Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveMasterDetails() " + sysEx.Message , sysEx);
			}
			finally
			{
				paramArray = null;
				// After the warning commit, trans is null and this step is skipped.
				if(trans != null)
				{
					trans.Dispose();
				}
			}
			return retValue;
		}

		//This method is used to calculate the total premium paid by multiplying the Frequency with premium
		protected double CalCulateTotalPreVal(string PremMode, string CommDate, DateTime Fupdate, double Amount,double drPremValue)
		{
			// Counts whole premium periods from CommDate to Fupdate and multiplies the count by
			// Amount. The count uses Math.Round's default round-half-to-even. Example: 730 days /
			// 365.25 = 1.9986, which rounds to 2, so 2 × 1000 = 2000. A Fupdate before CommDate
			// gives a negative count.
			double TotalPremPaid=0;
			DateTime comm = new DateTime();
			TimeSpan tim;
			double CntMode;
			// CommDate is parsed from text with the current culture, and text that cannot be
			// parsed throws. Y, H, Q and M divide the day span by 365.25, 182.62, 91.31 and 30.44.
			switch(PremMode)
			{
				case "Y":
					comm=System.Convert.ToDateTime(CommDate);
					tim=Fupdate-comm;
					CntMode=Math.Round(tim.TotalDays/365.25);
					TotalPremPaid=CntMode*Amount;
					break;
				case "H":
					comm=System.Convert.ToDateTime(CommDate);
					tim=Fupdate-comm;
					CntMode=Math.Round(tim.TotalDays/182.62);
					TotalPremPaid=CntMode*Amount;
					break;
				case "Q":
					comm=System.Convert.ToDateTime(CommDate);
					tim=Fupdate-comm;
					CntMode=Math.Round(tim.TotalDays/91.31);
					TotalPremPaid=CntMode*Amount;
					break;
				case "M":
					comm=System.Convert.ToDateTime(CommDate);
					tim=Fupdate-comm;
					CntMode=Math.Round(tim.TotalDays/30.44);
					TotalPremPaid=CntMode*Amount;
					break;
				// "A" and any mode not listed leave the total at 0.
				case "A":
					break;
			}
			return TotalPremPaid;
		}

		/// <summary>
		/// Reads only the first row, which must exist. Sends FUPDate, the status as TinyInt,
		/// DueDate, PoliKey and TotaPremPaid. The Premium column is not sent. A DBNull TotaPremPaid
		/// makes Convert.ToDecimal throw, and that is wrapped as a system exception.
		/// </summary>
		private void UpdatePolicy(DataTable dtPolicyDetail, IDbTransaction trans)
		{
			string sp = "";
			IDbDataParameter[] p = new IDbDataParameter[5];
			try
			{
				sp = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsPolicyUpdate";
				p[0] = new SqlParameter("@FUPDate", SqlDbType.SmallDateTime);
				p[0].Value = dtPolicyDetail.Rows[0]["FUPDate"];

				p[1] = new SqlParameter("@PoliStatCode", SqlDbType.TinyInt);
				p[1].Value = Convert.ToInt16(dtPolicyDetail.Rows[0]["PoliStatCode"]);

				p[2] = new SqlParameter("@DueDate", SqlDbType.SmallDateTime);
				p[2].Value = dtPolicyDetail.Rows[0]["DueDate"];

				p[3] = new SqlParameter("@PoliKey", SqlDbType.Int);
				p[3].Value = Convert.ToInt32(dtPolicyDetail.Rows[0]["PoliKey"]);

				p[4] = new SqlParameter("@TotaPremPaid", SqlDbType.Decimal);
				p[4].Value = Convert.ToDecimal(dtPolicyDetail.Rows[0]["TotaPremPaid"]);

				datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sp, p);
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.UpdatePolicy() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.UpdatePolicy() " + sysEx.Message, sysEx);
			}
		}

		/// <summary>
		/// Runs in the caller's transaction. It removes the earlier deposit's receivables, rereads
		/// that row and saves it back through SaveMaster with Dishonoured set to 1, keeping every
		/// other column. If the row is missing, the empty row from NewRow is passed to SaveMaster.
		/// </summary>
		private void UpdatePremiumDishonoured(int DishonouredKey, IDbTransaction trans)
		{
			string query = "";
			DataRow premiumDR = null;
			DataTable premiumDT = null;
			IDbDataParameter[] p = new IDbDataParameter[20];
			try
			{
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommReceivableDelete "+ DishonouredKey;
				datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositsGetRow " + DishonouredKey;
				premiumDT = datalibrary.GetDataTable(trans, query);
				premiumDR = premiumDT.Rows.Count >= 1 ? premiumDT.Rows[0] : premiumDT.NewRow();
				if(premiumDR != null)
				{
					premiumDR["Dishonoured"] = 1;
					SaveMaster(premiumDR,trans);
				}
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.UpdatePremiumDishonoured() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.UpdatePremiumDishonoured() " + sysEx.Message, sysEx);
			}
		}
		
		/// <summary>
		/// Replaces the deposit's receivables: it deletes all of them, then inserts one for each
		/// table row. The same parameter objects are reused, and their values are overwritten on
		/// each pass. An empty table only deletes. The method returns true or throws.
		/// </summary>
		private bool SaveCommissionData(int PremDepoKey, DataTable dtCommissionDetail, IDbTransaction trans)
		{
			IDbDataParameter[] p = new IDbDataParameter[5];
			string query = "";
			string spname = "";
			try
			{
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommReceivableDelete "+ PremDepoKey;
				datalibrary.ExecuteNonQuery(trans, CommandType.Text, query);
				
				p[0] = new SqlParameter("@PremDepoKey", SqlDbType.Int);
				p[1] = new SqlParameter("@DueDate", SqlDbType.SmallDateTime);
				p[2] = new SqlParameter("@Premium", SqlDbType.Decimal);
				p[3] = new SqlParameter("@PoliYear", SqlDbType.Int);
				p[4] = new SqlParameter("@CommReceivable", SqlDbType.Decimal);
				spname = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommReceivableSave";
				foreach(DataRow dr in dtCommissionDetail.Rows)
				{
					p[0].Value = PremDepoKey;
					p[1].Value = dr["DueDate"];
					p[2].Value = Convert.ToDouble(dr["Premium"]);
					p[3].Value = Convert.ToInt16(dr["PoliYear"]);
					p[4].Value = Convert.ToDouble(dr["CommReceivable"]);

					datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, spname, p);
				}
				return true;
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveCommissionData() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveCommissionData() " + sysEx.Message, sysEx);
			}
		}

		/// <summary>
		/// Counts receivable rows of this deposit that have a matching received row, and returns
		/// true for any count above 0. It is called without a transaction.
		/// </summary>
		private bool IsCommissionReceived(int premDepoKey)
		{
			bool retValue = false;
			StringBuilder strBuilder = new StringBuilder();
			try
			{
				strBuilder.Append("SELECT Count(*) FROM "+ DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceivable AS CR " );
				strBuilder.Append("INNER JOIN " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived AS CD ON CR.ReceivableID = CD.ReceivableID " );
				strBuilder.Append("WHERE CR.PremDepoKey = " + premDepoKey );
				object obj = datalibrary.ExecuteScalar(CommandType.Text,strBuilder.ToString());
				if(obj != null)
				{
					if(Convert.ToInt16(obj) > 0)
						retValue = true;
				}
			}
			catch(SqlException sqlEx )
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.IsCommissionReceived() " + sqlEx.Message, sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.IsCommissionReceived() " + sysEx.Message, sysEx);
			}
			return retValue;
		}

		/// <summary>
		/// Takes the first UlipTransaction row. A null TranId means the unit transaction is added;
		/// any other value means it is modified. The work is handed to InsurerUlip with the
		/// caller's transaction.
		/// </summary>
		private bool SaveULIPData(DataSet dsUlipData, IDbTransaction trans)
		{
			try
			{
				DataRow drUlipTran = dsUlipData.Tables["UlipTransaction"].Rows[0];
				Operation operationType;
				if(drUlipTran.IsNull("TranId"))
				{
					operationType = Operation.Add; 
				}
				else
				{
					operationType = Operation.Modify; 
				}
				InsurerUlip insUlip = new InsurerUlip(datalibrary);
				return insUlip.HandleUlipTrasaction(drUlipTran, dsUlipData, trans, operationType);
			}
			catch(Exception.Exception ulipEx)
			{
				throw ulipEx;
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveULIPData() " + sqlEx.Message , sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.SaveULIPData() " + sysEx.Message , sysEx);
			}
		}

		/// <summary>
		/// Reverses the deposit's unit transaction in the caller's transaction. With no unit
		/// transaction, nothing is done and true is returned. InsurerUlip errors of Insurer type
		/// are rethrown so that the callers commit an adjustment.
		/// </summary>
		private bool DeleteULIPData(int premiumID, IDbTransaction trans, string callFrom)
		{
			bool retValue = true;
			DataSet ulipData = null;
			string query = "";
			DataRow ulipTran = null;
			int ulipTranID = 0;
			InsurerUlip insUlip;
			string remarks;
			try
			{
				ulipData = new DataSet();
				query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositUlipTranGet " + Convert.ToInt32(premiumID);
				ulipData.Tables.Add(datalibrary.GetDataTable(trans, query, "UlipTransaction"));
				if(ulipData.Tables["UlipTransaction"].Rows.Count > 0)
				{
					//Delete ULIP Data
					ulipTran = ulipData.Tables["UlipTransaction"].Rows[0];
					ulipTranID = Convert.ToInt32(ulipData.Tables["UlipTransaction"].Rows[0]["TranID"]);
					query = "EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spPremiumDepositUlipTranDetailGet " + ulipTranID;
					ulipData.Tables.Add(datalibrary.GetDataTable(trans, query, "UlipDetailTable"));
					insUlip = new InsurerUlip(datalibrary);
					return insUlip.HandleUlipTrasaction(ulipTran, ulipData, trans, Operation.Delete);
				} 
			}
			catch(Exception.Exception polEx)
			{
				if(polEx.Errors.Filter(ErrorTypes.Insurer).Count > 0)
				{
					remarks = "";
					// The remark tells the two callers apart. "Dishonour" gets the dishonour text,
					// and every other value gets the deleted text.
					if (callFrom == "Dishonour")
					{	
						remarks = "From Dishonour premium deposit entry";
					}
					else
					{
						remarks = "From Deleted premium deposit entry";
					}
					// The loop rethrows on its first pass, so only the first Insurer error is
					// looked at. The unit rows are updated only when that error's source is
					// "FundRow".
					foreach (Error LpolErr in polEx.Errors.Filter(ErrorTypes.Insurer))
					{
						//Update the Tran Type of ULIPTran entry to 5 for that deleted Premim Deposit and also updating the PremDepoKey to null
						if (Convert.ToString(LpolErr.ErrorSource) == "FundRow")
						{
							query = "Update UXUlipTran Set TranTypeId = 5,Remarks = '" + remarks  + "'";
							query = query + " Where PremDepoKey=" + Convert.ToInt32(premiumID);
							datalibrary.ExecuteNonQuery(trans,CommandType.Text,query);
							foreach(DataRow LdrRw in ulipData.Tables["UlipTransaction"].Rows)
							{
								query = "Update UXUlipTran Set PremDepoKey=null Where TranID=" + Convert.ToInt32(LdrRw["TranID"].ToString());
								datalibrary.ExecuteNonQuery(trans,CommandType.Text,query);
							}
						}
						throw polEx;
					}
				}
				else
				{
					throw polEx;
				}
			}
			catch(SqlException sqlEx)
			{
				throw new Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.DeleteULIPData() " + sqlEx.Message , sqlEx);
			}
			catch(System.Exception sysEx)
			{
				throw new Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDeposits.DeleteULIPData() " + sysEx.Message , sysEx);
			}
			// Reached only when no unit transaction exists for the deposit.
			return retValue;
		}
		#endregion
	}
}
