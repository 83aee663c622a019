using System;
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.IBridge.VMGold.MI.CommonLib;
using Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLib;
using ITransactionDAL = Bralerio.AppServices.DataAccess.IDAL.VMGold.MI.ITransactionDAL;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// This class basically does not stands for a master rather a Transaction object (in the sense DEMaster).
	/// This class  used to handle the database calls and data certains business logic for the screen CommissionReceipts.
	/// this object supports for CRUD operations of CommissionReceipts with detail tables. 
	/// This class also handles methods that are specific to CommissionReceipts screen only.
	/// </summary>
	public class CommissionReceiptsMaster : ITransactionDAL
	{
		///	<summary>
		/// Variable to hold the DataLibrary
		/// </summary>
		private	DataLib dataLibrary = null;
		///	<summary>
		/// Constructor
		/// </summary>
		public CommissionReceiptsMaster()
		{
		}
		///	<summary>
		/// Property to hold value of DataLibrary to be used by the other methods
		/// </summary>
		public DataLib DataLibrary
		{
			// DataLibrary must be set before any other member is called, because each call hands
			// it to a new CommissionReceipts.
			get{return dataLibrary;}
			set{dataLibrary = value;}
		}

		/// <summary>
		/// Method to get a list of unique keys from the DEMaster tables.
		/// </summary>
		/// <param name="sortColumn">Sortcolumn to order data based on</param>
		/// <returns>DataTable containing the list of codes</returns>
		public DataTable GetMasterKeyData(string sortColumn)
		{
			try
			{
				// A new CommissionReceipts is made for each call and holds no state of its own
				// apart from the data library.
				CommissionReceipts comRecp=new CommissionReceipts(dataLibrary);
				return comRecp.GetMasterKeyData(sortColumn);	
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				// Application exceptions pass through unchanged; only other exceptions are wrapped
				// with this method's name.
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.GetMasterKeyData() "+exc.Message,exc);
			}
		}

		/// <summary>
		/// Method to get the master row against a key
		/// </summary>
		/// <param name="primaryKey">Primary key of the data row to retrive from the DEMaster table</param>
		/// <returns>DataRow containing the Master details</returns>
		public DataRow GetMasterRow( object primaryKey)
		{
			try
			{
				CommissionReceipts comRecp=new CommissionReceipts(dataLibrary);
				return comRecp.GetMasterRow(primaryKey);	
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.GetMasterRow() "+exc.Message,exc);
			}
		}
		/// <summary>
		/// This method commits changes on a masters record by deleting and commiting changes to the DBMS
		/// </summary>
		/// <param name="primaryKey">Primary key of the row to be deleted</param>
		/// <returns>Boolean flag indicating status of the database transaction</returns>
		public bool DeleteMaster( object primaryKey)
		{
			try
			{
				CommissionReceipts comRecp=new CommissionReceipts(dataLibrary);
				return comRecp.DeleteMaster(primaryKey);	
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.DeleteMaster() "+exc.Message,exc);
			}
		}
		/// <summary>
		/// This method saves the Master Row
		/// </summary>
		/// <param name="masterRow">The Master Row to be saved</param>
		/// <returns>bool on the save status</returns>
		public bool SaveMaster(DataRow masterRow)
		{
			// SaveMaster writes nothing and always returns true; the receipt is written by
			// SaveMasterDetails.
			try
			{
				//This method looks redundant but a must in this type of transaction
				return true;	
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.SaveMaster() "+exc.Message,exc);
			}
		}

		/// <summary>
		/// THis method gets all the detail rows pertaining to the master id and datasetvisitor specified in parameters
		/// </summary>
		/// <param name="parameters">Parameters to retrieve the detail data</param>
		/// <returns>Data containing the details for teh specifed master</returns>
		public DataSet GetMasterDetailData(DBParameters parameters)
		{
			try
			{
				CommissionReceipts comRecp=new CommissionReceipts(dataLibrary);
				// This returns whatever CommissionReceipts.GetMasterDetailData returns; as shown,
				// that is null.
				return comRecp.GetMasterDetailData(parameters);	
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.GetMasterDetailData() "+exc.Message,exc);
			}
		}
		/// <summary>
		/// THis method saves the master and its detail into the database.
		/// </summary>
		/// <param name="masterRow">Master row to be saved</param>
		/// <param name="detailsDataSet">DataSet containing all detail tables to be saved</param>
		/// <returns>bool flag indicating DBMS transaction status</returns>
		public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
		{
			bool retVal = false;
			try
			{
				// The uniqueness check for this transaction type runs before anything is saved; if
				// it throws, the save never starts.
				MasterValidate validateMasters = new  MasterValidate(dataLibrary);
				retVal = validateMasters.CheckUniqueValidation(masterRow,MITransaction.CommissionReceivedInsurer);
				CommissionReceipts comRecp=new CommissionReceipts(dataLibrary);
				// The return value comes from the save, not from the uniqueness check.
				return comRecp.SaveMasterDetails(masterRow,detailsDataSet);
			}
			catch(Bralerio.AppServices.Exception.Exception exc)
			{
				throw exc;
			}
			catch(System.Exception exc)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.CommissionReceiptsMaster.SaveMasterDetails() "+exc.Message,exc);
			}
		}
	}
}
