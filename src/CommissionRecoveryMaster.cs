namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI {
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;

/// <summary>
///   Provides functions to retreive commision recovery details [topic tree: Method Details --> Commision --> Commision recovery details]
///   and to save details of the commision recovery topic. Implements ITransactionDAL; 
///	  function functionality englobed from class CommissionRecovery. 
/// </summary>
public class CommissionRecoveryMaster : ITransactionDAL
{
	private	 DataLib	dataLibrary	=	null;

	public CommissionRecoveryMaster()
	{
	}

	
	/// <summary>
	/// This must be set before any call, because every method passes it to CommissionRecovery,
	/// which uses it for the connection and database name.
	/// </summary>
	public DataLib DataLibrary
	{
		get{ return dataLibrary;}
		set{ dataLibrary = value;} 
	}
		
	#region ITransactionDAL Members

	/// <summary>
	/// This function retreives the commission recovery key rows from the database.
	/// </summary>
	/// <param name="sortColumn">Name of the column to sort by; may be empty.</param>
	/// <returns> Returns a datatable with the key rows. </returns>
	public System.Data.DataTable GetMasterKeyData(string sortColumn)
	{
		CommissionRecovery commissionRecovery = new CommissionRecovery(dataLibrary); 
		return commissionRecovery.GetMasterKeyData( sortColumn);
	}


	/// <summary>
	///	 This function returns the commission recovery row corresponding to the specified key.
	/// </summary>		
	/// <param name="primaryKey">Primary Key Value for any given instance.</param>
	/// <returns> Datarow containing all data corresponding to the key, or a new empty row.</returns>
	public DataRow GetMasterRow(object primaryKey)
	{
		CommissionRecovery commissionRecovery = new CommissionRecovery(dataLibrary); 
		return commissionRecovery.GetMasterRow(primaryKey);
	}

	/// <summary>
	/// This function saves commission recovery details to database [UXCommReceived table,UXPremDepo table].
	/// </summary>
	/// <param name="masterRow">DataRow containing master information.</param>
	/// <param name="detailsDataSet">DataSet containing commission details information.</param>
	/// <returns> Returns true if save is successful.</returns>
	public bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
	{
		CommissionRecovery commissionRecovery = new CommissionRecovery(dataLibrary); 
		return commissionRecovery.SaveMasterDetails(masterRow,detailsDataSet);
	}

	/// <summary>
	///	 This function clears the commission recovery for the specified ReceivedID
	///	in [UXCommReceived table,UXPremDepo table,UXCommReceivable table].
	/// </summary>		
	/// <param name="primaryKey">Primary Key Value for any given instance.</param>
	/// <returns> Returns true if delete is successful.</returns>
	public bool DeleteMaster(object primaryKey)
	{
		CommissionRecovery commissionRecovery = new CommissionRecovery(dataLibrary); 
		return commissionRecovery.DeleteMaster(primaryKey);
	}
	#endregion

	#region IDALTransactionDAL Members

	/// <summary>
	///	 DOES NOTHING !!!
	/// </summary>		
	public bool SaveMaster(DataRow masterRow)
	{
		return false;
	}

	/// <summary>
	///	 DOES NOTHING !!!
	/// </summary>		
	public DataSet GetMasterDetailData(Bralerio.Shared.DBParameters parameters)
	{
		return null;
	}
	#endregion
}
}
