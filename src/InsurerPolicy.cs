/*
 * Reads and saves insurance policy records in SQL Server through an injected data library. Every
 * stored procedure and table it uses is qualified with the configured database name and object
 * owner. The read side returns a key list, one master row, or a DataSet of seven named detail
 * tables, and the save side looks those tables up by the same names. SaveMasterDetails validates
 * the master row, saves it to obtain the policy key, then rewrites each detail set under that key
 * in one transaction, mostly by deleting stored rows and writing the current ones. After the
 * commit it may build a premium deposit from the schedule and pass it to PremiumDeposits.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    /// <summary>
    /// Keeps no state besides the data library, so each call builds its own queries, parameters and
    /// tables and nothing carries over between calls.
    /// </summary>
    internal class InsurerPolicy
    {
        /// <summary>
        /// Supplies connections, transactions and query execution for the whole class; its DBInUse
        /// value picks the database name that prefixes each object name.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib datalibrary = null;

        // Constructor will inject the datalibrary objects
        internal InsurerPolicy(Bralerio.Shared.DataAccess.DataLib datalib)
        {
            // The library is stored as given with no null check; a null one surfaces as a
            // NullReferenceException at the first query a method runs.
            this.datalibrary = datalib;
        }

        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable masterKey = null;
            // The column name is wrapped in square brackets and single quotes, with embedded
            // quotes doubled, so it reaches the procedure as one string literal: "PoliNumb"
            // becomes '[PoliNumb]'. A blank or whitespace-only name sends the empty literal ''. A
            // null orderByColumn throws on Trim, and because this line sits before the try, that
            // exception is not wrapped.
            string strQuery = orderByColumn.Trim() != string.Empty ? "'[" + orderByColumn.Replace("'", "''") + "]'" : "''";

            try
            {
                // The procedure receives the quoted column literal as its only argument, and its
                // result set is returned unchanged.
                masterKey = this.datalibrary.GetDataTable("EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyGetKeyRows " + strQuery);
            }
            catch (SqlException ex)
            {
                // SQL errors become the application exception, with the method path and the SQL
                // message in its text and the SqlException kept as the inner exception for callers
                // that inspect it.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterKeyData() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                // Any other failure is wrapped the same way; because the SqlException handler
                // comes first, SQL errors never reach this one.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterKeyData() " + ex.Message, ex);
            }

            return masterKey;
        }

        /// <summary>
        /// Fetches one policy's master row by key; a key with no stored policy yields a blank row
        /// instead of null.
        /// </summary>
        internal DataRow GetMasterRow(object poliKey)
        {
            DataTable masterData = null;
            DataRow returnRow = null;

            try
            {
                // Convert.ToInt32 turns a null key into 0 and throws FormatException for
                // non-numeric text, which the second handler wraps; the integer is appended to the
                // text batch after the procedure name.
                masterData = this.datalibrary.GetDataTable("EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyGetRow  " + Convert.ToInt32(poliKey));

                // With at least one result row, the first is returned and any others are ignored.
                // With none, NewRow gives a detached row shaped like the result columns, with
                // every field at its column default, so callers can still read and set each
                // column; the row is not added to the table, so Rows.Count stays 0.
                returnRow = (masterData.Rows.Count >= 1) ? masterData.Rows[0] : masterData.NewRow();
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterRow() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterRow() " + ex.Message, ex);
            }

            return returnRow;
        }

        /// <summary>
        /// Loads the detail tables of one policy into a single DataSet, one procedure call per
        /// table, in a fixed order and outside any transaction. The names given to GetDataTable are
        /// the ones SaveMasterDetails and SavePolicyPremiumDeposit look up, so renaming one breaks
        /// the save path. ULIPFundStatus, which SaveMasterDetails also reads, is not loaded here; a
        /// caller has to add it before a ULIP transaction can be saved.
        /// </summary>
        internal DataSet GetMasterDetailData(Bralerio.Shared.DBParameters parameters)
        {
            DataSet returnDataSet = new DataSet();
            DataTable table = new DataTable();

            string queryString = "";
            int policyKey = 0;
            int productId = 0;
            try
            {
                // Only parameters named PoliKey and ProdID are read, matched case-sensitively by
                // the switch. Others are ignored, a repeated name keeps its last value, and a
                // missing one leaves 0, which is then passed to the procedures. A null Value
                // throws on ToString and is wrapped by the second handler.
                foreach (Bralerio.Shared.DBParameter dbParam in parameters)
                {
                    switch (dbParam.Name)
                    {
                        case "PoliKey":
                            policyKey = Convert.ToInt32(dbParam.Value.ToString());
                            break;
                        case "ProdID":
                            productId = Convert.ToInt32(dbParam.Value.ToString());
                            break;
                    }
                }

                // Rider Details
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyRiderDataGet " + policyKey + "," + productId;
                // The rider query also takes the product id, as a second argument: key 12 and
                // product 5 give a batch ending in "spPolicyRiderDataGet 12,5".
                table = this.datalibrary.GetDataTable(queryString, "RiderDetails");
                returnDataSet.Tables.Add(table);

                // CashFlow Details
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyCashFlowDataGet " + policyKey;
                table = this.datalibrary.GetDataTable(queryString, "CashFlowDetails");
                returnDataSet.Tables.Add(table);

                // Annuity Details
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAnnuDataGet " + policyKey;
                table = this.datalibrary.GetDataTable(queryString, "AnnuityDetails");
                returnDataSet.Tables.Add(table);

                // ECSDetails 
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyECSDetaGet " + policyKey;
                table = this.datalibrary.GetDataTable(queryString, "ECSDetails");
                returnDataSet.Tables.Add(table);

                // Additional Information
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAddiInfoGet " + policyKey;
                table = this.datalibrary.GetDataTable(queryString, "AdditionalInfo");
                returnDataSet.Tables.Add(table);

                //PolicyAvailableUlipFunds 
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyFundAllocationGet " + policyKey;
                // This table is what SaveULIPFundAllocation later rewrites for the policy, keeping
                // only funds with a positive Allocation.
                table = datalibrary.GetDataTable(queryString, "PolicyAvailableUlipFunds");
                returnDataSet.Tables.Add(table);

                //Policy's Auto Premium Deposits Calculation Details
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPremiumScheduleGet "  + policyKey;
                // PremiumScheduleData is saved back by SavePolicyPremiumSchedule and also supplies
                // due dates and premiums to SavePolicyPremiumDeposit. Its column names, some
                // containing spaces, must match what those methods read.
                table = this.datalibrary.GetDataTable(queryString, "PremiumScheduleData");
                returnDataSet.Tables.Add(table);
            }
            catch (SqlException ex)
            {
                // A failure in any one query discards the whole DataSet, so callers never receive
                // a partly filled set.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterDetailData() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetMasterDetailData() " + ex.Message, ex);
            }

            return returnDataSet;
        }

        /// <summary>
        /// Deletes a policy by key with a single procedure call and no transaction. It returns true
        /// whenever the call returns without throwing, and errors are thrown rather than reported
        /// as false. The affected-row count is not examined, so a key with no stored policy still
        /// yields true.
        /// </summary>
        internal bool DeleteMaster(object policyKey)
        {
            bool returnValue = false;
            string queryString = "";

            try
            {
                // A null key becomes 0 through Convert.ToInt32, so the procedure is then called
                // with key 0.
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyDelete  " + Convert.ToInt32(policyKey);
                this.datalibrary.ExecuteNonQuery(CommandType.Text, queryString);

                returnValue = true;
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.DeleteMaster() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.DeleteMaster() " + ex.Message, ex);
            }

            return returnValue;
        }

        internal bool SaveMaster(DataRow catagory)
        {
            StringBuilder queryString = new StringBuilder();
            bool returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// Saves a policy and all its details, returning true or throwing. Validation comes first,
        /// so nothing is written for a rejected record. The master save follows, because every
        /// detail table is written under the key it returns, and for a new policy that key exists
        /// only after that call. The detail rewrites and the commit come next. The premium deposit
        /// work runs last, and its recount reads the stored schedule outside the transaction.
        /// </summary>
        internal bool SaveMasterDetails(DataRow masterRow, DataSet detailsDataSet)
        {
            Bralerio.AppServices.Exception.ErrorCollection bralerioErrorCol = null;
            StringBuilder queryString = new StringBuilder();
            System.Data.IDbTransaction dbTranaction = null;
            System.Data.IDbConnection dbConnection = null;
            bool isInsert = false;
            bool returnValue = false;
            int polikey = 0;
            DataTable annuityDeta;
            DataTable masterRiderData;
            DataTable cashFlowDeta;
            DataTable ecsDetails;
            DataTable ulipTransaction;
            DataTable additionalInfo;
            DataTable policyPremiumSchedule;
            DataTable fundAllocationDetail;

            try
            {
                // Tables are found by name, and a missing name gives null. CashFlowDetails,
                // AnnuityDetails, RiderDetails and AdditionalInfo are used below without null
                // checks, so they must exist, and ECSDetails must exist when IsECS is true.
                // PremiumScheduleData, ULIPFundStatus and PolicyAvailableUlipFunds are optional
                // and are skipped when absent.
                cashFlowDeta = detailsDataSet.Tables["CashFlowDetails"];
                annuityDeta = detailsDataSet.Tables["AnnuityDetails"];
                masterRiderData = detailsDataSet.Tables["RiderDetails"];
                ecsDetails = detailsDataSet.Tables["ECSDetails"];
                ulipTransaction = detailsDataSet.Tables["ULIPFundStatus"];
                additionalInfo = detailsDataSet.Tables["AdditionalInfo"];
                policyPremiumSchedule = detailsDataSet.Tables["PremiumScheduleData"];
                fundAllocationDetail = detailsDataSet.Tables["PolicyAvailableUlipFunds"];

                // The validation queries and all writes up to the commit are passed this
                // transaction, so none of them is committed if a later step throws.
                dbConnection = this.datalibrary.GetConnection();
                dbTranaction = dbConnection.BeginTransaction();
                // Validation messages are collected as strings of the form type~field~column~text,
                // as ValidatePolicyData builds them.
                bralerioErrorCol = new Bralerio.AppServices.Exception.ErrorCollection();
                
                //Check Validation 
                masterRow["IsValidRecord"] = CheckPolicyValidation(dbTranaction,masterRow);

                // The line above stores 1 or 0 in IsValidRecord from CheckPolicyValidation, and
                // SavePolicyDetails later saves that value with the policy. ValidatePolicyData
                // then adds messages for a duplicate policy number or for a FUP date that is not
                // later than the last deposit. If any collected message filters as
                // ErrorTypes.Error, the whole collection is thrown before anything is written.
                this.ValidatePolicyData(masterRow, bralerioErrorCol, dbTranaction);
                if (bralerioErrorCol != null && bralerioErrorCol.Filter(Bralerio.AppServices.Exception.ErrorTypes.Error).Count > 0)
                {
                    // The collection travels inside the application exception, and the first catch
                    // below rethrows that type unchanged, so callers receive the messages rather
                    // than a wrapped text.
                    throw new Bralerio.AppServices.Exception.Exception(bralerioErrorCol);
                }

                // See whether the Mode is Add Or Edit Mode
                if (masterRow["PoliKey"] == null || Convert.ToInt32(masterRow["PoliKey"]) == 0)
                {
                    // PoliKey must hold a number, and 0 marks a new policy. The flag decides below
                    // between using the caller's premAjdusted count and recounting from the stored
                    // schedule.
                    isInsert = true;
                }

                // Save the Insured basic Policy Details
                polikey = this.SavePolicyDetails(masterRow, dbTranaction);

                // Save Cash Flow Details
                this.SaveCashFlowDetails(polikey, cashFlowDeta, dbTranaction);

                // Save Annuity Details
                this.SaveAnnuityDetails(polikey, annuityDeta, dbTranaction);

                // ECS debit dates and ECS details for the policy are deleted on every save, before
                // IsECS is checked. Clearing IsECS therefore removes stored ECS data, and setting
                // it rewrites that data from scratch.
                this.datalibrary.ExecuteNonQuery(dbTranaction, CommandType.Text, "DELETE FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliECSDebiDeta WHERE PoliKey=" + polikey);
                this.datalibrary.ExecuteNonQuery(dbTranaction, CommandType.Text, "DELETE FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliECSDeta WHERE PoliKey=" + polikey);

                // Save ECS Details
                if (Convert.ToBoolean(masterRow["IsECS"]))
                {
                    // Bank fields come from the master row, and the debit dates come from the
                    // ECSDetails table.
                    SaveECSDetails(polikey, masterRow, ecsDetails, dbTranaction);
                }

                // Save Rider data
                if (masterRiderData.Rows.Count > 0)
                {
                    // With no rider rows this step is skipped and stored riders stay as they are,
                    // because SaveRiderDetails removes riders one row at a time rather than
                    // clearing the policy's riders first.
                    this.SaveRiderDetails(polikey, masterRiderData, dbTranaction);
                }

                // Save Additional Info
                if (additionalInfo.Rows.Count > 0)
                {
                    // With an empty table, stored additional info is kept, because the delete of
                    // existing info happens inside SaveAdditionalInfo, which is not reached.
                    this.SaveAdditionalInfo(polikey, additionalInfo, dbTranaction);
                }

                // Save PoliPremSche Data
                if (policyPremiumSchedule != null)
                {
                    // Unlike riders, a schedule table that is present but empty is still passed
                    // on, and since that method deletes first, it clears the stored schedule.
                    SavePolicyPremiumSchedule(polikey, policyPremiumSchedule, dbTranaction);
                }

                //Save Ulip Transaction
                if (ulipTransaction != null)
                {
                    if (ulipTransaction.Rows.Count > 0)
                    {
                        // The modifier id is converted to int here, so ModiBy must hold a number
                        // whenever there are ULIP rows to save.
                        this.SaveULIPTransaction(polikey, Convert.ToInt32(masterRow["ModiBy"]), ulipTransaction, dbTranaction);
                    }
                }
                
                //Save FundAllocation Details
                if (fundAllocationDetail != null)
                {
                    if (fundAllocationDetail.Rows.Count > 0)
                    {
                        // An empty allocation table skips the call and leaves stored allocations
                        // in place; a non-empty one replaces them all.
                        this.SaveULIPFundAllocation(polikey, fundAllocationDetail, dbTranaction);
                    }
                }
                
                // All writes above become permanent together here. The deposit handling that
                // follows runs after the commit, so a failure in it is reported as an exception
                // while the policy and its details stay saved.
                dbTranaction.Commit();

                // For a new policy, the caller's premAjdusted gives how many schedule premiums one
                // initial deposit covers. With 3, the deposit runs from CommDate to the due date
                // of the third schedule row. A value of 0 or less records no deposit.
                if (isInsert && Convert.ToInt32(masterRow["premAjdusted"]) > 0)
                {
                    SavePolicyPremiumDeposit(polikey, masterRow, detailsDataSet, dbTranaction);
                }
                else
                {
                    // For an existing policy, stored deposits are rebuilt only when the CommonLib
                    // check IsPremDepoOrRecordUpdated returns false for this key; otherwise they
                    // are left alone. A new policy with no adjusted premiums also lands here and
                    // does nothing, because the inner test requires an existing policy.
                    CommonLib.CommonLib commLib = new CommonLib.CommonLib(this.datalibrary);
                    if (!isInsert && !commLib.IsPremDepoOrRecordUpdated(polikey))
                    {
                        // This delete is sent without the transaction, which has already been
                        // committed, so it takes effect on its own.
                        datalibrary.ExecuteNonQuery(CommandType.Text, "DELETE FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPremDepo WHERE PoliKey = " + polikey);
                        // The recount reads the schedule rows stored above, from CommDate up to
                        // but excluding FUPDate. It is written back into masterRow, so the caller
                        // sees the new count, and a positive count then creates a fresh deposit.
                        masterRow["premAjdusted"] = GetNoOfPremAdjusted(polikey, masterRow);
                        if (Convert.ToInt32(masterRow["premAjdusted"]) > 0)
                            SavePolicyPremiumDeposit(polikey, masterRow, detailsDataSet, dbTranaction);

                    }
                }

                // Reached only when every step, including the deposit handling, returned without
                // throwing.
                returnValue = true;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                // Application exceptions, such as the validation collection, pass through
                // unwrapped; SQL and other errors are rewrapped below with this method's path.
                throw ex;
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveMasterDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveMasterDetails() " + ex.Message, ex);
            }
            finally
            {
                queryString = null;
                // Dispose runs on every path where the transaction was begun.
                if (dbTranaction != null)
                    dbTranaction.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces the policy's fund allocations. All stored rows are deleted, then each row with
        /// a positive Allocation is written with its FundId, one procedure call per row. With
        /// allocations 60, 40, 0 and null, two rows are written; with no positive value, the policy
        /// is left with no allocations.
        /// </summary>
        private void SaveULIPFundAllocation(int polikey, DataTable fundAllocation, IDbTransaction trans)
        {
            DataRow[] selectedRows = null;
            IDbDataParameter[] paraList = null;
            try
            {
                this.datalibrary.ExecuteNonQuery(trans, CommandType.Text, "DELETE FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliFundAllo" + " WHERE  PoliKey = " + polikey);
                // The filter is a DataTable expression evaluated in memory, so rows with a null or
                // zero allocation never reach the database.
                selectedRows = fundAllocation.Select("Allocation IS NOT NULL AND Allocation > 0");
                // The three parameter objects are created once and their values overwritten on
                // each pass, so every call sends the current row's FundId and Allocation with the
                // same key.
                paraList = new IDbDataParameter[3];
                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);

                paraList[1] = new SqlParameter("@FundID", SqlDbType.Int);
                paraList[2] = new SqlParameter("@Allocation", SqlDbType.Decimal);
                if (selectedRows.Length > 0)
                {
                    foreach (DataRow row in selectedRows)
                    {
                        paraList[0].Value = polikey;
                        paraList[1].Value = row["FundId"];
                        paraList[2].Value = row["Allocation"];
                        this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAllocationSave", paraList);
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveULIPFundAllocation() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveULIPFundAllocation() " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the policy master row through spPolicySave and returns its key. Each of the 38
        /// parameters takes the masterRow column of the same name, so a missing column throws
        /// ArgumentException, which the second handler wraps, and DBNull values are sent as SQL
        /// NULL. The key parameter is both input and output: 0 goes in for a new policy, and
        /// whatever value the procedure leaves in it is read back as the result.
        /// </summary>
        private int SavePolicyDetails(DataRow masterRow, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;
            string queryString = "";
            int polikey = 0;

            try
            {
                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicySave";
                //Paramaters for the SP.
                paraList = new IDbDataParameter[38];
                paraList[0] = new SqlParameter("@PoliNumb", SqlDbType.VarChar, 15);
                paraList[0].Value = masterRow["PoliNumb"];
                paraList[1] = new SqlParameter("@MembID", SqlDbType.Int);
                paraList[1].Value = masterRow["MembID"];
                paraList[2] = new SqlParameter("@JoinLifeMembID", SqlDbType.Int);
                paraList[2].Value = masterRow["JoinLifeMembID"];
                paraList[3] = new SqlParameter("@CommDate", SqlDbType.DateTime);
                paraList[3].Value = masterRow["CommDate"];
                paraList[4] = new SqlParameter("@InsuID", SqlDbType.SmallInt);
                paraList[4].Value = masterRow["InsuID"];
                paraList[5] = new SqlParameter("@ProdID", SqlDbType.SmallInt);
                paraList[5].Value = masterRow["ProdID"];
                paraList[6] = new SqlParameter("@Term", SqlDbType.TinyInt);
                paraList[6].Value = masterRow["Term"];
                paraList[7] = new SqlParameter("@PremTerm", SqlDbType.TinyInt);
                paraList[7].Value = masterRow["PremTerm"];
                paraList[8] = new SqlParameter("@SumAssu", SqlDbType.Decimal);
                paraList[8].Value = masterRow["SumAssu"];
                paraList[9] = new SqlParameter("@PremEndDate", SqlDbType.DateTime);
                paraList[9].Value = masterRow["PremEndDate"];
                paraList[10] = new SqlParameter("@MatuDate", SqlDbType.DateTime);
                paraList[10].Value = masterRow["MatuDate"];
                paraList[11] = new SqlParameter("@FUPDate", SqlDbType.DateTime);
                paraList[11].Value = masterRow["FUPDate"];
                paraList[12] = new SqlParameter("@PaymMode", SqlDbType.VarChar, 1);
                paraList[12].Value = masterRow["PaymMode"];
                paraList[13] = new SqlParameter("@PremMont", SqlDbType.VarChar, 12);
                paraList[13].Value = masterRow["PremMont"];
                paraList[14] = new SqlParameter("@VestBonu", SqlDbType.Decimal);
                paraList[14].Value = masterRow["VestBonu"];
                paraList[15] = new SqlParameter("@SurrValu", SqlDbType.Decimal);
                paraList[15].Value = masterRow["SurrValu"];
                paraList[16] = new SqlParameter("@RiskCove", SqlDbType.Decimal);
                paraList[16].Value = masterRow["RiskCove"];
                paraList[17] = new SqlParameter("@LoanAvai", SqlDbType.Decimal);
                paraList[17].Value = masterRow["LoanAvai"];
                paraList[18] = new SqlParameter("@Nominee", SqlDbType.VarChar, 50);
                paraList[18].Value = masterRow["Nominee"];
                paraList[19] = new SqlParameter("@NomiType", SqlDbType.VarChar, 1);
                paraList[19].Value = masterRow["NomiType"];
                paraList[20] = new SqlParameter("@NomiRelaCode", SqlDbType.VarChar, 3);
                paraList[20].Value = masterRow["NomiRelaCode"];
                paraList[21] = new SqlParameter("@PoliStatCode", SqlDbType.TinyInt);
                paraList[21].Value = masterRow["PoliStatCode"];
                paraList[22] = new SqlParameter("@PoliServ", SqlDbType.Bit);
                paraList[22].Value = masterRow["PoliServ"];
                paraList[23] = new SqlParameter("@OwnAgen", SqlDbType.Bit);
                paraList[23].Value = masterRow["OwnAgen"];
                paraList[24] = new SqlParameter("@BranShorName", SqlDbType.VarChar, 30);
                paraList[24].Value = masterRow["BranShorName"];
                paraList[25] = new SqlParameter("@Remarks", SqlDbType.Text);
                paraList[25].Value = masterRow["Remarks"];
                paraList[26] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
                paraList[26].Value = masterRow["ModiBy"];
                paraList[27] = new SqlParameter("@CompDate", SqlDbType.DateTime);
                paraList[27].Value = masterRow["CompDate"];
                paraList[28] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                paraList[28].Value = masterRow["SaleChanID"];
                paraList[29] = new SqlParameter("@AgenID", SqlDbType.Int);
                paraList[29].Value = masterRow["AgenID"];
                paraList[30] = new SqlParameter("@StatDate", SqlDbType.DateTime);
                paraList[30].Value = masterRow["StatDate"];
                paraList[31] = new SqlParameter("@DueDate", SqlDbType.DateTime);
                paraList[31].Value = masterRow["DueDate"];
                paraList[32] = new SqlParameter("@CashFlowRuleId", SqlDbType.Int);
                paraList[32].Value = masterRow["CashFlowRuleId"];
                paraList[33] = new SqlParameter("@PoliKey", SqlDbType.Int);
                // InputOutput lets one parameter carry the existing key in and also return the key
                // the procedure sets; with plain input direction, the value read back below would
                // just be the value sent.
                paraList[33].Direction = System.Data.ParameterDirection.InputOutput;
                paraList[33].Value = masterRow["PoliKey"];
                paraList[34] = new SqlParameter("@TotaPremPaid", SqlDbType.Decimal);
                paraList[34].Value = masterRow["TotaPremPaid"];
                paraList[35] = new SqlParameter("@BirtDate", SqlDbType.DateTime);
                paraList[35].Value = masterRow["BirtDate"];
                paraList[36] = new SqlParameter("@JoinLifeMembName", SqlDbType.VarChar, 50);
                paraList[36].Value = masterRow["JoinLifeMembName"];
                paraList[37] = new SqlParameter("@IsValidRecord", SqlDbType.Bit, 50);
                paraList[37].Value = masterRow["IsValidRecord"];

                this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                // The value is read only after execution. It is the key every detail save uses, so
                // it must be a number; a DBNull result would throw InvalidCastException here.
                polikey = Convert.ToInt32(paraList[33].Value);
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyDetails() " + ex.Message, ex);
            }
            finally
            {
                paraList = null;
            }
            return polikey;
        }

        /// <summary>
        /// Saves at most one annuity record per policy. A non-empty table sends its first row's
        /// values, with AnnuKey, to spPolicyAnnuSave, and any further rows are ignored. An empty
        /// table instead deletes the policy's stored annuity, so an empty table is how the annuity
        /// is dropped.
        /// </summary>
        private void SaveAnnuityDetails(int Polikey, DataTable annuityDeta, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;
            DataRow newRow = null;
            string queryString = "";

            try
            {
                if (annuityDeta.Rows.Count > 0)
                {
                    newRow = annuityDeta.Rows[0];
                    paraList = new IDbDataParameter[10];

                    queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAnnuSave";

                    paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                    paraList[0].Value = Polikey;
                    paraList[1] = new SqlParameter("@PurcPric", SqlDbType.Int);
                    paraList[1].Value = newRow["PurcPric"];
                    paraList[2] = new SqlParameter("@AnnuStarDate", SqlDbType.DateTime);
                    paraList[2].Value = newRow["AnnuStarDate"];
                    paraList[3] = new SqlParameter("@MiniAnnuEndDate", SqlDbType.DateTime);
                    paraList[3].Value = newRow["MiniAnnuEndDate"];
                    paraList[4] = new SqlParameter("@AnnuMode", SqlDbType.VarChar, 1);
                    paraList[4].Value = newRow["AnnuMode"];
                    paraList[5] = new SqlParameter("@AnnuAmou", SqlDbType.Decimal);
                    paraList[5].Value = newRow["AnnuAmou"];
                    paraList[6] = new SqlParameter("@CommAmou", SqlDbType.Decimal);
                    paraList[6].Value = newRow["CommAmou"];
                    paraList[7] = new SqlParameter("@RemiDate", SqlDbType.DateTime);
                    paraList[7].Value = newRow["RemiDate"];
                    paraList[8] = new SqlParameter("@Remarks", SqlDbType.VarChar, 100);
                    paraList[8].Value = newRow["Remarks"];
                    paraList[9] = new SqlParameter("@AnnuKey", SqlDbType.Int);
                    paraList[9].Value = newRow["AnnuKey"];

                    this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                }
                else
                {
                    // Delete Annuity Details
                    queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAnnuDelete " + Polikey;
                    // The key is appended to the text batch as an integer after the procedure
                    // name.
                    this.datalibrary.ExecuteNonQuery(trans, CommandType.Text, queryString);
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveAnnuityDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveAnnuityDetails() " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Rewrites the policy's cash flows. Every stored row is deleted, then each table row whose
        /// RowStatus is not Delete is written. Rows marked Delete are removed simply by not being
        /// written back, and an empty table leaves the policy with no cash flows.
        /// </summary>
        private void SaveCashFlowDetails(int Polikey, DataTable CashFlowData, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;
            DataRowCollection cashFlowRowCollection = null;
            // This line is outside the try, so a null table throws a NullReferenceException that
            // only the caller's handler wraps.
            cashFlowRowCollection = CashFlowData.Rows;
            paraList = new IDbDataParameter[5];
            string queryString = "";

            try
            {
                queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyCashFlowDataDelete " + Polikey;
                this.datalibrary.ExecuteNonQuery(trans, CommandType.Text, queryString);

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@CashFlowDate", SqlDbType.DateTime);
                paraList[2] = new SqlParameter("@CashFlowAmou", SqlDbType.Decimal);
                paraList[3] = new SqlParameter("@CashFlowType", SqlDbType.VarChar, 1);
                paraList[4] = new SqlParameter("@CashFlowDesc", SqlDbType.VarChar, 25);

                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyCashFlowDataSave";

                foreach (DataRow newRow in cashFlowRowCollection)
                {
                    // RowStatus is compared as a byte with the Delete member, and every other
                    // status, including unchanged rows, is written again. A DBNull status throws
                    // InvalidCastException.
                    if (Convert.ToByte(newRow["RowStatus"]) != Convert.ToByte(Bralerio.Shared.VMGold.RowStatus.Delete))
                    {
                        paraList[0].Value = Polikey;
                        paraList[1].Value = newRow["CashFlowDate"];
                        paraList[2].Value = newRow["CashFlowAmou"];
                        paraList[3].Value = newRow["CashFlowType"];
                        paraList[4].Value = newRow["CashFlowDesc"];

                        this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveCashFlowDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveCashFlowDetails() " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the ECS setup in two steps. One spPolicyECSDetailsSave call sends the account
        /// number, bank, branch and mandate expiry from the master row. Then one
        /// spPolicyDebitDateSave call per ECSDetails row sends its DueDate and DebiDate. The caller
        /// has already deleted both kinds of stored rows, so these calls write the current state
        /// onto a cleared policy, and an empty ECSDetails table saves the bank details with no
        /// debit dates.
        /// </summary>
        private void SaveECSDetails(int polikey, DataRow masterRow, DataTable ecsDetails, System.Data.IDbTransaction trans)
        {
            IDbDataParameter[] paraList = null;
            string queryString = "";
            try
            {
                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyECSDetailsSave";
                paraList = new IDbDataParameter[5];

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@AccoutNo", SqlDbType.VarChar, 15);
                paraList[2] = new SqlParameter("@BankName", SqlDbType.VarChar, 25);
                paraList[3] = new SqlParameter("@BankBranch", SqlDbType.VarChar, 25);
                paraList[4] = new SqlParameter("@MandateExpiryDate", SqlDbType.SmallDateTime);

                paraList[0].Value = polikey;
                paraList[1].Value = masterRow["AccoNumb"];
                paraList[2].Value = masterRow["Bank"];
                paraList[3].Value = masterRow["Branch"];
                paraList[4].Value = masterRow["MandExpiDate"];

                this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);

                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyDebitDateSave";
                // A new three-element array replaces the five-element one, because the debit-date
                // procedure takes a different set of parameters.
                paraList = new IDbDataParameter[3];

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@DueDate", SqlDbType.VarChar, 6);
                paraList[2] = new SqlParameter("@DebiDate", SqlDbType.SmallDateTime);

                foreach (DataRow ecsRow in ecsDetails.Rows)
                {
                    paraList[0].Value = polikey;
                    paraList[1].Value = ecsRow["DueDate"];
                    paraList[2].Value = ecsRow["DebiDate"];

                    this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveECSDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveECSDetails() " + ex.Message, ex);
            }
            finally
            {
                paraList = null;
            }
        }

        /// <summary>
        /// Saves or removes riders row by row. A row with Select true and a status other than
        /// Delete is saved through spPolicyRiderSave with its RideKey, and its expiry and premium
        /// end dates are computed rather than taken from the row. Any other row with a RideKey is
        /// deleted by that key, and a row with neither is skipped. The calculator bridge comes from
        /// a CommonLibBridgeFactory built on the same library.
        /// </summary>
        private void SaveRiderDetails(int Polikey, DataTable RiderData, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;
            DataRowCollection rideRowCollection = null;
            Bralerio.AppServices.IBridge.VMGold.MI.ICalculatorBridge calcBridge = null;
            Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLibBridgeFactory commonLibBridgeFactory = null;
            string queryString = "";

            try
            {
                commonLibBridgeFactory = new Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLibBridgeFactory(this.datalibrary);
                calcBridge = commonLibBridgeFactory.GetCalculatorBridge();

                rideRowCollection = RiderData.Rows;

                paraList = new IDbDataParameter[10];

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@RideID", SqlDbType.SmallInt);
                paraList[2] = new SqlParameter("@RideCommDate", SqlDbType.SmallDateTime);
                paraList[3] = new SqlParameter("@RideSum", SqlDbType.Decimal);
                paraList[4] = new SqlParameter("@RidePrem", SqlDbType.Decimal);
                paraList[5] = new SqlParameter("@RideTerm", SqlDbType.TinyInt);
                paraList[6] = new SqlParameter("@RidePremTerm", SqlDbType.TinyInt);
                paraList[7] = new SqlParameter("@RideExpiDate", SqlDbType.SmallDateTime);
                paraList[8] = new SqlParameter("@RidePremEndDate", SqlDbType.SmallDateTime);
                paraList[9] = new SqlParameter("@RideKey", SqlDbType.Int);

                foreach (DataRow newRow in rideRowCollection)
                {
                    // Select is read through ToString and Convert.ToBoolean, so it accepts a bool
                    // or the text "True" or "False" in any letter case. DBNull gives an empty
                    // string, which throws FormatException and is wrapped below. The Delete test
                    // runs only when Select is true, because && short-circuits.
                    if (Convert.ToBoolean(newRow["Select"].ToString()) && Convert.ToByte(newRow["RowStatus"]) != Convert.ToByte(Bralerio.Shared.VMGold.RowStatus.Delete))
                    {
                        paraList[0].Value = Polikey;
                        paraList[1].Value = newRow["RideID"];
                        paraList[2].Value = newRow["CommDate"];
                        paraList[3].Value = newRow["RiderSum"];
                        paraList[4].Value = newRow["RiderPrem"];
                        paraList[5].Value = newRow["RiderTerm"];
                        paraList[6].Value = newRow["RiderPPT"];
                        paraList[9].Value = newRow["RideKey"];
                        // Expiry is derived from the rider's commencement date and its term, the
                        // premium end date from the commencement date and its premium term.
                        paraList[7].Value = calcBridge.GetMaturityDate(Convert.ToDateTime(newRow["CommDate"]), Convert.ToInt32(newRow["RiderTerm"]));
                        paraList[8].Value = calcBridge.GetPremEndDate(Convert.ToDateTime(newRow["CommDate"]), Convert.ToInt32(newRow["RiderPPT"]));

                        // The procedure name is rebuilt on each pass, because the delete branch
                        // below overwrites queryString with a text batch.
                        queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyRiderSave";
                        this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                    }
                    else
                    {
                        // A row without a RideKey has no stored rider to match, so it is passed
                        // over.
                        if (newRow["RideKey"] != System.DBNull.Value)
                        {
                            queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyRiderDelete " + Convert.ToInt32(newRow["RideKey"]);
                            this.datalibrary.ExecuteNonQuery(trans, CommandType.Text, queryString);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveRiderDetails() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveRiderDetails() " + ex.Message, ex);
            }
            finally
            {
                paraList = null;
                rideRowCollection = null;
                calcBridge = null;
                commonLibBridgeFactory = null;
            }
        }

        /// <summary>
        /// Stores the additional info table as name/value pairs: one spPolicyAddiInfoSave call per
        /// column per saved row, skipping the RowStatus and ProdID columns. RowID numbers the saved
        /// rows from 0. A table with columns RowStatus, ProdID, A and B and two live rows gives
        /// four calls: A and B with RowID 0, then A and B with RowID 1. Every value goes through a
        /// 255-character VarChar parameter.
        /// </summary>
        private void SaveAdditionalInfo(int Polikey, DataTable AdditionalInfo, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;
            DataRowCollection AddiRowCollection = null;
            DataColumnCollection AdditColumnCollection = null;
            string queryString = "";

            AddiRowCollection = AdditionalInfo.Rows;
            AdditColumnCollection = AdditionalInfo.Columns;
            paraList = new IDbDataParameter[4];
            int rowID = 0;
            try
            {
                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@RowID", SqlDbType.Int);
                paraList[2] = new SqlParameter("@ColuName", SqlDbType.VarChar, 50);
                paraList[3] = new SqlParameter("@ColuValu", SqlDbType.VarChar, 255);

                // Delete the existing additional info of the policy
                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAddiInfoDelete " + Polikey;
                // All additional info for the policy is deleted before it is rewritten. The key
                // follows the procedure's name, so the call is sent as a text batch.
                this.datalibrary.ExecuteNonQuery(trans, CommandType.Text, queryString);

                // Rows marked Delete are skipped and do not advance rowID, so the RowIDs of the
                // saved rows stay consecutive.
                foreach (DataRow newRow in AddiRowCollection)
                {
                    if (Convert.ToByte(newRow["RowStatus"]) != Convert.ToByte(Bralerio.Shared.VMGold.RowStatus.Delete))
                    {
                        queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyAddiInfoSave";

                        foreach (DataColumn dCol in AdditColumnCollection)
                        {
                            // Column names are compared exactly, and every other column, whatever
                            // its type, becomes a pair under its own name.
                            if (dCol.ColumnName != "RowStatus" && dCol.ColumnName != "ProdID")
                            {
                                paraList[0].Value = Polikey;
                                paraList[1].Value = rowID;
                                paraList[2].Value = Convert.ToString(dCol.ColumnName);
                                paraList[3].Value = newRow[dCol.ColumnName];

                                this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                            }
                        }
                        rowID++;
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveAdditionalInfo() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SaveAdditionalInfo() " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Replaces the policy's premium schedule. Stored UXPoliPremSche rows are deleted, then
        /// each table row is written through spPolicyPremScheduleSave. Values come from columns
        /// whose names contain spaces, such as "Basic Premium", so the table must carry exactly
        /// those names; a missing one throws ArgumentException, which is wrapped below. An empty
        /// table leaves the policy with no schedule.
        /// </summary>
        private void SavePolicyPremiumSchedule(int PoliKey, DataTable policyPremiumSchedule, System.Data.IDbTransaction trans)
        {
            System.Data.IDbDataParameter[] paraList = null;

            try
            {
                //Delete Any Record if Exists
                datalibrary.ExecuteNonQuery(trans,CommandType.Text, "DELETE FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliPremSche" + " WHERE PoliKey="  + PoliKey);

                paraList = new IDbDataParameter[12];

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@DueDate", SqlDbType.DateTime);
                paraList[2] = new SqlParameter("@PaymMode", SqlDbType.Char, 1);
                paraList[3] = new SqlParameter("@BasiPrem", SqlDbType.Decimal);
                paraList[4] = new SqlParameter("@ExtrPrem", SqlDbType.Decimal);
                paraList[5] = new SqlParameter("@RidePrem", SqlDbType.Decimal);
                paraList[6] = new SqlParameter("@CommPrem", SqlDbType.Decimal);
                paraList[7] = new SqlParameter("@TaxaPrem", SqlDbType.Decimal);
                paraList[8] = new SqlParameter("@TaxOnPrem", SqlDbType.Decimal);
                paraList[9] = new SqlParameter("@InstPrem", SqlDbType.Decimal);
                paraList[10] = new SqlParameter("@AnnuPrem", SqlDbType.Decimal);
                paraList[11] = new SqlParameter("@TaxBene", SqlDbType.VarChar, 30);

                //insert the records
                foreach (DataRow newRow in policyPremiumSchedule.Rows)
                {
                    paraList[0].Value = PoliKey;
                    paraList[1].Value = newRow["DueDate"];
                    paraList[2].Value = newRow["PaymMode"];
                    paraList[3].Value = newRow["Basic Premium"];
                    paraList[4].Value = newRow["Extra Premium"];
                    paraList[5].Value = newRow["Rider Premium"];
                    paraList[6].Value = newRow["Commissionable Premium"];
                    paraList[7].Value = newRow["Taxable Premium"];
                    paraList[8].Value = newRow["TaxOnPremium"];
                    paraList[9].Value = newRow["Installment Premium"];
                    paraList[10].Value = newRow["Annual Premium"];
                    paraList[11].Value = newRow["TaxBeneficiary"];

                    datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, Bralerio.Shared.VMGold.DBSettings.AppDBName(datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyPremScheduleSave", paraList);
                }


            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyPremiumSchedule() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyPremiumSchedule() " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Records a ULIP transaction for the policy by handing a one-row master table and a fund
        /// detail table to InsurerUlip.HandleUlipTrasaction, with Operation.Add and the caller's
        /// transaction. TranDate comes from the first status row, so the table must not be empty,
        /// and the caller checks this. There is no try block, so errors reach SaveMasterDetails and
        /// are wrapped there. Master columns not set here, such as TranID and Amount, stay DBNull.
        /// </summary>
        private void SaveULIPTransaction(int polikey, int modiBy, DataTable ulipFundStatus, System.Data.IDbTransaction trans)
        {
            double unitsAdjust = 0d;
            DataRow MasterRow;
            DataTable MasterRowTable = new DataTable();
            DataTable UlipsDetailTable = new DataTable("UlipDetailTable");
            DataSet detailds = new DataSet();
            Operation rowAction = Operation.Add;

            MasterRowTable.Columns.Add("TranID", typeof(int));
            MasterRowTable.Columns.Add("PoliKey", typeof(int));
            MasterRowTable.Columns.Add("TranDate", typeof(DateTime));
            MasterRowTable.Columns.Add("TranTypeId", typeof(int));
            MasterRowTable.Columns.Add("Amount", typeof(int));
            MasterRowTable.Columns.Add("Remarks", typeof(string));
            MasterRowTable.Columns.Add("SwitchFee", typeof(int));
            MasterRowTable.Columns.Add("PremDepoKey", typeof(int));
            MasterRowTable.Columns.Add("CBFriz", typeof(bool));
            MasterRowTable.Columns.Add("ModiBy", typeof(int));

            MasterRow = MasterRowTable.NewRow();

            MasterRow["PoliKey"] = polikey;
            MasterRow["TranDate"] = ulipFundStatus.Rows[0]["TranDate"];
            // TranTypeId is fixed to the OBP member of the transaction type enum, and CBFriz is
            // set to true.
            MasterRow["TranTypeId"] = Bralerio.Shared.VMGold.MI.MIUlipTransactionType.OBP;
            MasterRow["CBFriz"] = true;
            MasterRow["ModiBy"] = modiBy;

            UlipsDetailTable.Columns.Add("TranId", typeof(int));
            UlipsDetailTable.Columns.Add("FundId", typeof(int));
            UlipsDetailTable.Columns.Add("Fund", typeof(string));
            UlipsDetailTable.Columns.Add("NAV", typeof(double));
            UlipsDetailTable.Columns.Add("Units", typeof(double));
            UlipsDetailTable.Columns.Add("CBUnits", typeof(double));

            foreach (DataRow drow in ulipFundStatus.Rows)
            {
                // Rows whose RowStatus equals the enum's zero value, default(RowStatus), are left
                // out; every other status is included.
                if (Convert.ToByte(drow["RowStatus"]) != Convert.ToByte(default(Bralerio.Shared.VMGold.RowStatus)))
                {
                    // TranId is left null. NAV gets unitsAdjust, which stays 0; Units takes
                    // UnitsAdjusted; and CBUnits takes CloseBal, with a DBNull balance sent as 0.
                    // Values are positional, so their order must match the six columns added
                    // above.
                    UlipsDetailTable.Rows.Add(new Object[]{
                        null,
                        Convert.ToInt32(drow["FundId"]),
                        Convert.ToString(drow["FundName"]),
                        unitsAdjust,
                        Convert.ToDouble(drow["UnitsAdjusted"]),
                        (drow["CloseBal"] == System.DBNull.Value)?Convert.ToDouble(0):Convert.ToDouble(drow["CloseBal"])
                    });
                }
            }
            detailds.Tables.Add(UlipsDetailTable);

            InsurerUlip ulips = new InsurerUlip(this.datalibrary);
            // The detail table reaches the handler inside a DataSet, under the name
            // UlipDetailTable given when it was created.
            ulips.HandleUlipTrasaction(MasterRow, detailds, trans, rowAction);
        }

        /// <summary>
        /// Builds one premium deposit covering the first premAjdusted schedule rows and saves it
        /// through PremiumDeposits.SaveMasterDetails. The DataSet handed over holds an empty
        /// UlipTransaction table, a one-row PolicyDetail table and the CommissionReceivable rows,
        /// and the deposit itself is a separate row. premAjdusted must lie between 1 and the
        /// schedule's row count, because row premAjdusted-1 supplies the end due date; a value
        /// outside that range throws and is wrapped below.
        /// </summary>
        private void SavePolicyPremiumDeposit(int poliKey, DataRow masterRow, DataSet dsDetailData, System.Data.IDbTransaction trans)
        {
            DataSet premDepoDataSet = null;
            DataTable masterTable = null;
            DataRow premDepoRow;
            DataTable ulipTransaction = null;
            DataTable policyDetail = null;

            PremiumDeposits premDepo;
            DataTable ScheduleTable = null;
            string queryString = "";

            try
            {
                premDepoDataSet = new DataSet();
                masterTable = new DataTable();
                ulipTransaction = new DataTable("UlipTransaction");
                premDepoDataSet.Tables.Add(ulipTransaction);

                if (dsDetailData.Tables["PremiumScheduleData"] != null)
                    ScheduleTable = dsDetailData.Tables["PremiumScheduleData"].Copy();

                // When the caller has no schedule, or an empty one, the stored schedule is read
                // through spLookUpPolicyPremiumSchedule instead. That table must then carry the
                // columns read below, such as DueDate, PaymMode, "Taxable Premium",
                // "Commissionable Premium" and "Annual Premium".
                if (ScheduleTable == null || ScheduleTable.Rows.Count == 0)
                {
                    queryString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spLookUpPolicyPremiumSchedule " + poliKey;

                    ScheduleTable = this.datalibrary.GetDataTable(queryString, "PremiumScheduleData");

                }


                // The policy detail table repeats master-row fields for PremiumDeposits.
                // MembFullName, InsuShorName and ProdShorName stay DBNull, because nothing sets
                // them.
                policyDetail = new DataTable("PolicyDetail");
                policyDetail.Columns.Add("PoliKey", typeof(int));
                policyDetail.Columns.Add("PoliNumb", typeof(string));
                policyDetail.Columns.Add("MembFullName", typeof(string));
                policyDetail.Columns.Add("InsuShorName", typeof(string));
                policyDetail.Columns.Add("ProdShorName", typeof(string));
                policyDetail.Columns.Add("InsuID", typeof(int));
                policyDetail.Columns.Add("CommDate", typeof(DateTime));
                policyDetail.Columns.Add("Term", typeof(int));
                policyDetail.Columns.Add("PremTerm", typeof(int));
                policyDetail.Columns.Add("FUPDate", typeof(DateTime));
                policyDetail.Columns.Add("DueDate", typeof(DateTime));
                policyDetail.Columns.Add("PaymMode", typeof(string));
                policyDetail.Columns.Add("GrouCode", typeof(string));
                policyDetail.Columns.Add("InstPrem", typeof(double));
                policyDetail.Columns.Add("ProdID", typeof(int));
                policyDetail.Columns.Add("PremEndDate", typeof(DateTime));
                policyDetail.Columns.Add("PoliStatCode", typeof(int));
                policyDetail.Columns.Add("TaxOnPrem", typeof(int));
                policyDetail.Columns.Add("SumAssu", typeof(double));
                policyDetail.Columns.Add("MembBirtDate", typeof(DateTime));
                policyDetail.Columns.Add("Premium", typeof(decimal));
                policyDetail.Columns.Add("TotaPremPaid", typeof(decimal));

                DataRow policyRow = policyDetail.NewRow();
                policyRow["PoliKey"] = poliKey;
                policyRow["PoliNumb"] = masterRow["PoliNumb"];
                policyRow["InsuID"] = masterRow["InsuID"];
                policyRow["CommDate"] = masterRow["CommDate"];
                policyRow["Term"] = masterRow["Term"];
                policyRow["PremTerm"] = masterRow["PremTerm"];
                policyRow["FUPDate"] = masterRow["FUPDate"];
                policyRow["DueDate"] = masterRow["DueDate"];
                policyRow["PaymMode"] = masterRow["PaymMode"];
                policyRow["GrouCode"] = masterRow["GrouCode"];
                policyRow["InstPrem"] = masterRow["InstPrem"];
                policyRow["ProdID"] = masterRow["ProdID"];
                policyRow["PremEndDate"] = masterRow["PremEndDate"];
                policyRow["PoliStatCode"] = masterRow["PoliStatCode"];
                policyRow["TaxOnPrem"] = masterRow["TaxOnPrem"];
                policyRow["SumAssu"] = masterRow["SumAssu"];
                policyRow["MembBirtDate"] = masterRow["BirtDate"];
                policyRow["Premium"] = masterRow["Premium"];
                // TotaPremPaid sums "Taxable Premium" over the schedule rows due from CommDate
                // through the due date of row premAjdusted-1. With premAjdusted 2, CommDate equal
                // to the first due date, and the first two rows carrying 1000 each, the total is
                // 2000. Both bounds are formatted as dd/MMM/yyyy strings in the current culture
                // for the row filter.
                policyRow["TotaPremPaid"] = GetTotalPremiumPaid(Convert.ToDateTime(masterRow["CommDate"]).ToString("dd/MMM/yyyy"), Convert.ToDateTime(ScheduleTable.Rows[Convert.ToInt32(masterRow["premAjdusted"]) - 1]["DueDate"]).ToString("dd/MMM/yyyy"), ScheduleTable);

                policyDetail.Rows.Add(policyRow);

                premDepoDataSet.Tables.Add(policyDetail);

                masterTable.Columns.Add("PremDepoKey", typeof(int));
                masterTable.Columns.Add("PoliKey", typeof(int));
                masterTable.Columns.Add("Trantype", typeof(string));
                masterTable.Columns.Add("NumbOfPrem", typeof(int));
                masterTable.Columns.Add("DateOfPaym", typeof(DateTime));
                masterTable.Columns.Add("Premium", typeof(double));
                masterTable.Columns.Add("LateFees", typeof(double));
                masterTable.Columns.Add("MiscChar", typeof(double));
                masterTable.Columns.Add("TotaAmou", typeof(double));
                masterTable.Columns.Add("ModeOfPaym", typeof(int));
                masterTable.Columns.Add("CheqNumb", typeof(string));
                masterTable.Columns.Add("Bank", typeof(string));
                masterTable.Columns.Add("Branch", typeof(string));
                masterTable.Columns.Add("CollCent", typeof(string));
                masterTable.Columns.Add("TranNumb", typeof(string));
                masterTable.Columns.Add("Remarks", typeof(string));
                masterTable.Columns.Add("PaymMode", typeof(string));
                masterTable.Columns.Add("DueFrom", typeof(DateTime));
                masterTable.Columns.Add("DueTo", typeof(DateTime));
                masterTable.Columns.Add("Dishonoured", typeof(bool));
                masterTable.Columns.Add("DishonouredPremDepoKey", typeof(int));
                masterTable.Columns.Add("ModiBy", typeof(int));

                premDepoRow = masterTable.NewRow();

                premDepoRow["PoliKey"] = poliKey;
                premDepoRow["Trantype"] = "P";
                premDepoRow["NumbOfPrem"] = masterRow["premAjdusted"];
                premDepoRow["DateOfPaym"] = masterRow["CompDate"];
                premDepoRow["DueFrom"] = masterRow["CommDate"];
                // The deposit spans from CommDate to the due date of the last adjusted premium,
                // the same range used for TotaPremPaid, so Premium below equals that total.
                premDepoRow["DueTo"] = ScheduleTable.Rows[Convert.ToInt32(masterRow["premAjdusted"]) - 1]["DueDate"];
                premDepoRow["Premium"] = GetTotalPremiumPaid(Convert.ToDateTime(premDepoRow["DueFrom"]).ToString("dd/MMM/yyyy"), Convert.ToDateTime(premDepoRow["DueTo"]).ToString("dd/MMM/yyyy"), ScheduleTable);
                premDepoRow["LateFees"] = 0d;
                // TotaAmou copies Premium, since late fees are set to 0 and MiscChar is left
                // empty.
                premDepoRow["TotaAmou"] = premDepoRow["Premium"];
                // The payment mode code depends only on IsECS. The account number fills CheqNumb
                // only for ECS policies; otherwise CheqNumb is DBNull.
                premDepoRow["ModeOfPaym"] = Convert.ToBoolean(masterRow["IsECS"]) ? 4 : 2;
                premDepoRow["CheqNumb"] = Convert.ToBoolean(masterRow["IsECS"]) ? masterRow["AccoNumb"] : System.DBNull.Value;
                premDepoRow["Bank"] = masterRow["Bank"];
                premDepoRow["Branch"] = masterRow["Branch"];
                premDepoRow["PaymMode"] = masterRow["PaymMode"]; ;
                premDepoRow["Dishonoured"] = false;
                premDepoRow["DishonouredPremDepoKey"] = 0;
                premDepoRow["ModiBy"] = masterRow["ModiBy"];

                // Commission is computed over the same DueFrom to DueTo range, one row per
                // schedule due date in it.
                premDepoDataSet.Tables.Add(GetCommissionRecivable(poliKey, Convert.ToDateTime(premDepoRow["DueFrom"]), Convert.ToDateTime(premDepoRow["DueTo"]), masterRow, ScheduleTable));

                premDepo = new PremiumDeposits(this.datalibrary);
                // No transaction is passed to PremiumDeposits, so the deposit is saved separately
                // from the policy's committed transaction.
                premDepo.SaveMasterDetails(premDepoRow, premDepoDataSet);
            }

            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyPremiumDeposit() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.SavePolicyPremiumDeposit() " + ex.Message, ex);
            }
            finally
            {
                premDepoDataSet = null;
                masterTable = null;
                ulipTransaction = null;
                policyDetail = null;
                premDepo = null;
            }
        }

        /// <summary>
        /// Sums "Taxable Premium" over schedule rows whose DueDate lies between the two bounds
        /// inclusive, and returns 0 when none match. The bounds are dd/MMM/yyyy strings placed as
        /// quoted literals in a DataTable filter, so they must be in a form the filter can compare
        /// with the DueDate column. A DBNull premium in a matching row throws InvalidCastException,
        /// and the bare catch rethrows it with its stack intact.
        /// </summary>
        private double GetTotalPremiumPaid(string fromDate, string toDate, DataTable scheduleTable)
        {
            double returnValue = 0;
            DataRow[] rows = null;
            try
            {
                rows = scheduleTable.Select("DueDate >= '" + fromDate + "' AND DueDate <= '" + toDate + "'");
                foreach (DataRow dr in rows)
                {
                    returnValue = returnValue + Convert.ToDouble(dr["Taxable Premium"]);
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                rows = null;
                
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the CommissionReceivable table for the deposit, one row per schedule row due
        /// between dueFrom and dueTo inclusive, in due-date order. Each row carries the
        /// commissionable and annual premiums and the policy year of its due date. Its commission
        /// is the calculator bridge's rate, taken as a percentage, applied to the commissionable
        /// premium.
        /// </summary>
        private DataTable GetCommissionRecivable(int poliKey, DateTime dueFrom, DateTime dueTo, DataRow masterRow, DataTable scheduleTable)
        {
            Bralerio.AppServices.IBridge.VMGold.MI.ICalculatorBridge calcBridge = null;
            Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLibBridgeFactory commonLibBridgeFactory = null;

            DataTable policyDetail = null;
            DataTable commissionReceivable = null;
            DataRow policyRow = null;

            double commRate = 0d;

            try
            {
                commonLibBridgeFactory = new Bralerio.AppServices.BridgeFactory.VMGold.MI.CommonLibBridgeFactory(this.datalibrary);
                calcBridge = commonLibBridgeFactory.GetCalculatorBridge();

                // The policy detail row is built only as input for GetCommissionRate; it is never
                // added to its table or returned.
                policyDetail = new DataTable();
                policyDetail.Columns.Add("PoliKey", typeof(int));
                policyDetail.Columns.Add("PoliNumb", typeof(string));
                policyDetail.Columns.Add("MembFullName", typeof(string));
                policyDetail.Columns.Add("InsuShorName", typeof(string));
                policyDetail.Columns.Add("ProdShorName", typeof(string));
                policyDetail.Columns.Add("InsuID", typeof(int));
                policyDetail.Columns.Add("CommDate", typeof(DateTime));
                policyDetail.Columns.Add("Term", typeof(int));
                policyDetail.Columns.Add("PremTerm", typeof(int));
                policyDetail.Columns.Add("FUPDate", typeof(DateTime));
                policyDetail.Columns.Add("DueDate", typeof(DateTime));
                policyDetail.Columns.Add("PaymMode", typeof(string));
                policyDetail.Columns.Add("GrouCode", typeof(string));
                policyDetail.Columns.Add("InstPrem", typeof(double));
                policyDetail.Columns.Add("ProdID", typeof(int));
                policyDetail.Columns.Add("PremEndDate", typeof(DateTime));
                policyDetail.Columns.Add("PoliStatCode", typeof(int));
                policyDetail.Columns.Add("TaxOnPrem", typeof(int));
                policyDetail.Columns.Add("SumAssu", typeof(double));
                policyDetail.Columns.Add("PoliYear", typeof(int));
                policyDetail.Columns.Add("AnnuPrem", typeof(double));
                policyDetail.Columns.Add("MembBirtDate", typeof(DateTime));

                policyRow = policyDetail.NewRow();

                policyRow["PoliKey"] = poliKey;
                policyRow["PoliNumb"] = masterRow["PoliNumb"];
                policyRow["InsuID"] = masterRow["InsuID"];
                policyRow["CommDate"] = masterRow["CommDate"];
                policyRow["Term"] = masterRow["Term"];
                policyRow["PremTerm"] = masterRow["PremTerm"];
                policyRow["FUPDate"] = masterRow["FUPDate"];
                policyRow["DueDate"] = masterRow["DueDate"];
                policyRow["PaymMode"] = masterRow["PaymMode"];
                policyRow["GrouCode"] = masterRow["GrouCode"];
                policyRow["InstPrem"] = masterRow["InstPrem"];
                policyRow["ProdID"] = masterRow["ProdID"];
                policyRow["PremEndDate"] = masterRow["PremEndDate"];
                policyRow["PoliStatCode"] = masterRow["PoliStatCode"];
                policyRow["TaxOnPrem"] = masterRow["TaxOnPrem"];
                policyRow["SumAssu"] = masterRow["SumAssu"];
                policyRow["MembBirtDate"] = masterRow["BirtDate"];

                commissionReceivable = new DataTable("CommissionReceivable");

                commissionReceivable.Columns.Add("DueDate", typeof(DateTime));
                commissionReceivable.Columns.Add("PaymMode", typeof(string));
                commissionReceivable.Columns.Add("AnnualPremium", typeof(double));
                commissionReceivable.Columns.Add("Premium", typeof(Double));
                commissionReceivable.Columns.Add("PoliYear", typeof(short));
                commissionReceivable.Columns.Add("CommReceivable", typeof(Double));

                // The range and the ascending sort are both passed to Select, so rows come back
                // ordered by DueDate whatever their order in the schedule.
                DataRow[] rows = scheduleTable.Select("DueDate >= '" + dueFrom.ToString("dd/MMM/yyyy") + "' AND DueDate <= '" + dueTo.ToString("dd/MMM/yyyy") + "'","DueDate ASC");
                DataRow row;
                foreach (DataRow drow in rows)
                {
                    row = commissionReceivable.NewRow();
                    row["DueDate"] = Convert.ToDateTime(drow["DueDate"]);
                    row["Premium"] = Convert.ToDouble(Shared.DBLibrary.IsNull(drow["Commissionable Premium"], typeof(double)));
                    row["PaymMode"] = drow["PaymMode"].ToString();
                    row["AnnualPremium"] = Convert.ToDouble(Shared.DBLibrary.IsNull(drow["Annual Premium"], typeof(double)));
                    // The policy year is counted from CommDate in whole calendar months, as
                    // GetPolicyYear does.
                    row["PoliYear"] = this.GetPolicyYear(Convert.ToDateTime(masterRow["CommDate"]), Convert.ToDateTime(drow["DueDate"]));

                    // The single policy row is updated on each pass, so the rate for each due date
                    // is looked up with that row's annual premium and policy year while the other
                    // fields stay fixed.
                    policyRow["AnnuPrem"] = row["AnnualPremium"];
                    policyRow["PoliYear"] = row["PoliYear"];

                    // The same "P" code passed here is also written as Trantype on the deposit
                    // row.
                    commRate = calcBridge.GetCommissionRate(policyRow, "P");

                    // A rate or premium of zero or below gives 0 commission for that due date.
                    row["CommReceivable"] = this.CalCommReceivable(commRate, Convert.ToDouble(row["Premium"]));

                    commissionReceivable.Rows.Add(row);

                }
                commissionReceivable.TableName = "CommissionReceivable";

            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetCommissionRecivable() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEMs EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.GetCommissionRecivable() " + ex.Message, ex);
            }
            finally
            {
                policyDetail = null;
                policyRow = null;
                calcBridge = null;
                commonLibBridgeFactory = null;
            }

            return commissionReceivable;

        }

        /// <summary>
        /// Returns the due date of premium number noOfPrem: CommDate moved forward by the mode's
        /// month step times noOfPrem minus 1, with the time of day dropped. Mode "Q" and premium 3
        /// give CommDate plus 6 months, and premium 1 gives CommDate itself. A mode other than Y,
        /// H, Q or M leaves the step at 0, so every premium falls on CommDate.
        /// </summary>
        private DateTime GetDueDate(DateTime commDate, string paymMode, int noOfPrem)
        {
            int monthCount = 0;
            switch (paymMode)
            {
                case "Y":
                    monthCount = 12;
                    break;
                case "H":
                    monthCount = 6;
                    break;
                case "Q":
                    monthCount = 3;
                    break;
                case "M":
                    monthCount = 1;
                    break;
            }

            // AddMonths keeps the day of month where it exists and otherwise moves to the month's
            // last day, so a commencement on the 31st, moved by one month, can land on an earlier
            // day number.
            return commDate.AddMonths((monthCount) * (noOfPrem - 1)).Date;
        }

        /// <summary>
        /// Scales a premium to a yearly amount by the number of payments per year: "H" doubles it,
        /// "Q" multiplies it by 4, "M" multiplies it by 12, and "Y" and "S" keep it. For example,
        /// 500 in mode "M" gives 6000. Any other mode yields 0.
        /// </summary>
        private double GetAnnualPremium(double prem, string mode)
        {
            double annualPremium = 0;
            switch (mode)
            {
                case "Y":
                    annualPremium = prem;
                    break;
                case "H":
                    annualPremium = prem * 2;
                    break;
                case "Q":
                    annualPremium = prem * 4;
                    break;
                case "M":
                    annualPremium = prem * 12;
                    break;
                case "S":
                    annualPremium = prem;
                    break;
            }
            return annualPremium;
        }

        /// <summary>
        /// Returns the 1-based policy year that contains dueDate, counting calendar months between
        /// the two dates and ignoring the days. A due date 11 months after commencement gives 11/12
        /// = 0, so year 1; 12 months gives year 2, and 23 months is still year 2. A due date up to
        /// 11 months before commencement also gives year 1, because integer division truncates
        /// toward zero.
        /// </summary>
        private int GetPolicyYear(DateTime commDate, DateTime dueDate)
        {
            int totalMonth = (dueDate.Year * 12 + dueDate.Month) - (commDate.Year * 12 + commDate.Month);
            int noOfPolicyYr = totalMonth / 12;
            noOfPolicyYr = noOfPolicyYr + 1;
            return noOfPolicyYr;
        }

        /// <summary>
        /// Commission is commPrem times commRate divided by 100, so a rate of 25 on 4000 gives
        /// 1000. A rate or premium of zero or below returns 0 outright.
        /// </summary>
        private double CalCommReceivable(double commRate, double commPrem)
        {
            if (commRate <= 0 || commPrem <= 0)
                return 0;
            else
                return (commPrem * commRate) / 100;
        }

        /// <summary>
        /// Returns 1 when the product has a start date and the policy's CommDate is on or after it,
        /// otherwise 0; SaveMasterDetails stores the result as IsValidRecord. The product is read
        /// through spLookUpProductDetails with 0, null and the product id, inside the save
        /// transaction. The batch has no EXECUTE keyword, but SQL Server still runs a procedure
        /// whose name opens a batch. An empty result makes Rows[0] throw, and the bare catch
        /// rethrows it for the caller to wrap.
        /// </summary>
        private int CheckPolicyValidation(IDbTransaction trans, DataRow masterRow)
        {
            string query = string.Empty;
            DataTable productData = null;
            string prodStartDate = string.Empty;
            int prodId = 0;
            try
            {
                productData = new DataTable();
                prodId = Convert.ToInt32(masterRow["ProdID"]);
                DateTime commDate = Convert.ToDateTime(masterRow["CommDate"]);
                query = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spLookUpProductDetails " + 0 +",null,"+ prodId;
                productData = datalibrary.GetDataTable(trans,query, CommandType.Text, "ProductDetails");

                if (!(productData.Rows[0]["StarDate"] == null || productData.Rows[0]["StarDate"] == System.DBNull.Value))
                    prodStartDate = Convert.ToString(Bralerio.Shared.DBLibrary.IsNull(productData.Rows[0]["StarDate"],typeof(System.DateTime)));

                // A missing or DBNull start date leaves prodStartDate empty, which gives 0; a
                // CommDate equal to the start date counts as valid.
                if (!string.IsNullOrEmpty(prodStartDate) && commDate >= Convert.ToDateTime(prodStartDate))
                {
                    return 1;
                }

                return 0;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds validation messages for two cases: the policy number already exists for the
        /// insurer, as counted by spPolicyIsExist, or a premium deposit already reaches the FUP
        /// date. Messages take the form type~field~column~text, and both cases use type 0 and field
        /// 1. Nothing is thrown when a check fails; SaveMasterDetails decides from the collection
        /// whether to stop.
        /// </summary>
        private void ValidatePolicyData(DataRow masterRow, Bralerio.AppServices.Exception.ErrorCollection bralerioErrorCol, System.Data.IDbTransaction trans)
        {
            IDbDataParameter[] paraList = null;
            paraList = new IDbDataParameter[4];

            string queryString = "";
            string sql = "";
            string resultStatus = "";
            int errorType = 0;
            int fieldID = 0;
            string columnName = "";
            int polCount = 0;
            try
            {
                queryString = Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spPolicyIsExist";

                paraList[0] = new SqlParameter("@PoliKey", SqlDbType.Int);
                paraList[1] = new SqlParameter("@PoliNumb", SqlDbType.VarChar, 15);
                paraList[2] = new SqlParameter("@InsuID", SqlDbType.SmallInt);
                paraList[3] = new SqlParameter("@PoliCount", SqlDbType.SmallInt);
                // The count comes back through an output parameter, which is read after the call.
                paraList[3].Direction = System.Data.ParameterDirection.Output;


                paraList[0].Value = masterRow["PoliKey"];
                paraList[1].Value = masterRow["PoliNumb"];
                paraList[2].Value = Convert.ToInt32(masterRow["InsuID"]);
                paraList[3].Value = 0;

                this.datalibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, queryString, paraList);
                // Any count above 0 is reported as a duplicate.
                polCount = System.Convert.ToInt16(paraList[3].Value);

                if (polCount > 0)
                {
                    errorType = 0;
                    fieldID = 1;
                    columnName = "PolicyNo";
                    // With these values the message reads "0~1~PolicyNo~Duplicate Policy Number.".
                    resultStatus = errorType + "~" + fieldID + "~" + columnName + "~Duplicate Policy Number.";
                    bralerioErrorCol.Add(resultStatus);
                }

                // Policy FUP date should be later than the last premium deposit Due To date
                if (masterRow["PoliKey"] != null)
                {
                    // MAX without GROUP BY returns one row even when the policy has no deposits,
                    // with a NULL value. Rows[0] therefore exists below, and a new policy with key
                    // 0 gets an empty value that skips the check.
                    sql = "Select max(DueTo) as [LastPremdate]  from " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPremDepo where PoliKey =" + Convert.ToInt32(masterRow["PoliKey"]);
                    DataTable data = this.datalibrary.GetDataTable(trans, sql);

                    // Both the last deposit date and FUPDate must be present for the comparison;
                    // otherwise the check passes silently.
                    if (data.Rows[0]["LastPremdate"].ToString() != string.Empty && masterRow["FUPDate"] != System.DBNull.Value)
                    {
                        // Equal dates count as a conflict, so the FUP date must be strictly later
                        // than the last deposit's DueTo. The message shows that date as dd/MM/yyyy
                        // and puts a line break before the request for a valid FUP date.
                        if (Convert.ToDateTime(data.Rows[0]["LastPremdate"].ToString()) >= Convert.ToDateTime(masterRow["FUPDate"]))
                        {
                            // Error type 0 (ErrorTypes.Error) is added, so SaveMasterDetails
                            // refuses the save, as it does for a duplicate number.
                            errorType = 0;
                            fieldID = 1;
                            columnName = "FUPDate";
                            resultStatus = "Premium Deposit entry already done upto " + Convert.ToDateTime(data.Rows[0]["LastPremdate"].ToString()).ToString("dd/MM/yyyy") + "\n Please enter valid FUP Date";
                            resultStatus = errorType + "~" + fieldID + "~" + columnName + "~" + resultStatus;
                            bralerioErrorCol.Add(resultStatus);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.ValidatePolicyData() " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.InsurerPolicy.ValidatePolicyData() " + ex.Message, ex);
            }

        }

        /// <summary>
        /// Counts how many stored schedule premiums fall before the FUP date, for rebuilding the
        /// deposits of an existing policy. Without CommDate it returns 0, and without FUPDate it
        /// counts every schedule row of the policy. Otherwise it counts rows due on or after
        /// CommDate and strictly before FUPDate: with due dates at months 0, 3, 6 and 9 after
        /// commencement and FUPDate at month 9, the count is 3.
        /// </summary>
        private int GetNoOfPremAdjusted(int polikey, DataRow masterRow)
        {
            int numbOfPremAdjusted = 0;
            string query = "";

            try
            {
                if (masterRow["CommDate"] != null && masterRow["CommDate"] != System.DBNull.Value)
                {
                    if (masterRow["FUPDate"] == null || masterRow["FUPDate"] == System.DBNull.Value)
                    {
                        query = "SELECT COUNT(PoliPremID) FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliPremSche WHERE PoliKey = " + polikey;
                    }
                    else
                    {
                        // Dates are written as dd/MMM/yyyy with the invariant culture, so the
                        // month abbreviation is English whatever the current culture is.
                        query = "SELECT COUNT(PoliPremID) FROM " + Bralerio.Shared.VMGold.DBSettings.AppDBName(this.datalibrary.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".UXPoliPremSche WHERE PoliKey = " + polikey + " AND DueDate >= '" + Convert.ToDateTime(masterRow["CommDate"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' AND DueDate < '" + Convert.ToDateTime(masterRow["FUPDate"]).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                    }
                    // The query runs without the transaction, after SaveMasterDetails has
                    // committed, so it sees the schedule just saved.
                    numbOfPremAdjusted = Convert.ToInt32(this.datalibrary.ExecuteScalar(CommandType.Text, query));
                }
            }
            catch
            {
                throw;
            }

            return numbOfPremAdjusted;
        }
    }
}
