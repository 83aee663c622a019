/*
 * Exposes insurer policy master and master-detail operations through ITransactionDAL by handing
 * each call to a new InsurerPolicy built from the dataLibrary field. DataLibrary has to be
 * assigned before any operation, because each call reads the field at that moment and passes its
 * value on. Application exceptions are rethrown as they are. Any other exception is wrapped in the
 * application exception type, with the method name added to the message and the original kept as
 * the inner exception.
 */
#region using

using System;
using System.Data;

using Bralerio.Shared.VMGold.Common;
using Bralerio.Shared.VMGold.MI.Common;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	public class InsurerPolicyMaster : ITransactionDAL
	{
		#region attributes
		/// <summary>
		/// Starts null and changes only through DataLibrary; every operation hands its current
		/// value to InsurerPolicy.
		/// </summary>
		DataLib dataLibrary=null;

		#endregion
		#region constructor
		/// <summary>
		/// Leaves dataLibrary null, so a caller must set DataLibrary before calling the other
		/// methods.
		/// </summary>
		public InsurerPolicyMaster()
		{
		}

		#endregion

		#region MasterDetails
		
		public bool SaveMasterDetails(System.Data.DataRow masterRow, System.Data.DataSet detailsDataSet)
		{
			try 
			{
                // This class keeps no InsurerPolicy between calls; each method builds its own.
                InsurerPolicy policity = new InsurerPolicy(dataLibrary);

                // The true or false result comes straight from InsurerPolicy, which gets the
                // master row and detail set as passed in.
                return policity.SaveMasterDetails(masterRow, detailsDataSet);
			}
			catch (Bralerio.AppServices.Exception.Exception appe) 
			{
				throw appe;
			}
			catch (System.Exception e) 
			{
				// The message is the full method name followed by e.Message, and e is kept as the
				// inner exception.
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.SaveMasterDetails() "+e.Message,e);
			}
		}
        public System.Data.DataRow GetMasterRow(object primaryKey)
        {
            try
            {
                    InsurerPolicy policity = new InsurerPolicy(dataLibrary);
                    // Returns whatever row InsurerPolicy finds for primaryKey, without checking it
                    // here.
                    return policity.GetMasterRow(primaryKey);
            }
            catch (Bralerio.AppServices.Exception.Exception appe)
            {
                    throw appe;
            }
            catch (System.Exception e)
            {
                    throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.GetMasterRow() " +e.Message,e);
            }
        }
		public bool DeleteMaster(object primaryKey)
		{
			try 
			{
                InsurerPolicy policity = new InsurerPolicy(dataLibrary);
                // Whether the delete succeeded is decided by InsurerPolicy; this method only
                // passes its result on.
                return policity.DeleteMaster(primaryKey);
			}
			catch (Bralerio.AppServices.Exception.Exception appe) 
			{
				throw appe;
			}
			catch (System.Exception e) 
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.DeleteMaster() "+e.Message,e);
			}
		}
		#endregion
		
		#region properties

		/// <summary>
		/// Lets the caller supply the data library that every later operation will use.
		/// </summary>
		public DataLib DataLibrary
		{
			set
			{
				dataLibrary=value;
			}
			get
			{
				return dataLibrary;
			}
		}
		#endregion

	
		#region Master

		public bool SaveMaster(System.Data.DataRow masterRow)
		{
			try
			{
                InsurerPolicy policity = new InsurerPolicy(dataLibrary);
                // Saves only the master row; the detail rows are saved through SaveMasterDetails.
                return policity.SaveMaster(masterRow);
			}
			catch (Bralerio.AppServices.Exception.Exception appe) 
			{
				throw appe;
			}
			catch (System.Exception e) 
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.SaveMaster() "+e.Message,e);
			}
		}

		public DataTable GetMasterKeyData(string sortColumn)
		{
			try 	
			{
                InsurerPolicy policity = new InsurerPolicy(dataLibrary);
                // sortColumn is passed on unchanged, so InsurerPolicy decides how it orders the
                // key data.
                return policity.GetMasterKeyData(sortColumn);
			}
			catch (Bralerio.AppServices.Exception.Exception appe)
			{
				throw appe;
			}
			catch (System.Exception e) 	
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.GetMasterKeyData() "+e.Message,e);
			}
		}

		#endregion

		#region MasterDetail
		public System.Data.DataSet GetMasterDetailData(DBParameters parameters)
		{
			try 
			{
                InsurerPolicy policity = new InsurerPolicy(dataLibrary);
                // Returns InsurerPolicy's data set for these parameters without changing it.
                return policity.GetMasterDetailData(parameters);
            }
			catch (Bralerio.AppServices.Exception.Exception appe)
			{
				throw appe;
			}
			catch (System.Exception e) 
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM exception occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicyMaster.GetMasterDetailData() "+e.Message,e);
			}
		}
		#endregion



	

	}
}
