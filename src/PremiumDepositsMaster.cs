using System;
using System.Data;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.MI.Common;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI.DEMaster;
using Bralerio.Shared.VMGold.Common;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMasterExtended;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommonLib;
using Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib;
using Bralerio.AppServices.IBridge.VMGold.MI.CommonLib;
//INSERTING NAMESPACE(S) FOR INTERFACES IMPLMENTED USING THIS CLASS
using Bralerio.AppServices.DataAccess.IDAL.VMGold.DEMaster;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// ClassName : PremiumDeposits
	/// Description : This file is used for to save/modify/delete the data in to/from the database tables
	///               for a particular master table and detail tables.
	/// </summary> 
	public class PremiumDepositsMaster : ITransactionDAL
	{
		/// <summary>
		/// Starts null and is only set through DataLibrary; every method hands this field to
		/// PremiumDeposits, so it must be assigned before any call.
		/// </summary>
		private DataLib dataLibrary = null;

		#region PUBLIC METHODS

		#region CONSTRUCTORS....

		/// <summary>
		/// Constructor to declare databse class data member as null
		/// </summary>		
		public PremiumDepositsMaster()
		{
		}

		#endregion		

		#region SAVEMASTERDETAILS(DATAROW MASTERROW, DATASET DETAILSDATASET)...

		/// <summary>		
		/// For saving/deleting/modifying a Premium Deposits details along with 
		/// Master Table
		/// </summary>
		/// <param name="masterRow">DataRow which contains information about 
		/// Master table data.This data would be used to save into Master table.</param>
		/// <returns>True=in case operation succeeded 
		/// False=if operation fails
		/// </returns>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			try
			{
				// A new PremiumDeposits is built on each call, so no state is kept between calls;
				// the insert, update or delete work happens there.
				PremiumDeposits premiumDeposits = new PremiumDeposits(dataLibrary);
				return premiumDeposits.SaveMasterDetails(masterRow, detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				// Application exceptions are rethrown as they are so they are not wrapped twice;
				// "throw exp" restarts the stack trace at this line.
				throw exp;
			}
			catch(System.Exception exp)
			{
				// Any other exception is wrapped in the application's exception type, with the
				// method name and the original message in the text and the original kept as the
				// inner exception.
				throw new AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.SaveMasterDetails() " + exp.Message, exp);
			}
		}

		#endregion

		#region GETMASTERROW(OBJECT PRIMARYKEY)...

		/// <summary>
		/// This method is used for Getting data for a Master table
		/// </summary>
		/// <param name="primaryKey">This is the primary key corresponding to \
		///	the master table (Note : It will always be single column primary key)</param>
		/// <returns>DataRow which contains requested details of Premium Deposits</returns>
		public DataRow GetMasterRow(object primaryKey)
		{
			try
			{
				PremiumDeposits premiumDeposits = new PremiumDeposits(dataLibrary);
				// The key is passed on unchanged; its type and the result for a key that is not
				// found depend on PremiumDeposits.
				return premiumDeposits.GetMasterRow(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.Exception exp)
			{
				throw new AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.GetMasterRow() " + exp.Message, exp);
			}
		}

		#endregion

		#region DELETEMASTER(OBJECT PRIMARYKEY)...

		/// <summary>
		/// This method is used for deleting a record from the master table
		/// </summary>
		/// <param name="primaryKey">This is the primary key corresponding to \
		///	the master table (Note : It will always be single column primary key)</param>
		/// <returns>TRUE = If deletion is success 
		///			 FALSE= If deletion is failure </returns>
		public bool DeleteMaster(object primaryKey)
		{
			try
			{
				PremiumDeposits premiumDeposits = new PremiumDeposits(dataLibrary);
				// The true or false result comes straight from PremiumDeposits; failures that
				// throw reach the caller as exceptions, not as false.
				return premiumDeposits.DeleteMaster(primaryKey);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.Exception exp)
			{
				throw new AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.DeleteMaster() " + exp.Message, exp);
			}
		}

		#endregion

		#region PROPERTIES...

		#region DATALIBRARY(DATALIB)...

		/// <summary>
		/// Name : DataLibrary
		/// Description : For accessing specific database library
		/// </summary>
		public DataLib DataLibrary
		{
			get{ return dataLibrary; }
			// Setting this swaps the database library used by every later call on this instance,
			// and calls already in progress are not affected.
			set{ dataLibrary = value; }
		}

		//SINCE DATALIB IS DB SERVER INDEPENDENT
		//BASED UPON DB YOU ARE USING WHILE INITUATING THE CLASS 
		//CONCERN INSTANCE OF DATALIB WOULD BE SET
		
		#endregion

		#endregion

		#region SAVEMASTER(DATAROW MASTERROW)...

		/// <summary>
		/// This method is used for saving/deleting/modifying a Premium Deposits details.
		/// </summary>
		/// <param name="masterRow">DataRow which contains information about the 
		/// row to be processed.</param>
		/// <returns>True=in case operation succeeded 
		/// False=if operation fails </returns>
		public bool SaveMaster(DataRow masterRow)
		{
			try
			{				
				// This always returns true and the master row is never touched; SaveMasterDetails
				// is the method that passes a row on to PremiumDeposits.
				return true;
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.Exception exp)
			{
				throw new AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.SaveMaster() " + exp.Message, exp);
			}
		}


		#endregion

		#region GETMASTERKEYDATA(STRING SORTCOLUMN)...

		/// <summary>
		/// This method is used for Getting datatable corresponding to the SortColumn
		/// and having two contents one is the SortColumn values and the other for KE
		/// which goes as reference in the whole system
		/// </summary>
		/// <param name="sortColumn">This is column to be sorted while fetching the data
		///	from the master table</param>
		/// <returns>DataTable which contains requested details.</returns>
		public DataTable GetMasterKeyData(string sortColumn)
		{
			try
			{
				PremiumDeposits premiumDeposits = new PremiumDeposits(dataLibrary);
				// The sort column is passed through unchanged, and the rows that come back hold
				// the sort column values with the key used elsewhere in the system.
				return premiumDeposits.GetMasterKeyData(sortColumn);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.Exception exp)
			{
				throw new AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.GetMasterKeyData() " + exp.Message, exp);
			}
		}

		#endregion

		#region GETMASTERDETAILDATA(DBPARAMETERS PARAMETERS)...

		/// <summary>
		/// This method would get the Premium Deposits details along with details
		/// </summary>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				PremiumDeposits premiumDeposits = new PremiumDeposits(dataLibrary);
				// The parameters go straight to PremiumDeposits, and the master row and its detail
				// rows come back together in one DataSet.
				return premiumDeposits.GetMasterDetailData(parameters);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.Exception exp)
			{
				throw new AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.PremiumDepositsMaster.GetMasterDetailData() " + exp.Message, exp);
			}
		}

		#endregion

		#endregion
	}
}
