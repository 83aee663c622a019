using System;
using System.Data;
using System.Data.SqlClient;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib;
using Bralerio.AppServices.IBridge.VMGold.MI.CommonLib;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;
using MIDEMasterDALFactory = Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI.MIDEMasterDALFactory;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// This class  used to handle the database calls and data certains business logic for the screen CommissionReceipts.
	/// this object supports for CRUD operations of CommissionReceipts with detail tables. 
	/// This class also handles methods that are specific to CommissionReceipts screen only.
	/// </summary>
	public class CommissionReceipts
	{
		Bralerio.Shared.DataAccess.DataLib datalibrary=null;
		/// <summary>
		/// Constructor to DEPendency manager
		/// </summary>
		/// <param name="datalib">Instance of database transaction</param>
		internal CommissionReceipts(DataLib datalib)
		{
			datalibrary=datalib;
		}
		/// <summary>
		/// Method to get a list of unique keys from the DEMaster tables.
		/// </summary>
		/// <param name="orderByColumn">Optional Column to order by the master list</param>
		/// <returns>DataTable containing the list of codes</returns>
		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			DataTable dtMasterKeys=null;
			// The sort column is sent as a quoted T-SQL string literal, so single quotes are
			// doubled to keep the literal closed.
			string GetMasterKeysSP = "'" + ((orderByColumn.Trim() != "" ) ? orderByColumn.Replace("'", "''") : "" ) + "'" ; 
			//STEP 2: execute the query and get the key rows
			try
			{
				// The procedure name is qualified with the application database and object owner,
				// so the call works whatever database the connection is on.
				dtMasterKeys=datalibrary.GetDataTable("EXEC " + DBSettings.AppDBName(datalibrary.DBInUse)+ "." + DBSettings.DBObjectOwner + ".spCommReceiptsGetKeyRows " + GetMasterKeysSP);
			}
			catch (SqlException sqexc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.GetMasterKeyData() "+sqexc.Message,sqexc);
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.GetMasterKeyData() "+exc.Message,exc);
			}
			return dtMasterKeys;
		}


		/// <summary>
		/// Method to get the master row against a key
		/// </summary>
		/// <param name="primaryKey">Primary ket of the data row to retrive from the DEMaster table</param>
		/// <returns>DataRow containing the Master details</returns>
		internal DataRow GetMasterRow(object primaryKey)
		{
			DataTable dtMaster=null;
			DataRow MasterRow=null;
			try
			{
				string retStr =@"EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
								+ ".spCommReceiptsGetRow  " 
								+ Convert.ToInt32(primaryKey);


				// The key is formatted as an integer, so a key that cannot convert fails here
				// before anything is run.
				dtMaster=datalibrary.GetDataTable(retStr);
				// When no row matches the key, a new detached row with the same columns is
				// returned, so callers never get null and can tell the case by its row state.
				MasterRow = (dtMaster.Rows.Count >= 1) ? dtMaster.Rows[0] : dtMaster.NewRow(); 
			}
			catch (SqlException sqlex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.GetMasterRow() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.GetMasterRow() "+exc.Message,exc);
			}
			return MasterRow;
		}
		/// <summary>
		/// This method commits changes on a masters record by deleting and commiting changes to the DBMS
		/// </summary>
		/// <param name="receivedID">Primary key of the row to be deleted</param>
		/// <returns>Boolean flag indicating status of the database transaction</returns>
		internal bool DeleteMaster(object receivedID)
		{
			bool isDeleted=false;
			IDbTransaction trans=null;
			IDbConnection conn=null;
			try
			{
				conn = datalibrary.GetConnection();
				// The delete and the receivable update share one transaction, so either both apply
				// or neither does.
				trans=conn.BeginTransaction();
				string procString = @"EXECUTE " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
					+ ".spCommRecievedDelete " 
					+ Convert.ToInt32(receivedID);

				datalibrary.ExecuteNonQuery(trans,CommandType.Text,procString);

				// After the received record is deleted, the receivable with this ID is marked
				// unreconciled again, so a later receipt can set its flag anew.
				procString = @"Update " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
					+ ".UXCommReceivable Set IsReco = 0 Where ReceivableID = "  
					+ Convert.ToInt32(receivedID).ToString() ;
				datalibrary.ExecuteNonQuery(trans,CommandType.Text,procString);


				// Commit comes after the flag is set, but if Commit throws, the catch blocks
				// rethrow, so true is only returned after a successful commit.
				isDeleted = true; 
				trans.Commit();
			}
			catch (SqlException sqlex)
			{
				// The transaction exists only once BeginTransaction has succeeded, so a failure
				// while getting the connection rolls nothing back.
				if(trans != null)
					trans.Rollback();
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.DeleteMaster() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				if(trans != null)
					trans.Rollback();
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.DeleteMaster() "+exc.Message,exc);
			}
			finally
			{
				if(trans != null)
					trans.Dispose();
			}
			return isDeleted; 
		}
		
		/// <summary>
		/// THis method gets all the detail rows pertaining to the master id and datasetvisitor specified in parameters
		/// </summary>
		/// <param name="parameters">Parameters to retrieve the detail data</param>
		/// <returns>Data containing the details for teh specifed master</returns>
		internal DataSet GetMasterDetailData(DBParameters parameters)
		{
			return null;
		}


		/// <summary>
		/// THis method saves the master and its detail into the database.
		/// </summary>
		/// <param name="masterRow">Master row to be saved</param>
		/// <param name="detailsDataSet">DataSet containing all detail tables to be saved</param>
		/// <returns>bool flag indicating DBMS transaction status</returns>
		internal bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			bool retVal = false; 
			IDbTransaction trans=null;
			IDbConnection conn=null;
			try
			{
				// A commission bill in the dataset is saved first, through the CommissionBill
				// master DAL, outside the transaction opened below, so it stays saved even if the
				// receipt save rolls back.
				if(detailsDataSet != null)
				{
					if(detailsDataSet.Tables.Contains("CommissionBillMasterTable"))
					{
						IDEMasterDALExtended TransDALExtended =MIDEMasterDALFactory.GetDEMasterDALExtended(datalibrary,MIDEMaster.CommissionBill);
						if(((IDEMasterDAL)TransDALExtended).SaveMaster(detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]))
						{
								object Obj=null;
								// The new bill's ID is read back by its bill code and agent, and
								// written into the master row so the received record links to it.
								string strQuery="SELECT CommBillID FROM  " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
								                + ". UXCommBillMast WHERE BillCode = '"
								                + detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]["BillCode"].ToString().Replace("'", "''")
								                 + "' AND AgenID = "
                                                 + Convert.ToInt32(detailsDataSet.Tables["CommissionBillMasterTable"].Rows[0]["AgenID"]);

								Obj = datalibrary.ExecuteScalar(CommandType.Text,strQuery);
								// The cast needs the query to return one integer; if no bill
								// matches, the null result throws and the save goes no further.
								masterRow["CommBillID"]=(int)Obj;
						}
					}
				}
										
				conn = datalibrary.GetConnection();
				trans=conn.BeginTransaction();
				//Save commission Recievable
				if((masterRow["ReceivableID"] != System.DBNull.Value) && (Convert.ToInt32(masterRow["ReceivableID"])!=0))
				{
					SaveCommReceived(trans,masterRow);
				}
				else
				{
					SavePremiumDeposit(trans,masterRow);
				}

				// Everything from here on runs in the one transaction, so a failure in any step
				// rolls back the deposit, the receivable and the received record together.
				trans.Commit();
				retVal = true;
			}
			catch (SqlException sqlex)
			{
				if(trans != null)
					trans.Rollback();
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SaveDate() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				if(trans != null)
					trans.Rollback();
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SaveDate() "+exc.Message,exc);
			}
			finally
			{
				if(trans != null)
					trans.Dispose();
			}
			return retVal;
		}


		/// <summary>
		/// Method to save the premium deposit against a Policy
		/// </summary>
		private void  SavePremiumDeposit(IDbTransaction trans,DataRow premium)
		{
			int PremID=0;
			int recCount=0;
			string procName="";
			IDbDataParameter[] dbParameters=new SqlParameter[21];
			object strVal=null;
			 
			try
			{
				//Save in Premium Deposits
				procName = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spPremiumDepositsSave"; 
				dbParameters = new IDbDataParameter[21];
				dbParameters[0] = new SqlParameter("@PoliKey",SqlDbType.Int);
				dbParameters[0].Value = premium["PoliKey"];
				dbParameters[1] = new SqlParameter("@DueFrom",SqlDbType.SmallDateTime);
				dbParameters[1].Value = premium["DueDate"];
				dbParameters[2] = new SqlParameter("@NumbOfPrem",SqlDbType.Int);
				dbParameters[2].Value = 1;
				dbParameters[3] = new SqlParameter("@DueTo",SqlDbType.SmallDateTime);
				dbParameters[3].Value = premium["DueDate"];
				dbParameters[4] = new SqlParameter("@DateOfPaym",SqlDbType.SmallDateTime);
				dbParameters[4].Value = premium["DateOfPayment"];

				dbParameters[5] = new SqlParameter("@Premium",SqlDbType.Decimal);
				dbParameters[5].Value = premium["Premium"];
				dbParameters[6] = new SqlParameter("@LateFees",SqlDbType.Decimal);
				dbParameters[6].Value = DBNull.Value;
				dbParameters[7] = new SqlParameter("@MiscChar",SqlDbType.Decimal);
				dbParameters[7].Value = DBNull.Value;
				// Late fees and other charges are sent as null, so the total amount equals the
				// premium.
				dbParameters[8] = new SqlParameter("@TotaAmou",SqlDbType.Decimal);
				dbParameters[8].Value = premium["Premium"];
				dbParameters[9] = new SqlParameter("@TranType",SqlDbType.VarChar,50);
				dbParameters[9].Value = premium["TranType"];
				dbParameters[10] = new SqlParameter("@TranNumb",SqlDbType.VarChar,15);
				dbParameters[10].Value = DBNull.Value;
                dbParameters[11] = new SqlParameter("@Dishonoured", SqlDbType.Bit);
				dbParameters[11].Value = false;
				dbParameters[12] = new SqlParameter("@ModeofPaym",SqlDbType.Int);
				dbParameters[12].Value = 2;
				dbParameters[13] = new SqlParameter("@CheqNumb",SqlDbType.VarChar,16);
				dbParameters[13].Value = DBNull.Value;
				dbParameters[14] = new SqlParameter("@Bank",SqlDbType.VarChar,50);
				dbParameters[14].Value = DBNull.Value;
				dbParameters[15] = new SqlParameter("@Branch",SqlDbType.VarChar,15);
				dbParameters[15].Value = DBNull.Value;
				dbParameters[16] = new SqlParameter("@CollCent",SqlDbType.VarChar,25);
				dbParameters[16].Value = DBNull.Value;
				dbParameters[17] = new SqlParameter("@Remarks",SqlDbType.VarChar,255);
				dbParameters[17].Value = premium["Remarks"];
				dbParameters[18] = new SqlParameter("@PaymMode",SqlDbType.VarChar,1);
				dbParameters[18].Value = premium["PaymMode"];
				dbParameters[19] = new SqlParameter("@ModiBy",SqlDbType.Int);
				dbParameters[19].Value = premium["ModiBy"];

				// The deposit key goes in as 0 and comes back from the procedure; that returned
				// key links the receivable created next.
				dbParameters[20] = new SqlParameter("@PremDepoKey",SqlDbType.Int);
				dbParameters[20].Direction=ParameterDirection.InputOutput;
				dbParameters[20].Value = 0; 

				datalibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,procName,dbParameters);
				PremID = Convert.ToInt32(dbParameters[20].Value);



				//Save in CommReceivable
				dbParameters = new IDbDataParameter[6];
				dbParameters[0] = new SqlParameter("@PremDepoKey",SqlDbType.Int);
				dbParameters[1] = new SqlParameter("@DueDate",SqlDbType.SmallDateTime);
				dbParameters[2] = new SqlParameter("@Premium",SqlDbType.Decimal);
				dbParameters[3] = new SqlParameter("@PoliYear",SqlDbType.SmallInt);
				dbParameters[4] = new SqlParameter("@CommReceivable",SqlDbType.Decimal);
				dbParameters[5] = new SqlParameter("@ReceivableID",SqlDbType.Int);
				dbParameters[5].Direction=ParameterDirection.Output;

				dbParameters[0].Value = PremID;
				dbParameters[1].Value = premium["DueDate"];
				dbParameters[2].Value = (premium["Premium"]==DBNull.Value) ? 0.00 : Convert.ToDouble(premium["Premium"]);
				dbParameters[3].Value = (premium["PoliYear"]==DBNull.Value) ? 0 : Convert.ToInt32(premium["PoliYear"]);
				dbParameters[4].Value = (premium["CommReceivable"]==DBNull.Value) ? 0.00 : Convert.ToDouble(premium["CommReceivable"]);
				
				procName = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spCommReceivableSave"; 
				datalibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,procName,dbParameters);
				// The new receivable ID is written back into the row, because SaveCommReceived
				// reads it from there.
				premium["ReceivableID"] = Convert.ToInt32(dbParameters[5].Value);


				//Save CommReceived.
				SaveCommReceived(trans,premium);

				// Only a transaction type of "P" can move the policy's due date; other types leave
				// the policy alone.
				if(premium["TranType"].ToString()=="P")
				{
					string sql="";
					
					sql=	"EXECUTE "
                        + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                        + ".spPremiumDepositsRecordCount " + Convert.ToInt32(premium["PoliKey"])
                        + ",'" + Convert.ToDateTime(premium["DueDate"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";

					// The count runs on the same transaction, so the procedure sees the deposit
					// saved above.
					strVal = datalibrary.ExecuteScalar(trans,CommandType.Text,sql);
						
					recCount = 0;
					if(strVal!=null)
						recCount = Convert.ToInt16(strVal);
					
					// The policy is updated only when the count is zero for this policy and due
					// date.
					if(recCount ==0 ) //For the current due date.
					{
						UpdatePolicy(premium,trans);
					}
				}
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				// Exceptions already of the application type are rethrown as they are, so they are
				// not wrapped a second time.
				throw exp;
			}
			catch(SqlException sqlex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SavePremiumDeposit() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SavePremiumDeposit() "+exc.Message,exc);
			}
			finally
			{
				dbParameters=null;
			}
		}
		 

		/// <summary>
		/// Method to update Policy record for the premiums against PoliKey
		/// </summary>
		/// <param name="dtRow"></param>
		/// <param name="trans"></param>
		private void  UpdatePolicy(DataRow dtRow,IDbTransaction trans)
		{
			IDbDataParameter[] dbParameters=new SqlParameter[5];
			string procString="";
			 
			try
			{
				//if the paid premiumis of due date, then update Policies.FUP and status =WaitList						
				//Else dont do anything in Policies
				//Update FUP column in Policy
				dbParameters[0] = new SqlParameter("@FUPDate",SqlDbType.SmallDateTime);
				dbParameters[0].Value = dtRow["FUPDate"];
				
				dbParameters[1] = new SqlParameter("@PoliStatCode",SqlDbType.Int);
				dbParameters[1].Value=1; // Policy Waitlist
				dbParameters[2] = new SqlParameter("@DueDate",SqlDbType.SmallDateTime);
				dbParameters[2].Value = dtRow["FUPDate"];
				dbParameters[3] = new SqlParameter("@PoliKey",SqlDbType.Int);
				dbParameters[3].Value = Convert.ToInt32(dtRow["PoliKey"]);
				dbParameters[4] = new SqlParameter("@TotaPremPaid",SqlDbType.Decimal);
				dbParameters[4].Value = Convert.ToDecimal(dtRow["Premium"]);

				procString = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spPremiumDepositsPolicyUpdate"; 
				datalibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,procString,dbParameters);
			}
			catch(SqlException sqlex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.UpdatePolicy() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.UpdatePolicy() "+exc.Message,exc);
			}
		}
		/// <summary>
		/// Method to save CommReceived record.
		/// </summary>
		/// <param name="masterRow"></param>
		/// <param name="trans"></param>
		private void SaveCommReceived(IDbTransaction trans,DataRow masterRow)
		{
			bool isTolerable=false;
			string strSQL="";
			string procName="";
			// The five parameters are the received amount, bill, receivable, user and received ID.
			IDbDataParameter[] dbParameters=new SqlParameter[5];
			
			 
			try
			{
				dbParameters[0] = new SqlParameter("@commReceived",SqlDbType.Int);
				dbParameters[0].Value = Convert.ToInt32(masterRow["CommReceived"]);
				dbParameters[1] = new SqlParameter("@commBillID",SqlDbType.Int);
				dbParameters[1].Value = Convert.ToInt32(masterRow["CommBillID"]);
				dbParameters[2] = new SqlParameter("@receivableID",SqlDbType.Int);
				dbParameters[2].Value = Convert.ToInt32(masterRow["ReceivableID"]);
				dbParameters[3] = new SqlParameter("@modiBy",SqlDbType.Int);
				dbParameters[3].Value = Convert.ToInt32(masterRow["ModiBy"]);
				// A blank or null received ID is sent as 0.
				if(masterRow["ReceivedID"] != "" && masterRow["ReceivedID"] != System.DBNull.Value )
				{
					dbParameters[4] = new SqlParameter("@receivedID",SqlDbType.Int);
					dbParameters[4].Value = Convert.ToInt32(masterRow["ReceivedID"]);
				}
				else
				{
					dbParameters[4] = new SqlParameter("@receivedID",SqlDbType.Int);
				    dbParameters[4].Value = 0;
				}

				procName = DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spCommissionReceiptsSave";
				datalibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,procName,dbParameters);

				// Get the tolerance amount from UXCommTolerance using InsuID
				strSQL=" SELECT CommToleAmou AS ToleranceAmount ,IsPlusTole AS IsPlusToleAmou "
					+ " ,IsMinuTole AS IsMinuToleAmou , cast(0 as FLOAT) AS CommReceivable , "
					+ " cast(0 as FLOAT) AS CommReceived  "
					+ " FROM  " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
					+ ".UXCommTolerance Where InsuID =" + Convert.ToInt32(masterRow["InsuID"].ToString());

				DataTable dtTable;
				DataRow dtTableRow;
				string ReceivableIsReco;
				dtTable = datalibrary.GetDataTable(trans,strSQL);
				// The first tolerance row for the insurer is the one used.
				if(dtTable.Rows.Count > 0)
				{
					dtTableRow = dtTable.Rows[0];
					dtTableRow["CommReceivable"] = masterRow["CommReceivable"];
					dtTableRow["CommReceived"] = masterRow["CommReceived"];
	
	
					// dtTable now having Toleranceamtount, IsMinuToleAmou,IsPlusToleAmou,CommReceivable,CommReceived
	
					isTolerable = IsCommissionTolerable(dtTableRow); 
				}
				else
				{
					//if no tolerance settings available for this insurer , we are simply using the 
					// CommReceivable and CommReceived of CommReceived master.
					if (Convert.ToDouble(masterRow["CommReceivable"]) <= Convert.ToDouble(masterRow["CommReceived"]))
					{
						isTolerable = true ;
					}
					else
					{
						isTolerable = false;
					}
				}


				//Set IsReco appropriately based on Tolerance
				ReceivableIsReco = isTolerable ? "1" : "0";
				// Only receivables not yet reconciled are changed, so one already reconciled keeps
				// both its flag and its remarks.
				strSQL =@"UPDATE  "+ DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner 
					+".UXCommReceivable SET Remarks = @Remarks, "
					+"IsReco = '"+ReceivableIsReco+"' "
					+"WHERE ReceivableID = "+Convert.ToInt32(masterRow["ReceivableID"].ToString())
                    + " AND IsReco = '0'";
				// Remarks go in as a parameter; the IsReco value can only be "1" or "0" from the
				// line above.
				dbParameters = new IDbDataParameter[1];
				dbParameters[0] = new SqlParameter("@Remarks",SqlDbType.VarChar);
				dbParameters[0].Value = masterRow["Remarks"].ToString();
				datalibrary.ExecuteNonQuery(trans,CommandType.Text, strSQL, dbParameters);

			}
			catch(SqlException sqlex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SaveCommReceived() "+sqlex.Message,sqlex);
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceipts.SaveCommReceived() "+exc.Message,exc);
			}
		}

		/// <summary>
		/// Checks whether Commission is in tolerence level or not
		/// </summary>
		/// <param name="checkRow">
		/// Row should contain Fields "CommReceivable" and "CommReceived"
		/// </param>
		/// <returns>
		/// returns TRUE if YES
		/// returns false of NO
		/// </returns>
		private bool IsCommissionTolerable(DataRow checkRow)
		{
			double ToleranceAmount=0.0;
			double ActualTolerance=0.0;
			double CommReceived=0.0;
			double CommReceivable=0.0;
			double InstallmentSum=0.0;
			bool IsPlusToleranceAmount=false;
			bool IsMinusToleranceAmount=false;
			bool isTolerable=true;
			
			ToleranceAmount=Convert.ToDouble(checkRow["ToleranceAmount"]);
			IsPlusToleranceAmount=Convert.ToBoolean(checkRow["IsPlusToleAmou"]);
			IsMinusToleranceAmount=Convert.ToBoolean(checkRow["IsMinuToleAmou"]);
			CommReceivable=Convert.ToDouble(checkRow["CommReceivable"]);
			CommReceived=Convert.ToDouble(checkRow["CommReceived"]);
			
			// Only the received amount is compared; there is no sum over several rows.
			InstallmentSum=CommReceived;

			if (InstallmentSum > CommReceivable)
			{
				//excess detected. check with positive tolerance 
				if (IsPlusToleranceAmount)
				{
					// For receivable 100 and tolerance 5, receiving 104 gives a difference of 4
					// and passes; 106 gives 6 and fails.
					ActualTolerance=InstallmentSum-CommReceivable;
					// A difference exactly equal to the tolerance still passes.
					if (ActualTolerance>ToleranceAmount)
					{
						isTolerable=false;
						//this bill need correction
					}
					else
					{
						isTolerable=true;
					}
				}
			}
			else if(InstallmentSum < CommReceivable)
			{
				//Less detected.. check with negative tolerance
				if (IsMinusToleranceAmount)
				{
					// For receivable 100 and tolerance 5, receiving 94 gives a difference of 6 and
					// fails; 95 passes.
					ActualTolerance=CommReceivable-InstallmentSum;
					if (ActualTolerance>ToleranceAmount)
					{
						isTolerable=false;
						//this bill need correction
					}
					else
					{
						isTolerable=true;
					}
				}
				else
				{
					// No tolerance below the receivable: any shortfall needs correction.
					isTolerable=false;
				}
			}
			return isTolerable;
		}
	}
}
