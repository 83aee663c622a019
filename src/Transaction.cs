using System;
using System.Data;
using System.Text;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.CommonLibrary;
using Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib;
using Bralerio.AppServices.IBridge.VMGold.MI.CommonLib;
using Bralerio.Shared.VMGold.MI.Common;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI.DEMaster;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMasterExtended;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMaster;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.Transaction;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommonLib;
using Bralerio.Shared.VMGold.Common;
namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	///  This class contains validation methods of the master class for internal use.
	/// </summary>
	public class MasterValidate
	{		
		private DataLib datalibrary = null;

		public MasterValidate()
		{}

		/// <summary>
		/// This constructor supplies the DataLib that the count query runs on. An instance built
		/// with the public parameterless constructor has no DataLib, and any query it reaches
		/// fails.
		/// </summary>
		internal MasterValidate(DataLib datalib)
		{
			datalibrary = datalib;
		}
		
		#region Unique Validation Methods
		
		// -------------------------------------------------------
		/// <summary>
		/// This method checks whether the record values are Unique or not for the values of Fields marked for Unique Validation .
		/// </summary>
		/// <param name="masterRow">The master row that is to be saved</param>
		/// <param name="transaction">The Transaction that is invoked for saving</param>
		/// <returns>True indicating whether the record passed Unique Validation checks or not.</returns>
		/// <exception cref="Bralerio.AppServices.Exception.Exception"> thrown when master row is null or any Business Exception / SQLException/Internal / System Exception occurs</exception>
		internal bool CheckUniqueValidation(DataRow masterRow, MITransaction transaction)
		{
			StringBuilder strSQL = new StringBuilder();
			int returnValue = 0;
            IDbDataParameter[] prams = new IDbDataParameter[4];
			ErrorCollection Errors = new ErrorCollection();

			try
			{
				
				// Only CommissionReceivedInsurer has a uniqueness rule. Any other transaction adds no
				// errors and falls through to return true.
				switch(transaction)
				{
                    case MITransaction.CommissionReceivedInsurer:
                        returnValue = CommReceivedCheckUnique(masterRow);
                        if (returnValue > 0) Errors.Add(new Error(ErrorTypes.Bralerio, SeverityTypes.Important, 0, "Duplicate", "Cannot save record. Commission already received."));	
                        break;					
				}

				// All collected errors are raised together as one exception. Only errors of type
				// Bralerio block the save, so errors of other types would be ignored here.
				if(Errors.Filter(ErrorTypes.Bralerio).Count>0) throw new Bralerio.AppServices.Exception.Exception(Errors);

				return true;

			}
			catch(Bralerio.AppServices.Exception.Exception UXexception)
			{
				// This catch comes before the general one so that the duplicate error built above
				// reaches the caller as it is. Without it, the System.Exception catch would wrap
				// it in a "SYSTEM EXCEPTION" message.
				throw UXexception;
			}
			catch (SqlException SqlExp)
			{
				// SQL failures from the count query are wrapped with the method name so the caller
				// always receives the application exception type.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MasterValidate.CheckUniqueValidation() " + SqlExp.Message , SqlExp);
			}
			catch(System.Exception e)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MasterValidate.CheckUniqueValidation() " + e.Message , e);
			}
			finally
			{
				// strSQL is never used to build a query in this method. Clearing it has no effect
				// on the result.
				strSQL = null;
			}
		}
		
        
        /// <summary>
        /// Returns how many open commission receipts already exist for the row's ReceivableID, not
        /// counting the row itself. A result of 0 means the save may go ahead.
        /// </summary>
        private int CommReceivedCheckUnique(DataRow masterRow)
        {
            try
            {
                string SQLText = "";
                int returnValue = 0;
                int transID = 0;

                // A ReceivableID that is DBNull or 0 skips the query and returns 0, so such rows
                // always pass the uniqueness check.
                if (masterRow["ReceivableID"] != System.DBNull.Value && Convert.ToInt32(masterRow["ReceivableID"]) != 0)
                {
                    transID = Convert.ToInt32(masterRow["ReceivableID"]);
                    // Only receipts whose CommRecoID IS NULL are counted. Receipts that already
                    // have a CommRecoID do not block a new receipt for the same receivable.
                    SQLText = "Select COUNT(ReceivableID) From " + DBSettings.AppDBName(datalibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived Where ReceivableID = " + transID + " AND CommRecoID IS NULL";

                    // When ReceivedID is present, the row is an existing receipt being saved
                    // again, so it is left out of the count. For example, if receivable 15 has one
                    // open receipt with ReceivedID 7, re-saving ReceivedID 7 counts 0 and passes.
                    // A new row with DBNull ReceivedID counts 1 and is rejected as a duplicate.
                    if (masterRow["ReceivedID"] != System.DBNull.Value)
                    {
                        SQLText = SQLText + " And ReceivedID <> " + Convert.ToInt32(masterRow["ReceivedID"]);
                    }
                }
                else
                    return 0;

                // COUNT returns an int in SQL Server, so the scalar unboxes directly to int.
                returnValue = (int)datalibrary.ExecuteScalar(CommandType.Text, SQLText);

                return returnValue;
            }
            catch (SqlException SqlEXCP)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MasterValidate.CommReceivedCheckUnique() " + SqlEXCP.Message, SqlEXCP);
            }
            catch (System.Exception e)
            {
                // Any non-SQL failure is also wrapped, for example a ReceivableID that cannot be
                // converted to Int32, or datalibrary being null.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MasterValidate.CommReceivedCheckUnique() " + e.Message, e);
            }
        }

		#endregion
		
	}
	/// <summary>
	/// This DAL is used for UlipAdjustment Transactions.
	/// </summary>
	public class InsurerUlipAdjustmentMaster : Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.ITransactionDAL
	{
		/// <summary>
		/// This must be set through DataLibrary before any method is called. Every method hands it
		/// to a new InsurerUlip.
		/// </summary>
		private DataLib dataLibrary = null;

		#region  Construction & Destruction

		
		public InsurerUlipAdjustmentMaster()
		{}

		#endregion
		
		#region "ITransactionDAL Methods"

		#region "changes for Save with Details " Methods
		/// <summary>
		/// Saves the InsurerUlipAdjustmentMaster information passed onto the method.
		/// </summary>
		/// <param name="masterRow">A DataRow containing the InsurerUlipAdjustmentMaster information.</param>
		/// <param name="detailsDataSet">A DataSet containing the InsurerUlipAdjustmentMaster details.</param>
		///<returns>A boolean indicating whether the data was saved or not.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while saving the InsurerUlipAdjustmentMaster</exception>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			try
			{
				// All four ULIP master classes delegate to the same InsurerUlip. The adjustment,
				// switching, top-up and withdrawal classes do not pass anything different to it.
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.SaveMasterDetails(masterRow,detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				// Only the application exception type is caught and rethrown unchanged. Any other
				// exception from InsurerUlip propagates to the caller unwrapped.
				throw UXexp;
			}
		}

		///<summary>
		/// Returns a specific InsurerUlipAdjustmentMaster data
		///</summary>
		///<param name="primaryKey">a primary key object representing the master row that is to be returned</param>
		///<returns>a DataRow containing the master row values.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while retireving the InsurerUlipAdjustmentMaster row</exception>
		public DataRow GetMasterRow(object primaryKey)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.GetMasterRow(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}		

		///<summary>
		/// Deletes a specific instance of InsurerUlipAdjustmentMaster 
		///</summary>
		///<param name="tranId">a primary key object representing the master row that is to be deleted</param>
		///<returns>a boolean indicating whether the deletion was successful or not</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while delete the InsurerUlipAdjustmentMaster</exception>
		public bool DeleteMaster(object tranId)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.DeleteMaster(tranId);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		/// <summary>
		/// Allows the InsurerUlipAdjustmentMaster object to talk with the DataBase layer
		/// </summary>
		public Bralerio.Shared.DataAccess.DataLib DataLibrary
		{
			// The getter and setter share one field. Changing it affects every later call on this
			// instance.
			get{return dataLibrary;}
			set{dataLibrary = value;}
		}

		#endregion
		

		#endregion
		
		#region "Business Methods"
		/// <summary>
		/// Saves the InsurerUlipAdjustmentMaster row passed onto the method.
		/// </summary>
		/// <returns>A boolean indicating whether the data was saved or not.</returns>
		public bool SaveMaster(DataRow masterRow)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.SaveMaster(masterRow);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}


		/// <summary>
		/// Method to get the InsurerUlipAdjustmentMaster Key Column from the System
		/// </summary>
		/// <returns>DataTable containing the InsurerUlipAdjustmentMaster</returns>
		public System.Data.DataTable GetMasterKeyData(string orderByColumn)
		{
			System.Data.DataTable dataTable = null;

			try
			{
				// A blank or whitespace-only orderByColumn sends no argument to the procedure.
				// Otherwise the value is wrapped in single quotes with embedded quotes doubled, so
				// it arrives as one string literal; for example, Name'X becomes 'Name''X'. The
				// trimmed value is used only for the blank test, and the untrimmed value is what
				// is sent. A null orderByColumn throws at Trim before the try can wrap it.
				string strOrderByColumn = orderByColumn.Trim() != "" ? "'" + orderByColumn.Replace("'", "''") + "'" : "";
				dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipAdjustmentGetKeyRows" + strOrderByColumn);									
			}
			catch(SqlException sqlEx)
			{
				// Only SqlException is wrapped here. Other exceptions from GetDataTable reach the
				// caller as they are.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlipAdjustmentMaster.GetMasterKeyData() " + sqlEx.Message , sqlEx );
			}

			// This is whatever GetDataTable returned, because a SQL failure throws instead of
			// returning.
			return dataTable;
		}

		/// <summary>
		/// Gets the details of the Master.
		/// </summary>
		/// <param name="parameters">Search criteria to be applied while fetching the data.</param>
		/// <returns>DataSet containing various tables with their data.</returns>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				// Search criteria pass straight through. The shape of the returned DataSet is
				// decided by InsurerUlip.
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.GetMasterDetailData(parameters);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}
		#endregion
	}

	/// <summary>
	/// This DAL is used for UlipSwitching Transactions.
	/// </summary>
	public class InsurerUlipSwitchingMaster : Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.ITransactionDAL
	{
		private DataLib dataLibrary = null;

		#region  Construction & Destruction

		
		public InsurerUlipSwitchingMaster()
		{}

		#endregion
		
		#region "ITransactionDAL Methods"

		#region "changes for Save with Details " Methods
		/// <summary>
		/// Saves the InsurerUlipSwitchingMaster information passed onto the method.
		/// </summary>
		/// <param name="masterRow">A DataRow containing the InsurerUlipSwitchingMaster information.</param>
		/// <param name="detailsDataSet">A DataSet containing the InsurerUlipSwitchingMaster details.</param>
		///<returns>A boolean indicating whether the data was saved or not.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while saving the InsurerUlipSwitchingMaster</exception>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			try
			{
				// Switching saves go through the same InsurerUlip path as the other ULIP
				// transactions.
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.SaveMasterDetails(masterRow,detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		///<summary>
		/// Returns a specific InsurerUlipSwitchingMaster data
		///</summary>
		///<param name="primaryKey">a primary key object representing the master row that is to be returned</param>
		///<returns>a DataRow containing the master row values.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while retireving the InsurerUlipSwitchingMaster row</exception>
		public DataRow GetMasterRow(object primaryKey)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.GetMasterRow(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}		

		///<summary>
		/// Deletes a specific instance of InsurerUlipSwitchingMaster 
		///</summary>
		///<param name="tranId">a primary key object representing the master row that is to be deleted</param>
		///<returns>a boolean indicating whether the deletion was successful or not</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while delete the InsurerUlipSwitchingMaster</exception>
		public bool DeleteMaster(object tranId)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
                return transactionManagementActivity.DeleteMaster(tranId);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}


        /// <summary>
		/// Allows the InsurerUlipSwitchingMaster object to talk with the DataBase layer
		/// </summary>
		public Bralerio.Shared.DataAccess.DataLib DataLibrary
		{
			get{return dataLibrary;}
			set{dataLibrary = value;}
		}

		#endregion
		

		#endregion
		
		#region "Business Methods"
		/// <summary>
		/// Saves the InsurerUlipSwitchingMaster row passed onto the method.
		/// </summary>
		/// <returns>A boolean indicating whether the data was saved or not.</returns>
		public bool SaveMaster(DataRow masterRow)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.SaveMaster(masterRow);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}


		/// <summary>
		/// Method to get the InsurerUlipSwitchingMaster Key Column from the System
		/// </summary>
		/// <returns>DataTable containing the InsurerUlipSwitchingMaster</returns>
		public System.Data.DataTable GetMasterKeyData(string orderByColumn)
		{
			System.Data.DataTable dataTable = null;

			try
			{
				// Same quoting rule as the adjustment class: blank means no argument, otherwise a
				// quoted literal with doubled single quotes. A null orderByColumn throws before
				// the try.
				string strOrderByColumn = orderByColumn.Trim() != "" ? "'" + orderByColumn.Replace("'", "''") + "'" : "";
				// The procedure name here is followed by a space before the argument.
				dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipSwitchingGetKeyRows " + strOrderByColumn);									
			}
			catch(SqlException sqlEx)
			{
				// Only SqlException is wrapped, and other exceptions propagate unchanged.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlipSwitchingMaster.GetMasterKeyData() " + sqlEx.Message , sqlEx );
			}

			return dataTable;
		}

		/// <summary>
		/// Gets the details of the Master.
		/// </summary>
		/// <param name="parameters">Search criteria to be applied while fetching the data.</param>
		/// <returns>DataSet containing various tables with their data.</returns>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.GetMasterDetailData(parameters);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}
		#endregion
	}

	/// <summary>
	/// This DAL is used for UlipTopUp Transactions.
	/// </summary>
	public class InsurerUlipTopUpMaster : Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.ITransactionDAL
	{
		/// <summary>
		/// This must be set through DataLibrary before any call. Each method creates its own
		/// InsurerUlip from it.
		/// </summary>
		private DataLib dataLibrary = null;

		#region  Construction & Destruction

		
		public InsurerUlipTopUpMaster()
		{}

		#endregion
		
		#region "ITransactionDAL Methods"

		#region "changes for Save with Details " Methods
		/// <summary>
		/// Saves the InsurerUlipTopUpMaster information passed onto the method.
		/// </summary>
		/// <param name="masterRow">A DataRow containing the InsurerUlipTopUpMaster information.</param>
		/// <param name="detailsDataSet">A DataSet containing the InsurerUlipTopUpMaster details.</param>
		///<returns>A boolean indicating whether the data was saved or not.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while saving the InsurerUlipTopUpMaster</exception>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			try
			{
				// Top-up saves share the InsurerUlip path used by the other ULIP classes.
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
                return transactionManagementActivity.SaveMasterDetails(masterRow, detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		///<summary>
		/// Returns a specific InsurerUlipTopUpMaster data
		///</summary>
		///<param name="primaryKey">a primary key object representing the master row that is to be returned</param>
		///<returns>a DataRow containing the master row values.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while retireving the InsurerUlipTopUpMaster row</exception>
		public DataRow GetMasterRow(object primaryKey)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.GetMasterRow(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}		

		///<summary>
		/// Deletes a specific instance of InsurerUlipTopUpMaster 
		///</summary>
		///<param name="tranId">a primary key object representing the master row that is to be deleted</param>
		///<returns>a boolean indicating whether the deletion was successful or not</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while delete the InsurerUlipTopUpMaster</exception>
		public bool DeleteMaster(object tranId)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.DeleteMaster(tranId);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		/// <summary>
		/// Allows the InsurerUlipTopUpMaster object to talk with the DataBase layer
		/// </summary>
		public Bralerio.Shared.DataAccess.DataLib DataLibrary
		{
			get{return dataLibrary;}
			set{dataLibrary = value;}
		}

		#endregion
		

		#endregion
		
		#region "Business Methods"
		/// <summary>
		/// Saves the InsurerUlipTopUpMaster row passed onto the method.
		/// </summary>
		/// <returns>A boolean indicating whether the data was saved or not.</returns>
		public bool SaveMaster(DataRow masterRow)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.SaveMaster(masterRow);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}


		/// <summary>
		/// Method to get the InsurerUlipTopUpMaster Key Column from the System
		/// </summary>
		/// <returns>DataTable containing the InsurerUlipTopUpMaster</returns>
		public System.Data.DataTable GetMasterKeyData(string orderByColumn)
		{
			System.Data.DataTable dataTable = null;

			try
			{
				// Blank or whitespace means no argument. Otherwise the value is sent as one quoted
				// literal with doubled single quotes. A null orderByColumn throws before the try.
				string strOrderByColumn = orderByColumn.Trim() != "" ? "'" + orderByColumn.Replace("'", "''") + "'" : "";
				dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipTopUpGetKeyRows" + strOrderByColumn);									
			}
			catch(SqlException sqlEx)
			{
				// Only SqlException is wrapped, and other exceptions propagate unchanged.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlipTopUpMaster.GetMasterKeyData() " + sqlEx.Message , sqlEx );
			}

			return dataTable;
		}

		/// <summary>
		/// Gets the details of the Master.
		/// </summary>
		/// <param name="parameters">Search criteria to be applied while fetching the data.</param>
		/// <returns>DataSet containing various tables with their data.</returns>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.GetMasterDetailData(parameters);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}
		#endregion
	}

	/// <summary>
	/// This DAL is used for UlipWithdrawal Transactions.
	/// </summary>
	public class InsurerUlipWithdrawalMaster : Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.ITransactionDAL
	{
		/// <summary>
		/// This must be set through DataLibrary before any call. Each method creates its own
		/// InsurerUlip from it.
		/// </summary>
		private DataLib dataLibrary = null;

		#region  Construction & Destruction

		
		public InsurerUlipWithdrawalMaster()
		{}

		#endregion
		
		#region "ITransactionDAL Methods"

		#region "changes for Save with Details " Methods
		/// <summary>
		/// Saves the InsurerUlipWithdrawalMaster information passed onto the method.
		/// </summary>
		/// <param name="masterRow">A DataRow containing the InsurerUlipWithdrawalMaster information.</param>
		/// <param name="detailsDataSet">A DataSet containing the InsurerUlipWithdrawalMaster details.</param>
		///<returns>A boolean indicating whether the data was saved or not.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while saving the InsurerUlipWithdrawalMaster</exception>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			try
			{
				// Withdrawal saves share the InsurerUlip path used by the other ULIP classes.
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.SaveMasterDetails(masterRow,detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		///<summary>
		/// Returns a specific InsurerUlipWithdrawalMaster data
		///</summary>
		///<param name="primaryKey">a primary key object representing the master row that is to be returned</param>
		///<returns>a DataRow containing the master row values.</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while retireving the InsurerUlipWithdrawalMaster row</exception>
		public DataRow GetMasterRow(object primaryKey)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.GetMasterRow(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}		

		///<summary>
		/// Deletes a specific instance of InsurerUlipWithdrawalMaster 
		///</summary>
		///<param name="tranId">a primary key object representing the master row that is to be deleted</param>
		///<returns>a boolean indicating whether the deletion was successful or not</returns>
		///<exception cref="Bralerio.AppServices.Exception.Exception">thrown if any problem occurs while delete the InsurerUlipWithdrawalMaster</exception>
		public bool DeleteMaster(object tranId)
		{
			try
			{
				InsurerUlip transactionManagementActivity = new InsurerUlip(dataLibrary);
				return transactionManagementActivity.DeleteMaster(tranId);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}

		/// <summary>
		/// Allows the InsurerUlipWithdrawalMaster object to talk with the DataBase layer
		/// </summary>
		public Bralerio.Shared.DataAccess.DataLib DataLibrary
		{
			get{return dataLibrary;}
			set{dataLibrary = value;}
		}

		#endregion
		

		#endregion
		
		#region "Business Methods"
		/// <summary>
		/// Saves the InsurerUlipWithdrawalMaster row passed onto the method.
		/// </summary>
		/// <returns>A boolean indicating whether the data was saved or not.</returns>
		public bool SaveMaster(DataRow masterRow)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.SaveMaster(masterRow);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}


		/// <summary>
		/// Method to get the InsurerUlipWithdrawalMaster Key Column from the System
		/// </summary>
		/// <returns>DataTable containing the InsurerUlipWithdrawalMaster</returns>
		public System.Data.DataTable GetMasterKeyData(string orderByColumn)
		{
			System.Data.DataTable dataTable = null;

			try
			{
				// Blank or whitespace means no argument. Otherwise the value is sent as one quoted
				// literal with doubled single quotes. A null orderByColumn throws before the try.
				string strOrderByColumn = orderByColumn.Trim() != "" ? "'" + orderByColumn.Replace("'", "''") + "'" : "";
				dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipWithdrawalGetKeyRows" + strOrderByColumn);									
			}
			catch(SqlException sqlEx)
			{
				// Only SqlException is wrapped, and other exceptions propagate unchanged.
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerUlipWithdrawalMaster.GetMasterKeyData() " + sqlEx.Message , sqlEx );
			}

			return dataTable;
		}

		/// <summary>
		/// Gets the details of the Master.
		/// </summary>
		/// <param name="parameters">Search criteria to be applied while fetching the data.</param>
		/// <returns>DataSet containing various tables with their data.</returns>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				InsurerUlip insurerUlip = new InsurerUlip(dataLibrary);
				return insurerUlip.GetMasterDetailData(parameters);
			}
			catch(Bralerio.AppServices.Exception.Exception UXexp)
			{
				throw UXexp;
			}
		}
		#endregion
	}
}
