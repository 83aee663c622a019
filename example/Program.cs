// Uses the library as a business layer does, on the SQL Server stand-in: saves a policy, records a
// premium deposit and a commission receipt for it, and prints what the masters read back.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;

class Program
{
	/// <summary>
	/// One commencement date drives every date below: the schedule's dues, the deposit's due date
	/// (one year on) and the next follow-up (two years on).
	/// </summary>
	static readonly DateTime CommDate = new DateTime(2024, 4, 1);

	static void Main()
	{
		// All three masters and the Insert helper share this DataLib and so its single connection.
		DataLib lib = new DataLib(StandInFactory.Instance, StandInFactory.ConnectionString);

		// The lookup rows the policy uses: its insurer, its product and the product's commission rate.
		int insurer = Insert(lib, "UXInsurer", "InsuID", "InsuShorName", SqlDbType.VarChar, "LIC");
		// The product row points at the insurer key just read back, and the rate row at the
		// product key.
		int product = Insert(lib, "UXProduct", "ProdID", "InsuID", SqlDbType.Int, insurer);
		Insert(lib, "UXCommRate", "ProdID", "ProdID", SqlDbType.Int, product);
		// A rate of 25 for policy year 2 matches the receivable row further down: 10000 premium ×
		// 25 / 100 = 2500.
		lib.ExecuteNonQuery(null, CommandType.Text, "UPDATE dbo.UXCommRate SET PoliYear = 2, CommRate = 25 WHERE ProdID = @ProdID",
			new IDbDataParameter[] { new SqlParameter("@ProdID", product) });

		// A new policy with a yearly premium schedule; its first premium is already paid.
		InsurerPolicyMaster policies = new InsurerPolicyMaster();
		policies.DataLibrary = lib;
		// Ticks modulo 100000000 keep the number to at most eight digits after "EX". The number
		// has no quote, so it can sit inside the Select filters below.
		string number = "EX" + DateTime.Now.Ticks % 100000000;
		DataRow policy = policies.GetMasterRow(0);
		policy["PoliKey"] = 0;
		policy["PoliNumb"] = number;
		policy["InsuID"] = insurer;
		policy["ProdID"] = product;
		policy["CommDate"] = CommDate;
		policy["Term"] = 10;
		policy["PremTerm"] = 10;
		policy["PaymMode"] = "Y";
		policy["FUPDate"] = CommDate.AddYears(1);
		policy["CompDate"] = CommDate;
		policy["PoliStatCode"] = 1;
		policy["ModiBy"] = 1;
		policy["IsECS"] = false;
		policy["premAjdusted"] = 1;
		DBParameters newPolicy = new DBParameters();
		newPolicy.Add(new DBParameter("PoliKey", 0));
		newPolicy.Add(new DBParameter("ProdID", product));
		// The detail tables for a new policy of this product are asked for with key 0, and the
		// premium schedule is then taken from them by name.
		DataSet policyDetails = policies.GetMasterDetailData(newPolicy);
		DataTable schedule = policyDetails.Tables["PremiumScheduleData"];
		// Year 0 and year 1 give dues on the commencement date and on its first anniversary. The
		// deposit below pays the second of these.
		for (int year = 0; year < 2; year++)
		{
			DataRow due = schedule.NewRow();
			due["DueDate"] = CommDate.AddYears(year);
			due["PaymMode"] = "Y";
			// These column names, spaces included, must match the columns of the table the master
			// returned, or the assignment throws.
			due["Commissionable Premium"] = 10000m;
			due["Taxable Premium"] = 10000m;
			due["Annual Premium"] = 10000m;
			schedule.Rows.Add(due);
		}
		policies.SaveMasterDetails(policy, policyDetails);
		// The new key is found by filtering the key list on the policy number. An empty result
		// makes [0] throw IndexOutOfRangeException.
		int poliKey = (int)policies.GetMasterKeyData("PoliNumb").Select("PoliNumb = '" + number + "'")[0]["PoliKey"];

		// The second year's premium, with the commission receivable on it.
		PremiumDepositsMaster deposits = new PremiumDepositsMaster();
		deposits.DataLibrary = lib;
		DateTime dueDate = CommDate.AddYears(1);
		DataRow deposit = deposits.GetMasterRow(0);
		deposit["PoliKey"] = poliKey;
		deposit["DueFrom"] = dueDate;
		deposit["DueTo"] = dueDate;
		deposit["NumbOfPrem"] = 1;
		deposit["DateOfPaym"] = dueDate;
		deposit["Premium"] = 10000m;
		deposit["TotaAmou"] = 10000m;
		deposit["TranType"] = "P";
		deposit["Dishonoured"] = 0;
		deposit["DishonouredPremDepoKey"] = 0;
		deposit["ModeofPaym"] = 2;
		deposit["PaymMode"] = "Y";
		deposit["ModiBy"] = 1;
		// The deposit's details are built by hand as two named tables: the commission receivable
		// on this premium and the new state of the policy.
		DataSet depositDetails = new DataSet();
		DataTable receivable = depositDetails.Tables.Add("CommissionReceivable");
		receivable.Columns.Add("DueDate", typeof(DateTime));
		receivable.Columns.Add("Premium", typeof(double));
		receivable.Columns.Add("PoliYear", typeof(short));
		receivable.Columns.Add("CommReceivable", typeof(double));
		receivable.Rows.Add(dueDate, 10000d, 2, 2500d);
		DataTable policyUpdate = depositDetails.Tables.Add("PolicyDetail");
		policyUpdate.Columns.Add("PoliKey", typeof(int));
		policyUpdate.Columns.Add("FUPDate", typeof(DateTime));
		policyUpdate.Columns.Add("DueDate", typeof(DateTime));
		policyUpdate.Columns.Add("PoliStatCode", typeof(short));
		policyUpdate.Columns.Add("TotaPremPaid", typeof(decimal));
		// The follow-up and due dates move to the second anniversary. TotaPremPaid is 20000: the
		// first premium of 10000 plus this one.
		policyUpdate.Rows.Add(poliKey, dueDate.AddYears(1), dueDate.AddYears(1), 1, 20000m);
		deposits.SaveMasterDetails(deposit, depositDetails);

		// The commission received on that premium, on a new bill.
		CommissionReceiptsMaster receipts = new CommissionReceiptsMaster();
		receipts.DataLibrary = lib;
		// Sorting by DueDate descending puts the latest receivable for this policy first. That is
		// the one the code takes as the receivable the deposit created.
		DataRow[] receivables = receipts.GetMasterKeyData("DueDate").Select("PoliNumb = '" + number + "'", "DueDate DESC");
		DataRow receipt = receipts.GetMasterRow(receivables[0]["ReceivableID"]);
		// The whole 2500 receivable is recorded as received.
		receipt["CommReceived"] = 2500d;
		receipt["ModiBy"] = 1;
		receipt["Remarks"] = "Bill " + number;
		DataSet bill = new DataSet();
		// CommissionBillMaster.SaveMaster reads the BillCode, AgenID and BillDate columns. The
		// bill is coded "B" plus the policy number and dated 20 days after the due date.
		DataTable billTable = bill.Tables.Add("CommissionBillMasterTable");
		billTable.Columns.Add("BillCode", typeof(string));
		billTable.Columns.Add("AgenID", typeof(int));
		billTable.Columns.Add("BillDate", typeof(DateTime));
		billTable.Rows.Add("B" + number, 1, dueDate.AddDays(20));
		receipts.SaveMasterDetails(receipt, bill);

		// The policy is read again after all three saves, so the printed follow-up date and total
		// paid are what the deposit's PolicyDetail update left.
		DataRow savedPolicy = policies.GetMasterRow(poliKey);
		Console.WriteLine("Policy {0}: key {1}, commenced {2:dd MMM yyyy}, FUP date {3:dd MMM yyyy}, total premium paid {4}",
			savedPolicy["PoliNumb"], poliKey, savedPolicy["CommDate"], savedPolicy["FUPDate"], savedPolicy["TotaPremPaid"]);
		// Each deposit of this policy is found in the key list, then read in full by its
		// PremDepoKey.
		foreach (DataRow key in deposits.GetMasterKeyData("DueFrom").Select("PoliNumb = '" + number + "'"))
		{
			DataRow saved = deposits.GetMasterRow(key["PremDepoKey"]);
			Console.WriteLine("Premium deposit {0}: due {1:dd MMM yyyy} to {2:dd MMM yyyy}, premium {3}, type {4}",
				saved["PremDepoKey"], saved["DueFrom"], saved["DueTo"], saved["Premium"], saved["TranType"]);
		}
		// The receipt is read again by the same ReceivableID to show the received ID and bill ID
		// assigned on save.
		DataRow savedReceipt = receipts.GetMasterRow(receivables[0]["ReceivableID"]);
		Console.WriteLine("Commission receipt {0}: receivable {1} of {2} due {3:dd MMM yyyy}, received {4} on bill {5}, reconciled {6}",
			savedReceipt["ReceivedID"], savedReceipt["ReceivableID"], savedReceipt["CommReceivable"], savedReceipt["DueDate"],
			savedReceipt["CommReceived"], savedReceipt["CommBillID"], Convert.ToBoolean(savedReceipt["IsReco"]));
	}

	/// <summary>Inserts a lookup row with one column set and gives its key.</summary>
	static int Insert(DataLib lib, string table, string key, string column, SqlDbType type, object value)
	{
		SqlParameter parameter = new SqlParameter("@Value", type);
		parameter.Value = value;
		lib.ExecuteNonQuery(null, CommandType.Text, "INSERT INTO dbo." + table + " (" + column + ") VALUES (@Value)", new IDbDataParameter[] { parameter });
		// The new row's key is taken as the largest key in the table once the insert has run.
		return Convert.ToInt32(lib.ExecuteScalar(CommandType.Text, "SELECT max(" + key + ") FROM dbo." + table));
	}
}
