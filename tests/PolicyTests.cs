/*
 * Exercises InsurerPolicyMaster. The constructor inserts an insurer, a product starting before the
 * policies commence, one rider, one fund and a 25 percent first-year commission rate. NewPolicy
 * fills a blank master row and the details set read for key 0, the way a screen would. Tests save
 * through SaveMasterDetails, find the new key by scanning GetMasterKeyData for the policy number,
 * and read back through GetMasterRow, GetMasterDetailData or the tables directly. A save is
 * expected to build the premium deposit and commission receivable from the adjusted premium, and a
 * delete to remove the policy with its dependent rows.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.MI.Tests
{
	public class PolicyTests
	{
		private readonly DataLib lib = Db.NewDataLib();
		private readonly InsurerPolicyMaster master = new InsurerPolicyMaster();
		private readonly int insurer;
		private readonly int product;
		private readonly int rider;
		private readonly int fund;
		/// <summary>
		/// Commencement date. The FUP and due dates a year later, the premium schedule and the
		/// rider dates are all derived from it.
		/// </summary>
		private static readonly DateTime CommDate = new DateTime(2024, 4, 1);

		public PolicyTests()
		{
			master.DataLibrary = lib;
			insurer = Db.Insert("UXInsurer", "InsuShorName", "LIC");
			// The product starts before CommDate, so new policies are valid unless a test moves
			// the start later.
			product = Db.Insert("UXProduct", "InsuID", insurer, "ProdShorName", "Endowment", "StarDate", new DateTime(2020, 1, 1));
			rider = Db.Insert("UXRider", "ProdID", product, "RideShorName", "Accident");
			fund = Db.Insert("UXFund", "ProdID", product, "FundName", "Equity");
			// A rate of 25 for policy year 1 means a commissionable premium of 10000 yields a
			// receivable of 2500.
			Db.Insert("UXCommRate", "ProdID", product, "PoliYear", 1, "CommRate", 25.0);
		}

		/// <summary>A new policy's row and details as a screen fills them in: one premium adjusted.</summary>
		internal static (DataRow, DataSet) NewPolicy(InsurerPolicyMaster master, int insurer, int product, string number)
		{
			// Key 0 gives a blank row, and PoliKey is set to 0 for a policy not yet saved.
			DataRow row = master.GetMasterRow(0);
			row["PoliKey"] = 0;
			row["PoliNumb"] = number;
			row["InsuID"] = insurer;
			row["ProdID"] = product;
			row["CommDate"] = CommDate;
			row["Term"] = 10;
			row["PremTerm"] = 5;
			row["PaymMode"] = "Y";
			row["FUPDate"] = CommDate.AddYears(1);
			row["DueDate"] = CommDate.AddYears(1);
			row["CompDate"] = CommDate;
			row["SumAssu"] = 100000m;
			row["PoliStatCode"] = 1;
			row["ModiBy"] = 1;
			row["IsECS"] = false;
			// With one premium adjusted, the tests expect the save to record one installment of
			// 10500 as the total paid, along with a deposit and its receivable.
			row["premAjdusted"] = 1;

			// Reading details for key 0 and the product gives empty detail tables, except that
			// RiderDetails lists the product's rider for the caller to select.
			DataSet details = master.GetMasterDetailData(Db.Parameters("PoliKey", 0, "ProdID", product));
			DataTable schedule = details.Tables["PremiumScheduleData"];
			// Two yearly schedule rows, one at commencement and one a year later.
			for (int year = 0; year < 2; year++)
				schedule.Rows.Add(ScheduleRow(schedule, CommDate.AddYears(year)));
			return (row, details);
		}

		private static DataRow ScheduleRow(DataTable schedule, DateTime dueDate)
		{
			DataRow row = schedule.NewRow();
			row["DueDate"] = dueDate;
			row["PaymMode"] = "Y";
			// The commissionable premium of 10000 drives the commission; the installment of 10500
			// is the basic premium plus the rider premium.
			row["Basic Premium"] = 10000m;
			row["Rider Premium"] = 500m;
			row["Commissionable Premium"] = 10000m;
			row["Taxable Premium"] = 10500m;
			row["Installment Premium"] = 10500m;
			row["Annual Premium"] = 10500m;
			return row;
		}

		private int KeyOf(string number)
		{
			foreach (DataRow key in master.GetMasterKeyData("PoliNumb").Rows)
			{
				// Returns 0 when the number is missing from the key list, as it is after a delete.
				if ((string)key["PoliNumb"] == number) return (int)key["PoliKey"];
			}
			return 0;
		}

		private int SaveNew(string number)
		{
			(DataRow row, DataSet details) = NewPolicy(master, insurer, product, number);
			Assert.True(master.SaveMasterDetails(row, details));
			return KeyOf(number);
		}

		private DataSet DetailsOf(int key)
		{
			return master.GetMasterDetailData(Db.Parameters("PoliKey", key, "ProdID", product));
		}

		[Fact]
		public void NewPolicyWithDetailsSavesAndReadsBack()
		{
			string number = Db.Unique("P");
			(DataRow row, DataSet details) = NewPolicy(master, insurer, product, number);
			// Switching ECS on makes the mandate fields and the ECS row below part of the save.
			row["IsECS"] = true;
			row["AccoNumb"] = "ACC1";
			row["Bank"] = "SBI";
			row["Branch"] = "Fort";
			row["MandExpiDate"] = new DateTime(2030, 1, 1);
			details.Tables["ECSDetails"].Rows.Add("APR", new DateTime(2025, 4, 5));
			DataRow riderRow = details.Tables["RiderDetails"].Rows[0];
			riderRow["Select"] = true;
			riderRow["RowStatus"] = 1;
			riderRow["CommDate"] = CommDate;
			riderRow["RiderSum"] = 50000m;
			riderRow["RiderPrem"] = 500m;
			riderRow["RiderTerm"] = 10;
			riderRow["RiderPPT"] = 5;
			details.Tables["CashFlowDetails"].Rows.Add(1, new DateTime(2029, 4, 1), 20000m, "S", "Survival");
			details.Tables["AnnuityDetails"].Rows.Add(DBNull.Value, 1000m, new DateTime(2034, 4, 1), new DateTime(2044, 4, 1), "Y", 800m, 10m, DBNull.Value, "annuity");
			DataTable additional = details.Tables["AdditionalInfo"];
			// AdditionalInfo takes a column the test adds itself, and the test expects it stored
			// and read back under the same name.
			additional.Columns.Add("Agent Code", typeof(string));
			DataRow info = additional.NewRow();
			info["RowStatus"] = 1;
			info["Agent Code"] = "AG7";
			additional.Rows.Add(info);
			// ULIPFundStatus is not among the details read for key 0, so the test builds it with
			// 100 units in the product's fund.
			DataTable units = new DataTable("ULIPFundStatus");
			units.Columns.Add("RowStatus", typeof(byte));
			units.Columns.Add("FundId", typeof(int));
			units.Columns.Add("FundName", typeof(string));
			units.Columns.Add("UnitsAdjusted", typeof(double));
			units.Columns.Add("CloseBal", typeof(double));
			units.Columns.Add("TranDate", typeof(DateTime));
			units.Rows.Add(1, fund, "Equity", 100d, 100d, CommDate);
			details.Tables.Add(units);
			details.Tables["PolicyAvailableUlipFunds"].Rows.Add(fund, "Equity", 100m);

			Assert.True(master.SaveMasterDetails(row, details));

			int key = KeyOf(number);
			DataRow saved = master.GetMasterRow(key);
			Assert.Equal(number, saved["PoliNumb"]);
			Assert.Equal(1, Convert.ToInt32(saved["IsValidRecord"]));
			Assert.Equal(true, saved["IsECS"]);
			// The total paid is the one adjusted installment, 10500.
			Assert.Equal(10500m, saved["TotaPremPaid"]);
			DataSet read = master.GetMasterDetailData(Db.Parameters("PoliKey", key, "ProdID", product));
			DataRow savedRider = read.Tables["RiderDetails"].Rows[0];
			Assert.Equal(true, savedRider["Select"]);
			// Rider expiry is commencement plus the 10-year rider term. The premium end date is
			// the day before commencement plus the 5-year paying term.
			Assert.Equal(new DateTime(2034, 4, 1), savedRider["RideExpiDate"]);
			Assert.Equal(new DateTime(2029, 3, 31), savedRider["RidePremEndDate"]);
			Assert.Single(read.Tables["CashFlowDetails"].Rows);
			Assert.Equal("annuity", read.Tables["AnnuityDetails"].Rows[0]["Remarks"]);
			Assert.Equal("APR", read.Tables["ECSDetails"].Rows[0]["DueDate"]);
			Assert.Equal("AG7", read.Tables["AdditionalInfo"].Rows[0]["Agent Code"]);
			Assert.Equal(100m, read.Tables["PolicyAvailableUlipFunds"].Rows[0]["Allocation"]);
			Assert.Equal(2, read.Tables["PremiumScheduleData"].Rows.Count);
			// The fund status becomes a ULIP transaction flagged CBFriz 1, with 100
			// closing-balance units.
			Assert.Equal(100m, Db.Scalar("SELECT d.CBUnits FROM dbo.UXUlipTran t JOIN dbo.UXUlipTranDeta d ON d.TranId = t.TranID WHERE t.PoliKey = @p0 AND t.CBFriz = 1", key));
			// 25 percent of the commissionable 10000.
			Assert.Equal(2500, Db.Scalar("SELECT r.CommReceivable FROM dbo.UXPremDepo d JOIN dbo.UXCommReceivable r ON r.PremDepoKey = d.PremDepoKey WHERE d.PoliKey = @p0", key));
		}
		[Fact]
		public void EditSavesTheReadRowAgainAndRebuildsTheDeposit()
		{
			int key = SaveNew(Db.Unique("P"));
			object oldDeposit = Db.Scalar("SELECT PremDepoKey FROM dbo.UXPremDepo WHERE PoliKey = @p0", key);
			// Saving the very row that was read back, with its details, is treated as an edit.
			DataRow row = master.GetMasterRow(key);
			row["Remarks"] = "edited";

			Assert.True(master.SaveMasterDetails(row, DetailsOf(key)));

			Assert.Equal("edited", master.GetMasterRow(key)["Remarks"]);
			// The deposit is rebuilt rather than added: one deposit remains, and the old deposit
			// key no longer has a receivable.
			Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT count(*) FROM dbo.UXPremDepo WHERE PoliKey = @p0", key)));
			Assert.Equal(2, DetailsOf(key).Tables["PremiumScheduleData"].Rows.Count);
			Assert.Null(Db.Scalar("SELECT ReceivableID FROM dbo.UXCommReceivable WHERE PremDepoKey = @p0", oldDeposit));
		}

		[Fact]
		public void KeyListIsSortedByTheGivenColumn()
		{
			// Unique appends a rising number, but the A and Z prefixes decide the order, so the
			// number saved second must still sort first.
			string later = Db.Unique("Z");
			string earlier = Db.Unique("A");
			SaveNew(later);
			SaveNew(earlier);

			DataTable keys = master.GetMasterKeyData("PoliNumb");

			int earlierAt = -1, laterAt = -1;
			for (int i = 0; i < keys.Rows.Count; i++)
			{
				if ((string)keys.Rows[i]["PoliNumb"] == earlier) earlierAt = i;
				if ((string)keys.Rows[i]["PoliNumb"] == later) laterAt = i;
			}
			Assert.True(earlierAt >= 0 && earlierAt < laterAt);
		}

		[Fact]
		public void DeleteRemovesThePolicyAndItsDetails()
		{
			string number = Db.Unique("P");
			int key = SaveNew(number);
			object deposit = Db.Scalar("SELECT PremDepoKey FROM dbo.UXPremDepo WHERE PoliKey = @p0", key);
			// A receipt against the policy's first receivable and a ULIP transaction with a detail
			// row give the delete dependents beyond the policy's own details.
			int receipt = Db.Insert("UXCommReceived", "ReceivableID", Db.Scalar("SELECT min(ReceivableID) FROM dbo.UXCommReceivable WHERE PremDepoKey = @p0", deposit), "CommReceived", 2500);
			int tranId = Db.Insert("UXUlipTran", "PoliKey", key, "TranTypeId", (short)2);
			Db.Insert("UXUlipTranDeta", "TranId", tranId, "FundId", fund, "Units", 10m);

			Assert.True(master.DeleteMaster(key));

			// For a deleted key, GetMasterRow returns a detached row rather than throwing.
			Assert.Equal(DataRowState.Detached, master.GetMasterRow(key).RowState);
			Assert.Equal(0, KeyOf(number));
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT count(*) FROM dbo.UXPoliPremSche WHERE PoliKey = @p0", key)));
			Assert.Null(Db.Scalar("SELECT PremDepoKey FROM dbo.UXPremDepo WHERE PoliKey = @p0", key));
			Assert.Null(Db.Scalar("SELECT ReceivedID FROM dbo.UXCommReceived WHERE ReceivedID = @p0", receipt));
			Assert.Null(Db.Scalar("SELECT TranId FROM dbo.UXUlipTranDeta WHERE TranId = @p0", tranId));
			Assert.Null(Db.Scalar("SELECT TranID FROM dbo.UXUlipTran WHERE PoliKey = @p0", key));
		}

		[Fact]
		public void DuplicateNumberAtTheSameInsurerIsRefused()
		{
			string number = Db.Unique("P");
			SaveNew(number);
			(DataRow row, DataSet details) = NewPolicy(master, insurer, product, number);

			// Saving the same number again at the same insurer throws.
			var refused = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => master.SaveMasterDetails(row, details));

			Assert.Contains("Duplicate Policy Number", refused.Message);
		}

		[Fact]
		public void FupDateOnOrBeforeTheLastDepositIsRefused()
		{
			int key = SaveNew(Db.Unique("P"));
			DataRow row = master.GetMasterRow(key);
			// The first save already recorded a deposit for the adjusted premium, and moving FUP
			// back to commencement puts it on or before that deposit.
			row["FUPDate"] = CommDate;

			var refused = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => master.SaveMasterDetails(row, DetailsOf(key)));

			Assert.Contains("Premium Deposit entry already done", refused.Message);
			// The refused save leaves the stored FUP date unchanged.
			Assert.Equal(CommDate.AddYears(1), master.GetMasterRow(key)["FUPDate"]);
		}

		[Fact]
		public void PolicyCommencingBeforeTheProductStartsIsSavedAsNotValid()
		{
			// Starting the product one day after commencement still lets the policy save, but with
			// IsValidRecord 0.
			Db.Scalar("UPDATE dbo.UXProduct SET StarDate = @p0 WHERE ProdID = @p1", CommDate.AddDays(1), product);

			int key = SaveNew(Db.Unique("P"));

			Assert.Equal(0, Convert.ToInt32(master.GetMasterRow(key)["IsValidRecord"]));
		}

		[Fact]
		public void UnselectedRidersAndDeletedCashFlowsAreRemoved()
		{
			string number = Db.Unique("P");
			(DataRow row, DataSet details) = NewPolicy(master, insurer, product, number);
			DataRow riderRow = details.Tables["RiderDetails"].Rows[0];
			riderRow["Select"] = true;
			riderRow["RowStatus"] = 1;
			riderRow["CommDate"] = CommDate;
			riderRow["RiderTerm"] = 10;
			riderRow["RiderPPT"] = 5;
			details.Tables["CashFlowDetails"].Rows.Add(1, new DateTime(2029, 4, 1), 20000m, "S", "Survival");
			master.SaveMasterDetails(row, details);
			int key = KeyOf(number);
			DataSet saved = DetailsOf(key);
			// Unselecting the saved rider keeps its row with Select false, while RowStatus 3 on
			// the cash flow removes that row.
			saved.Tables["RiderDetails"].Rows[0]["Select"] = false;
			saved.Tables["CashFlowDetails"].Rows[0]["RowStatus"] = 3;

			Assert.True(master.SaveMasterDetails(master.GetMasterRow(key), saved));

			DataSet read = DetailsOf(key);
			Assert.Equal(false, read.Tables["RiderDetails"].Rows[0]["Select"]);
			Assert.Empty(read.Tables["CashFlowDetails"].Rows);
		}
	}
}
