/*
 * Reads, validates and writes unit-linked policy transactions, each made of one master row and one
 * detail row per fund, with every query going through the DataLib held by the class.
 * SaveMasterDetails and DeleteMaster open a transaction and run HandleUlipTrasaction inside it.
 * ValidateData asks stored procedures for each fund's unit history around the transaction date,
 * and GetAvailUnits checks that no closing balance goes negative. Only after that are the master
 * row, the detail rows and the balances of later transactions written. ValidateData refills the
 * shared AvailBalTable field and returns it, so the detail writes work from that table and not
 * from the caller's rows. Validation errors are thrown as one exception carrying an
 * ErrorCollection, and both opening methods roll back on any exception, while SaveMaster saves a
 * master row alone in its own transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.AppServices.IBridge.VMGold.MI.CommonLib;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMaster;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMasterExtended ;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI.DEMaster ;
using Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.Transaction;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// Holds no connection of its own; each entry method asks dataLib for one, and the validation
	/// table in AvailBalTable belongs to the instance, so two saves running on one instance would
	/// share it.
	/// </summary>
	internal class InsurerUlip	
	{
		/// <summary>
		/// Every query goes through this object, and its DBInUse value picks the database name that
		/// prefixes each stored procedure call.
		/// </summary>
		DataLib dataLib;
		/// <summary>
		/// Rebuilt by InitAvailBalTable at the start of each ValidateData call and returned from
		/// it; it carries one row per fund of the transaction being validated.
		/// </summary>
		DataTable AvailBalTable;

		//constructor
		internal InsurerUlip(DataLib dataLibrary)
		{
			// Only the DataLib is kept; nothing is queried until a method is called.
			dataLib = dataLibrary;
		}

		//The Data Library
		internal DataLib DataLibrary
		{
			get{return dataLib;}
			set{dataLib = value;}
		}

		//Gets the data row from the Master table on passing the tranId
		internal DataRow GetMasterRow(object tranID)
		{
			DataTable dt= null;
			DataRow ulipTranRow = null;
			string sql ="";
			try
			{
				// The id is converted to an integer and concatenated into the EXECUTE text; a null
				// id converts to 0.
				sql= "EXECUTE "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipMasterGetRow "+Convert.ToInt32(tranID);
				dt = dataLib.GetDataTable(sql, "UlipMasterTable");

				// When the procedure returns no row, a new detached row with the result's columns
				// is returned instead of null, so callers can fill it as a new transaction.
				ulipTranRow =  (dt.Rows.Count >0 )? dt.Rows[0]: dt.NewRow();
				
			}
			catch(SqlException sqlException)
			{
				// SQL errors and all other errors are both wrapped in the application exception,
				// with the method name put before the message.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.GetMasterRow() "+sqlException.Message,sqlException);
			}
			catch(System.Exception ex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.GetMasterRow() "+ex.Message,ex);
			}

			return ulipTranRow;
		}

		//Gets the data set which contains both Ulip master and Detail records
		internal DataSet GetMasterDetailData(DBParameters parameters)
		{
			DataSet ucomDataSet = null;
			DataTable detailTable = null;
			string params_str = "";
			string sql ="";
			
			try
			{
				ucomDataSet = new DataSet();
				detailTable = new DataTable(); 

    			// Only a parameter named "TranID" adds a value, but every parameter adds a comma,
    			// and the Substring below trims just the last one. Example: a single TranID of 42
    			// builds "42," and is trimmed to "42".
    			foreach(DBParameter parameter in parameters)
				{
					switch(parameter.Name)
					{
						case "TranID": 
							
							params_str = params_str + Convert.ToInt32(parameter.Value).ToString();
							break;
							
					}
					params_str = params_str + ",";
				}
				// With an empty parameter list the string is empty, Substring gets a length of -1
				// and throws, which the general catch below wraps.
				params_str = params_str.Substring(0, params_str.Length - 1);

				sql ="EXECUTE "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDetails "+params_str;
				// The detail table is named "InsuUlipTranDetails"; DeleteMaster renames it to
				// "UlipDetailTable" before validation, since ValidateData only reads that name.
				detailTable = dataLib.GetDataTable(sql, "InsuUlipTranDetails");
				
				// Only the detail table is added; the master row is fetched separately through
				// GetMasterRow.
				ucomDataSet.Tables.Add(detailTable);
			}
			catch(SqlException sqlException)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.GetMasterDetailData() "+sqlException.Message,sqlException);
			}
			catch(System.Exception ex)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.GetMasterDetailData() "+ex.Message,ex);
			}

			return ucomDataSet;
		}

		//Save the UlipMaster row
		internal bool SaveMaster(DataRow ulipTranRow)
		{
			bool saveFlag = false;
			Int32 tranId = 0;
			string sql = "";

			// Index 8 is read back after execution as the output id, so its position in the array
			// matters to this method.
			IDbDataParameter[] sqlParams = new IDbDataParameter[9];
			IDbTransaction trans = null;
			IDbConnection conn = null;
			try
			{
				conn = dataLib.GetConnection();
				// The master save runs in its own transaction, apart from the validated path used
				// by SaveMasterDetails.
				trans = conn.BeginTransaction();

				sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranSave";

				sqlParams[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
				sqlParams[0].Value = Convert.ToInt32(ulipTranRow["PoliKey"]);

				sqlParams[1] = new SqlParameter("@TranDate", SqlDbType.SmallDateTime);
				sqlParams[1].Value = ulipTranRow["TranDate"];

				sqlParams[2] = new SqlParameter("@TranTypeId", SqlDbType.TinyInt);
				sqlParams[2].Value = Convert.ToInt32(ulipTranRow["TranTypeId"]);

				sqlParams[3] = new SqlParameter("@Amount", SqlDbType.Decimal);
				// Amount, SwitchFee and PremDepoKey pass through DBLibrary.IsNull with a target
				// type before conversion; the Decimal parameters receive double values.
				sqlParams[3].Value = Convert.ToDouble(DBLibrary.IsNull((ulipTranRow["Amount"]),typeof(Decimal)));

				sqlParams[4] = new SqlParameter("@SwitchFee", SqlDbType.Decimal);
				sqlParams[4].Value = Convert.ToDouble(DBLibrary.IsNull((ulipTranRow["SwitchFee"]),typeof(Decimal)));

				sqlParams[5] = new SqlParameter("@Remarks", SqlDbType.VarChar, 100);
				sqlParams[5].Value = Convert.ToString(ulipTranRow["Remarks"]);

				sqlParams[6] = new SqlParameter("@PremDepoKey", SqlDbType.Int);
				sqlParams[6].Value = Convert.ToInt32(DBLibrary.IsNull((ulipTranRow["PremDepoKey"]),typeof(Int32)));

				sqlParams[7] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
				sqlParams[7].Value = Convert.ToInt32(ulipTranRow["ModiBy"]);

				sqlParams[8] = new SqlParameter("@TranID", SqlDbType.Int);
				// The row's current id goes in, and the procedure's id comes back and is written
				// into the row below, so a newly added row learns its key.
				sqlParams[8].Direction = ParameterDirection.InputOutput;
				sqlParams[8].Value = ulipTranRow["TranID"];

				dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);
				
				tranId = Convert.ToInt32(sqlParams[8].Value);
				ulipTranRow["TranID"] = tranId;
			
				// Commit happens only after the new id is copied into the row; on any exception
				// the transaction is rolled back and the error wrapped.
				trans.Commit();
				saveFlag = true;
			}
			catch(SqlException sqlException)
			{
				if(trans != null) {trans.Rollback();}
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.SaveMaster() "+sqlException.Message,sqlException);
			}
			catch(System.Exception ex)
			{
				if(trans != null) {trans.Rollback();}
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.SaveMaster() "+ex.Message,ex);
			}
			finally
			{
				sqlParams = null;
				if(trans != null) {trans.Dispose();}
			}

			return saveFlag;
		}

		internal bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			bool saveFlag = false;
			Operation currOp;
			IDbTransaction trans = null;
			IDbConnection conn = null;
			ErrorCollection errorsCollection = new ErrorCollection();
			try
			{
				// A master row with no TranId yet is treated as a new transaction; any id means
				// modify, which changes which unit-history procedures ValidateData calls.
				if(masterRow.IsNull("TranId"))
				{
					currOp = Operation.Add;
				}
				else
				{
					currOp = Operation.Modify;
				}
				conn = dataLib.GetConnection();
				trans = conn.BeginTransaction();

				// Validation and all writes share this transaction; a false result means some fund
				// row was flagged invalid, and nothing is committed.
				if(HandleUlipTrasaction(masterRow, detailsDataSet, trans, currOp))
				{
					trans.Commit();
					saveFlag = true;
				}
				else
				{
					trans.Rollback();
					saveFlag = false;
				}

				return saveFlag;
			}
			catch(Bralerio.AppServices.Exception.Exception ex)
			{
				if(trans != null) {trans.Rollback();}
				// Application exceptions, including the validation errors thrown by GetAvailUnits,
				// are passed up after rollback; other exceptions are wrapped.
				throw ex;
			}
			catch(System.Exception ex)
			{
				if(trans != null) {trans.Rollback();}
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.SaveMasterDetails() "+ex.Message, ex);
			}
			finally
			{
				trans = null;
				conn = null;
			}
		}

		internal bool DeleteMaster(object tranId)
		{
			bool deleteFlag = false;
			DataRow masterRow;
			Operation currOp;
			DBParameters parameters;
			IDbTransaction trans = null;
			IDbConnection conn = null;
			DataSet ucomDataSet = new DataSet();
			try
			{
				//Getting master row from the db
				masterRow = GetMasterRow(tranId);
				// Create the detail data set.
				parameters = new DBParameters();
				// The single TranID parameter becomes the only argument of spUlipTranDetails.
				parameters.Add(new DBParameter("TranID", tranId));
				
				ucomDataSet = GetMasterDetailData(parameters);//Gettting the complete data set
				ucomDataSet.Tables["InsuUlipTranDetails"].TableName="UlipDetailTable";//Renamed to the table name the validation reads

				conn = dataLib.GetConnection();
				// The master and detail rows are read before the transaction opens; only the
				// validation and the deletes run inside it.
				trans = conn.BeginTransaction();
				
				currOp = Operation.Delete; 
				
				// When validation does not pass, deleteFlag stays false and no commit is made.
				if(HandleUlipTrasaction(masterRow, ucomDataSet, trans, currOp))
				{
					deleteFlag = true;
					trans.Commit();
				}
				
				return deleteFlag;
			}
			catch(Bralerio.AppServices.Exception.Exception ex)
			{
				if(trans != null) {trans.Rollback();}
				throw ex;
			}
			catch(System.Exception ex)
			{
				if(trans != null) {trans.Rollback();}
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlip.DeleteMaster() "+ex.Message, ex);
			}
			finally
			{
				if(trans != null) {trans.Dispose();}
				masterRow = null;
				ucomDataSet = null;
			}
		}

		//Handling the ULip tranxn saving and modifying
		internal bool HandleUlipTrasaction(DataRow masterRow, DataSet detailsDataSet, IDbTransaction trans, Operation currOp)
		{
			DataTable testTranTable;
			bool saveFlag = false;
		
			
			// ValidateData queries the unit history for each detail row and returns the
			// AvailBalTable field, one row per fund with its new units, unit difference, closing
			// balance and validity flag.
			testTranTable = ValidateData(masterRow, detailsDataSet, trans, currOp);

			int tranId;

			// Writes happen only when no fund row is flagged invalid; errors found by
			// GetAvailUnits are thrown instead, so they leave this method as an exception.
			if (testTranTable.Select("IsTranValid = False ").Length == 0)
			{				
				if(currOp == Operation.Delete)//For delete option we simply delete all the records
				{
					// The id is read before the deletes, and the later SaveUlipTranDetail call
					// reads the master row's TranId again for the balance cascade.
					tranId =System.Convert.ToInt32(masterRow["TranId"]);
					DeleteMasterRow(tranId,trans);
					DeleteTranDetailRecord(tranId,trans);
				}
				else
				{
					// SaveMasterRow writes the new id back into masterRow, which
					// SaveUlipTranDetail reads next; for an added transaction the detail rows get
					// their id this way.
					SaveMasterRow(masterRow, trans, currOp);
				}
					
				// Runs for delete too, where it only pushes the negative unit difference into
				// later transactions' closing balances.
				SaveUlipTranDetail(masterRow, detailsDataSet, testTranTable, trans, currOp);
				
				saveFlag = true;
			}
			
			return saveFlag;
		}

		/// <summary>
		/// Returns true only when the stored date is later than the new date, that is, when the
		/// transaction is being moved earlier. Example: a stored date ten days after the new one
		/// gives CompareTo &gt; 0 and true; an unchanged date gives false.
		/// </summary>
		private bool IfTranDateIsBefSaved(IDbTransaction trans , DateTime tranDate , int tranID )
		{

			string sql ;
			DateTime savedTranDate ; 

			sql = "Execute "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDateGet "+tranID;
			// The scalar is cast straight to DateTime, so a null or DBNull result makes the cast
			// throw.
			savedTranDate = (DateTime)dataLib.ExecuteScalar(trans,CommandType.Text,sql);

			if(savedTranDate.CompareTo(tranDate) > 0 )
				return true;
			else
				return false;
		}
		/// <summary>
		/// For each fund row of "UlipDetailTable" it picks a history procedure, fetches balances
		/// around the transaction date inside the given transaction, computes the available units
		/// and appends the outcome to AvailBalTable.
		/// </summary>
		private DataTable ValidateData(DataRow masterRow, DataSet detailsDataSet, IDbTransaction trans, Operation currOp)
		{
			double currUnits = 0;
			double diffUnits = 0;
			double availUnits = 0;
			bool isTranValid = true;
			DataTable AvailDataTable, PrevTranDataTable;
			DataRow availBalRow, PrevTranDataRow;
			string fundsProc = "";
			string fundsQuery;
			string fundsTransaction="";
			string tranProc = "";
			int polikey;
			int fund;
			int tranTypeId;

			bool istransactiondateedited = false; // this is done to check tht whether the date in the transaction has been edited or not 
			bool transactiondatesavedbef = false;
			
			bool cbfriz = false ; 
			
			InitAvailBalTable();
			AvailDataTable = new DataTable("AvailDataTable");
			PrevTranDataTable = new DataTable();

			// Adding, or modifying a transaction whose date moved earlier, reads history before
			// the date ("BefDate" rows); otherwise the FromTranDate procedure is used and the
			// transaction's own id is appended as a fourth argument.
			if(currOp == Operation.Add)
				fundsProc = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipUnitsFromPrevTranDateGet";
			else
			{
				if(IfTranDateIsBefSaved(trans,Convert.ToDateTime(masterRow["TranDate"]),Convert.ToInt32(masterRow["TranId"])) == true)
				{
					transactiondatesavedbef = true;
					fundsProc = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipUnitsFromPrevTranDateGet";
				}
				else
				{
					fundsProc = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipUnitsFromTranDateGet";
					tranProc = " ,"+Convert.ToInt32(masterRow["TranId"]).ToString();
				}	
			}
			
			polikey = Convert.ToInt32(masterRow["PoliKey"]);
			tranTypeId = Convert.ToInt32(masterRow["TranTypeId"]);
			foreach (DataRow detailRow in detailsDataSet.Tables["UlipDetailTable"].Rows)
			{
				fund = Convert.ToInt32(detailRow["FundId"]);
				fundsTransaction = "";
				// Example: PoliKey 12 and fund 3 give "12, 3, '" plus the date in dd/MMM/yyyy form
				// plus "'", and in the FromTranDate case tranProc adds " ,77" for TranId 77. The
				// invariant culture keeps the month abbreviation independent of the server
				// culture.
				fundsTransaction = polikey +", "+fund +", '" + Convert.ToDateTime(masterRow["TranDate"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture)+"'";

				fundsQuery = "EXECUTE "+fundsProc+" "+fundsTransaction + tranProc;
				// The query runs inside the transaction, so it sees rows already changed in it.
				AvailDataTable = dataLib.GetDataTable(trans, fundsQuery , "UlipTrans");

				//For Modify mode we need to get the transaction details of the prev date of the modified transaction
				if(currOp == Operation.Modify && AvailDataTable.Rows.Count==0)
				{
					// When a modified transaction has no history from its date on, the before-date
					// history is read instead and only its first "BefDate" row is imported.
					fundsQuery = "EXECUTE "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipUnitsFromPrevTranDateGet "+fundsTransaction;
					PrevTranDataTable = dataLib.GetDataTable(trans, fundsQuery , "UlipTrans");
					if(PrevTranDataTable.Rows.Count > 0)
					{
						if(PrevTranDataTable.Select("Status = 'BefDate'").Length > 0)
						{
							PrevTranDataRow = PrevTranDataTable.Select("Status = 'BefDate'")[0];
							// The current flag is saved and then forced to true so GetAvailUnits
							// uses the "BefDate" filter for this fund; the block after
							// GetAvailUnits restores it.
							istransactiondateedited = transactiondatesavedbef;
							transactiondatesavedbef = true;
							AvailDataTable.ImportRow(PrevTranDataRow);
						}
					}
				}

				// Missing units are passed through DBLibrary.IsNull before conversion; the detail
				// row itself is not changed here.
				currUnits = Convert.ToDouble(DBLibrary.IsNull((detailRow["Units"]),typeof(Decimal)));

				try
				{
					// A missing CBFriz column makes the indexer throw, which the catch turns into
					// false.
					if(masterRow["CBFriz"] != DBNull.Value)
						cbfriz = Convert.ToBoolean(masterRow["CBFriz"]);
				}
				catch
				{
					cbfriz = false;
				}

				// When the closing balance is frozen, the detail row's own CBUnits is taken as
				// both the available units and the difference, and GetAvailUnits with its
				// negative-balance checks is not called.
				if(cbfriz)
				{
					if(masterRow["CBFriz"] != DBNull.Value)
					{
						if(Convert.ToBoolean(masterRow["CBFriz"]))
						{
							availUnits = Convert.ToDouble(detailRow["CBUnits"]);
							diffUnits = availUnits;
						}
						else
						{
							availUnits = GetAvailUnits( currOp, masterRow, detailRow, AvailDataTable, currUnits,transactiondatesavedbef, 
								ref isTranValid, out diffUnits);
						}
					}
				}
				else
				{
					availUnits = GetAvailUnits( currOp, masterRow, detailRow, AvailDataTable, currUnits,transactiondatesavedbef, 
						ref isTranValid, out diffUnits);
				}

				// PrevTranDataTable keeps its columns once loaded, so this checks for an imported
				// row; clearing it makes the restore run once per import.
				if(PrevTranDataTable.Columns.Count > 0)
				{
					if(PrevTranDataTable.Select("Status = 'BefDate'").Length > 0)
					{
						
						transactiondatesavedbef  = istransactiondateedited;
						PrevTranDataTable.Clear();
					}
				}
				
				availBalRow = AvailBalTable.NewRow();
				availBalRow["FundId"] = fund;
				availBalRow["TranDate"] = masterRow["TranDate"];
				// Switch-out units are stored as a positive magnitude in the result, while
				// DiffUnits keeps the sign computed from the history.
				if(tranTypeId == Convert.ToInt32(MIUlipTransactionType.SwitchOut))
				{
					availBalRow["Units"] = System.Math.Abs(Convert.ToDouble(detailRow["Units"]));
				}
				else
				{
					availBalRow["Units"] = Convert.ToDouble( detailRow["Units"]);
				}
				// NAV is always recorded as 0 here, and ModifyTranDetailRecord sends it as the
				// @NAV value.
				availBalRow["NAV"] = 0;
				availBalRow["DiffUnits"] = diffUnits;
				// CBOnTranId holds the closing balance this transaction leaves for the fund.
				availBalRow["CBOnTranId"] = availUnits;
				// isTranValid is passed by ref and never reset inside the loop, so once one fund
				// is flagged false every later fund row is flagged false too.
				availBalRow["IsTranValid"] = isTranValid;
				try
				{
					// A detail table without a Remark column falls back to an empty remark.
					availBalRow["Remark"] = Convert.ToString(detailRow["Remark"]);
				}
				catch
				{
					availBalRow["Remark"] = "";
				}
						
				AvailBalTable.Rows.Add(availBalRow);
				availBalRow = null;
			}

			return AvailBalTable;
		}

		//Sets the columns of the data table used for checking the validations for the fund transactions
		private void InitAvailBalTable()
		{
			// A new table each call, so rows from an earlier validation never mix with the current
			// one.
			AvailBalTable = new DataTable("AvailBalance");

			AvailBalTable.Columns.Add("FundId", typeof(int));
			AvailBalTable.Columns.Add("TranDate", typeof(DateTime));
			AvailBalTable.Columns.Add("Units", typeof(double));
			AvailBalTable.Columns.Add("NAV", typeof(double));
			AvailBalTable.Columns.Add("DiffUnits", typeof(double));
			AvailBalTable.Columns.Add("CBOnTranId", typeof(double));
			AvailBalTable.Columns.Add("IsTranValid", typeof(bool));
			AvailBalTable.Columns.Add("Remark", typeof(string));
		}

		//Gets the Available units after the updated transaction is applied
		private double GetAvailUnits(Operation CurrOp, DataRow masterRow, DataRow detailsRow, DataTable availDataTable, double currUnits,
			bool isTranDateSavedBef, ref bool isTranValid, out double diffUnits)
		{
			// Returns the closing balance after the change and passes back diffUnits, the change
			// in units that later transactions' balances must absorb; business errors are
			// collected and thrown together at the end.
			double availBalance = 0;
			double availCBUnits;
			string strExp;
			string strFilter;
			string strError;
			int tranTypeId;
			ErrorCollection errorsCollection = new ErrorCollection();

			tranTypeId = Convert.ToInt32(masterRow["TranTypeId"]);
			DataView tableView = availDataTable.DefaultView;
			try
			{

				// Make the switch-out units negative
				tableView.RowFilter = "";
				// The history rows are changed in place: switch-out units become negative, so a
				// switch-out of 4 units is read as -4 from here on. The filter is cleared
				// afterwards so later filters start from all rows.
				tableView.RowFilter = "TranTypeId = " + (int)(Bralerio.Shared.VMGold.MI.MIUlipTransactionType.SwitchOut);
				foreach(DataRowView rowView in tableView)
				{
					rowView["Units"] =  Convert.ToDouble(rowView["Units"])*-1;
				}
				tableView.RowFilter = "";

				// The clone has the same columns and no rows; the extra NewCBUnits column is
				// filled by expression after later rows are imported.
				DataTable availDataTemp = availDataTable.Clone();
				availDataTemp.Columns.Add("NewCBUnits", typeof(double));
				diffUnits = 0;

				if(CurrOp == Operation.Add)
				{
					// "BefDate" rows describe the balance before the date, "ToDate" rows the
					// history from the date on; the ToDate rows are sorted by TranId, so the first
					// is the lowest id.
					tableView.RowFilter = "Status= 'BefDate' ";
				}
				else
				{
					// The transaction date is saved before this
					if(isTranDateSavedBef)
					{
						tableView.RowFilter = "Status= 'BefDate' ";
					}
					else
					{
						tableView.RowFilter = "Status= 'ToDate' ";
						tableView.Sort = "TranId";
					}
				}
				if(tableView.Count == 0)
				{
					//There is no previous transaction
					availBalance = 0;
				}
				else
				{
					//Get the unit balance of the previous transaction
					availBalance = Convert.ToDouble(tableView[0]["CBUnits"]);
					// The balance is rounded to at most four decimals by formatting and parsing.
					// Example: 12.345678 becomes "12.3457" and then 12.3457.
					availBalance = Convert.ToDouble(availBalance.ToString("#########0.0###"));
				}
				if(CurrOp == Operation.Add)
				{
					diffUnits = currUnits;
					// Example: a balance of 10 and an added -15 units give -5, which records an
					// error for this fund.
					if(availBalance + diffUnits < 0)
					{
						strError = "Saving this transaction will result into a negative Closing Balance of Units for "+
							detailsRow["Fund"].ToString()+" fund!  \nCannot allow to save this transaction.";
						
						errorsCollection.Add(new Error(ErrorTypes.BusinessLogicErrors,SeverityTypes.HIGH,Convert.ToInt32(detailsRow["FundID"]),"FundRow",strError));
					}
					// After the add check, only later-dated rows stay in view for the cascade
					// check below.
					tableView.RowFilter = "Status= 'FutDate' ";
				}
				else
				{
					if(CurrOp == Operation.Modify)
					{
						if(detailsRow["Units"] == System.DBNull.Value)
							detailsRow["Units"] = 0;

						if(tableView.Count > 0 && isTranDateSavedBef == false)
						{
							// Example: the first ToDate row holds 8 units and the new value is 5,
							// so diffUnits is -3.
							diffUnits = Convert.ToDouble(detailsRow["Units"]) - Convert.ToDouble(tableView[0]["Units"]);
						}
						else
						{
							diffUnits = Convert.ToDouble(detailsRow["Units"]);
						}
						strExp = "TranId <> " +Convert.ToInt32(masterRow["TranId"]);
						// Every fetched row other than this transaction stays in view for the
						// cascade check.
						tableView.RowFilter = strExp;
					}
					else if(CurrOp == Operation.Delete)
					{
						// Removing the transaction takes its units back out: a row of 6 units
						// gives diffUnits -6. An empty view makes the [0] index throw.
						diffUnits = (-1 * Convert.ToDouble(tableView[0]["Units"]));
						if(availBalance + diffUnits < 0)
						{
							strError = "Deleting this transaction will result into a negative Closing Balance of Units for "+
								detailsRow["Fund"].ToString()+" fund! \nCannot allow to Delete this transaction.";
							// This error carries 0 in place of the fund id.
							errorsCollection.Add(new Error(ErrorTypes.BusinessLogicErrors,SeverityTypes.HIGH,0,"FundRow",strError));
						}

						strExp = "TranId <> " +Convert.ToInt32(masterRow["TranId"]);
						tableView.RowFilter = strExp;
					}
				}

				if(tableView.Count > 0)
				{
					for(int cnt = 0; cnt <= tableView.Count-1; cnt++)
					{
						// ImportRow copies each visible row into the clone, so the expression
						// column works on a set that later filter changes do not affect.
						availDataTemp.ImportRow(tableView[cnt].Row);
					}
					// The expression string is built from diffUnits' invariant text, so with
					// diffUnits = -5 and CBUnits = 3 the column NewCBUnits evaluates to -2 and the
					// row is flagged as negative.
					strExp = Convert.ToDouble(diffUnits).ToString(System.Globalization.CultureInfo.InvariantCulture) + " + CBUnits ";
					availDataTemp.Columns["NewCBUnits"].Expression = strExp;
					if(availDataTemp.Select("NewCBUnits < 0 ").Length > 0)
					{
						strError = "Saving this transaction will result into a negative Closing Balance of Units for "+detailsRow["Fund"].ToString()+" fund! \nCannot allow to save this transaction.";
						errorsCollection.Add(new Error(ErrorTypes.BusinessLogicErrors,SeverityTypes.HIGH,Convert.ToInt32(detailsRow["FundID"]),"FundRow",strError));
						
						isTranValid = false;
					}
				}
				// Computed before the modify-with-earlier-date branch below, so that branch
				// changes only the difference sent onward, not the returned balance.
				availCBUnits = availBalance + diffUnits;
				if(CurrOp == Operation.Modify && isTranDateSavedBef)
				{
					// With the date moved earlier, the difference is recomputed against this
					// transaction's own stored row, giving the change from what was saved; with no
					// such row the full new units count.
					strFilter = "TranId = "+Convert.ToInt32(masterRow["TranId"]);
					tableView.RowFilter = strFilter;
					if(tableView.Count > 0)
					{
						diffUnits = Convert.ToDouble(detailsRow["Units"]) - Convert.ToDouble(tableView[0]["Units"]);
					}
					else
					{
						diffUnits = Convert.ToDouble(detailsRow["Units"]);
					}
				}
								
				// All errors collected for this fund are thrown in one application exception,
				// which the SaveMasterDetails or DeleteMaster catch turns into a rollback.
				if(errorsCollection.Filter(ErrorTypes.BusinessLogicErrors).Count > 0)
				{
					throw new Bralerio.AppServices.Exception.Exception(errorsCollection);
				}
				return availCBUnits;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}

		//To Delete the Master row
		private bool DeleteMasterRow(int tranId, IDbTransaction trans) 
		{
			bool deleteFlag = false;
			IDbDataParameter[] sqlParams = new IDbDataParameter[1];

			sqlParams[0] = new SqlParameter("@TranId", SqlDbType.Int);
			sqlParams[0].Value = tranId;		

			string sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDelete";

			// Runs inside the caller's transaction; the flag is true whenever no exception is
			// thrown.
			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);
			
			deleteFlag = true;
			
			return deleteFlag;
		}

		//To Save the Master row in db
		private bool SaveMasterRow(DataRow masterRow, IDbTransaction trans, Operation currOp)
		{
			bool result = false;
			bool cbfriz = false ; 
			int newTranId = 0;		
			string sql = "";			
			var sqlParams = new IDbDataParameter[10];

			try
			{
				// cbfriz here means the CBFriz column exists and is not null, even when its value
				// is false; a missing column makes the indexer throw and leaves it false.
				if(masterRow["CBFriz"] != DBNull.Value)
					cbfriz = true ; 
			}
			catch
			{
				cbfriz = false;
			}
			sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranSave";

			sqlParams[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
			sqlParams[0].Value = Convert.ToInt32(masterRow["PoliKey"]);

			sqlParams[1] = new SqlParameter("@TranDate", SqlDbType.SmallDateTime);
			sqlParams[1].Value = masterRow["TranDate"];

			sqlParams[2] = new SqlParameter("@TranTypeId", SqlDbType.TinyInt);
			sqlParams[2].Value = Convert.ToInt32(masterRow["TranTypeId"]);

			sqlParams[3] = new SqlParameter("@Amount", SqlDbType.Decimal);
			sqlParams[3].Value = Convert.ToDouble(DBLibrary.IsNull((masterRow["Amount"]),typeof(decimal)));

			sqlParams[4] = new SqlParameter("@SwitchFee", SqlDbType.Decimal);
			sqlParams[4].Value = Convert.ToDouble(DBLibrary.IsNull((masterRow["SwitchFee"]),typeof(decimal)));

			sqlParams[5] = new SqlParameter("@Remarks", SqlDbType.VarChar, 100);
			sqlParams[5].Value = Convert.ToString(masterRow["Remarks"]);

			sqlParams[6] = new SqlParameter("@PremDepoKey", SqlDbType.Int);
			// PremDepoKey sends DBNull when empty, while Amount and SwitchFee go through
			// DBLibrary.IsNull.
			if(masterRow["PremDepoKey"] != DBNull.Value) 
				sqlParams[6].Value = Convert.ToInt32(masterRow["PremDepoKey"]);
			else
				sqlParams[6].Value = DBNull.Value;

			sqlParams[7] = new SqlParameter("@CBFriz", SqlDbType.Bit);
			if(cbfriz)
				sqlParams[7].Value = masterRow["CBFriz"];
			else
				sqlParams[7].Value = false;

			sqlParams[8] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
			sqlParams[8].Value = masterRow["ModiBy"];

			sqlParams[9] = new SqlParameter("@TranID", SqlDbType.Int);
			// The id goes in and the procedure's id comes out; it is written back into masterRow
			// so SaveUlipTranDetail can use it for the detail rows.
			sqlParams[9].Direction = ParameterDirection.InputOutput;
			sqlParams[9].Value = masterRow["TranID"];		

			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);
			
			
			newTranId = Convert.ToInt32(sqlParams[9].Value);
			masterRow["TranID"] = newTranId;

			if(cbfriz)
			{
				if(masterRow["CBFriz"] != DBNull.Value)
				{
					if(Convert.ToBoolean(masterRow["CBFriz"]))
					{
						// Only a true CBFriz triggers this freeze-status update, keyed by policy
						// and the saved id.
						sql = "EXECUTE "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranFrizStatUpdate "+Convert.ToInt32(masterRow["PoliKey"])+","+newTranId;
						
						dataLib.ExecuteNonQuery(trans, CommandType.Text, sql);
					}
				}
			}

			result = true;

			return result;		
		}

		//To Save the Transaction detail row in db

		private void SaveUlipTranDetail(DataRow masterRow, DataSet detailsDataSet, DataTable testTranTable, IDbTransaction trans, Operation CurrOp)
		{
			int fund=0;
			int polikey = Convert.ToInt32(masterRow["PoliKey"]);
			int tranId = Convert.ToInt32(masterRow["TranId"]);
			int recordExist;
			string sql; 
			DataTable FrizDate = null;
			DateTime CBFrizTranDate = DateTime.Now;
			bool CBtransDateFriz = false;

			try
			{

				// get cbfriz tran date if any for the incoming transaction . if the cb is frozen for this transaction than no need to recalculate the cb for any subsequent transaction .
		 
				sql = "EXECUTE "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranCBFrizTranDateGet "+polikey;
			    // The freeze date for the policy is read once per save; a transaction dated before
			    // it skips the closing-balance cascade for every fund.
			    FrizDate = dataLib.GetDataTable( trans , sql , CommandType.Text);

				if(FrizDate != null)
				{
					if(FrizDate.Rows.Count > 0)
					{
						CBFrizTranDate = Convert.ToDateTime(FrizDate.Rows[0]["TranDate"]);
						if(Convert.ToDateTime(masterRow["TranDate"]) < CBFrizTranDate)
							CBtransDateFriz = true; // cb transaction date forzen exist 
					}
				}

				// The loop runs over the validation table, not the caller's detail set, so each
				// row already has its computed Units, CBOnTranId and DiffUnits.
				foreach (DataRow FundRow in testTranTable.Rows)
				{
					fund = Convert.ToInt32(FundRow["FundId"]);

					// A policy key of 0 writes the detail with the caller's operation without
					// checking whether the fund's row exists.
					if(polikey == 0)
					{
						ModifyTranDetailRecord(FundRow, tranId, trans, CurrOp);
			
						//Update the cbunits in the further ids
						if(CBtransDateFriz)
						   continue;
						UpdateCBForNextRecords(FundRow, tranId, polikey, trans);
					}
					else if(polikey != 0)
					{
						// For a delete the detail rows were already removed by
						// DeleteTranDetailRecord, so only later balances are adjusted.
						if(CurrOp == Operation.Delete)
						{
							if(CBtransDateFriz)
								continue;
							// Update the CBUnits for next ids
							UpdateCBForNextRecords(FundRow, tranId,  polikey, trans);
						}
						else
						{
							// check whether the transaction for a particular fund on a transaction date is to be added or modified
							sql = "Execute "+DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spIsUlipFundPrevEdited "+tranId+", "+fund;
							// The procedure's result is cast to int; 0 means this fund has no
							// detail row for the transaction yet, so it is inserted even during a
							// modify, as when a fund is added to an existing transaction.
							recordExist = (int)dataLib.ExecuteScalar(trans, CommandType.Text, sql);
							if(recordExist == 0)
							{
								ModifyTranDetailRecord(FundRow, tranId, trans, Operation.Add);
															
							}
							else
							{
								ModifyTranDetailRecord(FundRow, tranId, trans, CurrOp);
							}

							//Update the cbunits in the further ids
							if(CBtransDateFriz)
							   continue;
							UpdateCBForNextRecords(FundRow, tranId,  polikey, trans);
						}

					}
				}
			}
			catch
			{
				throw;
			}
		}

		//Modifying the Transaction Details table
		private void ModifyTranDetailRecord(DataRow FundRow, int tranId, IDbTransaction trans, Operation CurrOp)
		{
			var sqlParams = new IDbDataParameter[6];
			var sql = "";
			double cbUnits;

			// Add inserts and Modify updates, through different procedures taking the same six
			// parameters.
			if(CurrOp == Operation.Add)
			{
				sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDetaSave";
			}
			else if(CurrOp == Operation.Modify)
			{
				sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDetaUpdate";
			}
			// The balance is rounded to four decimals and stored as a magnitude. Example:
			// -12.345678 formats as "-12.3457" and is stored as 12.3457.
			cbUnits = System.Math.Abs(Convert.ToDouble(Convert.ToDouble(FundRow["CBOnTranId"]).ToString("########0.0000")));
			sqlParams[0] = new SqlParameter("@NAV", SqlDbType.Decimal);
			sqlParams[0].Value = Convert.ToDouble(FundRow["NAV"]);

			sqlParams[1] = new SqlParameter("@Units", SqlDbType.Decimal);
			sqlParams[1].Value = Convert.ToDouble(FundRow["Units"]);

			sqlParams[2] = new SqlParameter("@CBUnits", SqlDbType.Decimal);
			sqlParams[2].Value = cbUnits;

			// The remark parameter is limited to 75 characters.
			sqlParams[3] = new SqlParameter("@Remark", SqlDbType.VarChar, 75);
			try
			{
				sqlParams[3].Value = Convert.ToString(FundRow["Remark"]);
			}
			catch
			{
				sqlParams[3].Value = "";
			}

			sqlParams[4] = new SqlParameter("@TranId", SqlDbType.Int);
			sqlParams[4].Value = tranId;

			sqlParams[5] = new SqlParameter("@FundId", SqlDbType.Int);
			sqlParams[5].Value = Convert.ToInt32(FundRow["FundId"]);
			
			// Runs inside the caller's transaction, so a later failure in the fund loop undoes
			// this write too.
			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);

		}

		//Updating the Records whose tranDate is greater than the current transaction date with the DiffUnits
		private void UpdateCBForNextRecords(DataRow FundRow, int tranId, int polikey, IDbTransaction trans)
		{
			var sqlParams = new IDbDataParameter[5];

			string sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDetailCBUpdate";

			sqlParams[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
			sqlParams[0].Value = polikey;

			sqlParams[1] = new SqlParameter("@TranDate", SqlDbType.SmallDateTime);
			sqlParams[1].Value = FundRow["TranDate"];

			sqlParams[2] = new SqlParameter("@TranId", SqlDbType.Int);
			sqlParams[2].Value = tranId;

			sqlParams[3] = new SqlParameter("@CBUnits", SqlDbType.Decimal);
			// The unit difference, not a balance, goes into @CBUnits, with the fund, policy, date
			// and id to locate the records to adjust. Example: a modify from 8 to 5 units sends
			// -3.
			sqlParams[3].Value = Convert.ToDouble(FundRow["DiffUnits"]);

			sqlParams[4] = new SqlParameter("@FundId", SqlDbType.Int);
			sqlParams[4].Value = Convert.ToInt32(FundRow["FundId"]);

			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);

		}

		// To delete the UlipDetail transaction in db
		private bool DeleteTranDetailRecord(int tranId, IDbTransaction trans)
		{
			bool deleteFlag = false;

			IDbDataParameter[] sqlParams = new IDbDataParameter[1];

			sqlParams[0] = new SqlParameter("@TranId", SqlDbType.Int);
			sqlParams[0].Value = tranId;		

			// Removes the detail rows by transaction id; HandleUlipTrasaction calls it after the
			// master row is deleted, in the same transaction.
			string sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipTranDetailDelete";

			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);
			
			deleteFlag = true;
			
			return deleteFlag;
		}
		
		//Deleting all the records whose tranId is given
		private bool DeleteFundRecord(int tranId, IDbTransaction trans)
		{
			bool deleteFlag = false;

			IDbDataParameter[] sqlParams = new IDbDataParameter[1];

			sqlParams[0] = new SqlParameter("@TranId", SqlDbType.Int);
			sqlParams[0].Value = tranId;		

			// Same single-id delete pattern as the other delete helpers, against
			// spUlipFundDetailDelete.
			string sql = DBSettings.AppDBName(dataLib.DBInUse)+"."+DBSettings.DBObjectOwner+".spUlipFundDetailDelete";

			dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, sqlParams);
			
			deleteFlag = true;
			
			return deleteFlag;
		}
		
		
	}
}
