/*
 * Exercises PremiumDepositsMaster. Each test inserts a yearly policy whose FUP date is Due with
 * 10000 paid, then saves deposits with a details set. That set holds a ULIP transaction, its fund
 * units, a commission receivable, and the policy's new FUP date, due date and total. The tests
 * check that a save advances the policy and a delete reverts it, and that commission already
 * received blocks both dishonour and delete. They also check that naming an earlier deposit as
 * dishonoured removes its receivable and units. Where units cannot be reversed because a
 * withdrawal took them, the master is expected to finish its work and then throw an exception
 * carrying one warning.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.MI.Tests
{
	public class PremiumDepositTests
	{
		private static readonly DateTime CommDate = new DateTime(2024, 4, 1);
		private static readonly DateTime Due = new DateTime(2025, 4, 1);
		private readonly DataLib lib = Db.NewDataLib();
		private readonly PremiumDepositsMaster deposits = new PremiumDepositsMaster();
		/// <summary>
		/// A unique policy number lets the key list be filtered to this test's deposits.
		/// </summary>
		private readonly string number = Db.Unique("D");
		private readonly int policy;
		private readonly int fund;

		public PremiumDepositTests()
		{
			deposits.DataLibrary = lib;
			// The policy starts with FUP on Due and 10000 paid, the values a delete must restore.
			policy = Db.Insert("UXPolicy", "PoliNumb", number, "CommDate", CommDate, "PaymMode", "Y", "FUPDate", Due, "TotaPremPaid", 10000m);
			fund = Db.Insert("UXFund", "FundName", "Growth");
		}

		private DataRow NewDeposit(DateTime due)
		{
			// Key 0 gives a blank row, and a DishonouredPremDepoKey of 0 names no earlier deposit.
			DataRow row = deposits.GetMasterRow(0);
			row["PoliKey"] = policy;
			row["DueFrom"] = due;
			row["DueTo"] = due;
			row["NumbOfPrem"] = 1;
			row["DateOfPaym"] = due;
			row["Premium"] = 10000m;
			row["TotaAmou"] = 10000m;
			row["TranType"] = "P";
			row["Dishonoured"] = 0;
			row["DishonouredPremDepoKey"] = 0;
			row["ModeofPaym"] = 2;
			row["PaymMode"] = "Y";
			row["ModiBy"] = 1;
			return row;
		}

		/// <summary>The deposit's units, its commission receivable and the policy's new dates and total.</summary>
		private DataSet Details(DateTime due, double units)
		{
			DataSet details = new DataSet();
			DataTable tran = details.Tables.Add("UlipTransaction");
			foreach (string column in new[] { "TranID", "PoliKey", "TranTypeId", "Amount", "SwitchFee", "PremDepoKey", "CBFriz", "ModiBy" })
				tran.Columns.Add(column, typeof(int));
			tran.Columns.Add("TranDate", typeof(DateTime));
			tran.Columns.Add("Remarks", typeof(string));
			// TranID and PremDepoKey start null. The test expects the save to link this
			// transaction to the new deposit's key.
			DataRow tranRow = tran.Rows.Add(DBNull.Value, policy, 2, 10000, 0, DBNull.Value, DBNull.Value, 1);
			tranRow["TranDate"] = due;
			DataTable funds = details.Tables.Add("UlipDetailTable");
			funds.Columns.Add("FundId", typeof(int));
			funds.Columns.Add("Fund", typeof(string));
			funds.Columns.Add("Units", typeof(double));
			funds.Columns.Add("CBUnits", typeof(double));
			funds.Rows.Add(fund, "Growth", units, 0d);
			DataTable receivable = details.Tables.Add("CommissionReceivable");
			receivable.Columns.Add("DueDate", typeof(DateTime));
			receivable.Columns.Add("Premium", typeof(double));
			receivable.Columns.Add("PoliYear", typeof(short));
			receivable.Columns.Add("CommReceivable", typeof(double));
			// A receivable of 500 on a premium of 10000 for policy year 2.
			receivable.Rows.Add(due, 10000d, 2, 500d);
			DataTable policyDetail = details.Tables.Add("PolicyDetail");
			policyDetail.Columns.Add("PoliKey", typeof(int));
			policyDetail.Columns.Add("FUPDate", typeof(DateTime));
			policyDetail.Columns.Add("DueDate", typeof(DateTime));
			policyDetail.Columns.Add("PoliStatCode", typeof(short));
			policyDetail.Columns.Add("TotaPremPaid", typeof(decimal));
			policyDetail.Columns.Add("PaymMode", typeof(string));
			policyDetail.Columns.Add("CommDate", typeof(DateTime));
			// Moves the FUP and due dates a year past the deposit's due date and raises the total
			// from 10000 to 20000.
			policyDetail.Rows.Add(policy, due.AddYears(1), due.AddYears(1), 1, 20000m, "Y", CommDate);
			return details;
		}

		private int Save(DataRow row, DataSet details)
		{
			Assert.True(deposits.SaveMasterDetails(row, details));
			// The highest key for the policy is taken as the deposit just saved.
			return (int)Db.Scalar("SELECT max(PremDepoKey) FROM dbo.UXPremDepo WHERE PoliKey = @p0", policy);
		}

		private int ReceivableOf(int deposit)
		{
			return (int)Db.Scalar("SELECT ReceivableID FROM dbo.UXCommReceivable WHERE PremDepoKey = @p0", deposit);
		}

		[Fact]
		public void SavedDepositReadsBackWithItsUnitsAndThePolicyUpdated()
		{
			Assert.True(deposits.SaveMasterDetails(NewDeposit(Due), Details(Due, 50)));

			// Only one deposit exists for this policy number, so the first match in the filtered
			// key list is the one just saved.
			int key = (int)deposits.GetMasterKeyData("PoliNumb").Select("PoliNumb = '" + number + "'")[0]["PremDepoKey"];
			DataRow saved = deposits.GetMasterRow(key);
			Assert.Equal(10000m, saved["Premium"]);
			Assert.Equal(20000m, saved["TotaPremPaid"]);
			Assert.Equal(Due.AddYears(1), Db.Scalar("SELECT FUPDate FROM dbo.UXPolicy WHERE PoliKey = @p0", policy));
			Assert.Equal(500, Db.Scalar("SELECT CommReceivable FROM dbo.UXCommReceivable WHERE PremDepoKey = @p0", key));
			DataSet ulip = deposits.GetMasterDetailData(Db.Parameters("PremDepoKey", key));
			Assert.Equal(key, ulip.Tables["UlipTransaction"].Rows[0]["PremDepoKey"]);
			// The units read back as decimal 50, though the details column held a double.
			Assert.Equal(50m, ulip.Tables["UlipDetailTable"].Rows[0]["Units"]);
		}

		[Fact]
		public void DeleteRemovesTheDepositAndRevertsThePolicy()
		{
			int key = Save(NewDeposit(Due), Details(Due, 50));

			Assert.True(deposits.DeleteMaster(key));

			Assert.Equal(DataRowState.Detached, deposits.GetMasterRow(key).RowState);
			// The delete puts FUP back to Due and the total back to 10000, and removes the
			// deposit's ULIP transaction.
			Assert.Equal(Due, Db.Scalar("SELECT FUPDate FROM dbo.UXPolicy WHERE PoliKey = @p0", policy));
			Assert.Equal(10000m, Db.Scalar("SELECT TotaPremPaid FROM dbo.UXPolicy WHERE PoliKey = @p0", policy));
			Assert.Null(Db.Scalar("SELECT TranID FROM dbo.UXUlipTran WHERE PoliKey = @p0", policy));
		}

		[Fact]
		public void CommissionReceivedBlocksDishonourAndDelete()
		{
			int key = Save(NewDeposit(Due), Details(Due, 50));
			// A receipt against the deposit's receivable is what blocks both changes below.
			Db.Insert("UXCommReceived", "ReceivableID", ReceivableOf(key), "CommReceived", 500d);
			DataRow row = deposits.GetMasterRow(key);
			row["Dishonoured"] = 1;

			var dishonour = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => deposits.SaveMasterDetails(row, Details(Due, 50)));
			var delete = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => deposits.DeleteMaster(key));

			Assert.Contains("Commission received", dishonour.Message);
			Assert.Contains("Commission received", delete.Message);
			// The refused dishonour leaves the flag at 0.
			Assert.Equal((short)0, Db.Scalar("SELECT Dishonoured FROM dbo.UXPremDepo WHERE PremDepoKey = @p0", key));
		}

		[Fact]
		public void NamingAnEarlierDepositDishonoursItAndReversesItsUnits()
		{
			int earlier = Save(NewDeposit(Due), Details(Due, 50));
			DataRow again = NewDeposit(Due);
			// Naming the earlier deposit dishonours it. The new entry carries no ULIP transaction
			// of its own, hence the cleared table.
			again["DishonouredPremDepoKey"] = earlier;
			DataSet details = Details(Due, 0);
			details.Tables["UlipTransaction"].Clear();

			Save(again, details);

			Assert.Equal((short)1, Db.Scalar("SELECT Dishonoured FROM dbo.UXPremDepo WHERE PremDepoKey = @p0", earlier));
			Assert.Null(Db.Scalar("SELECT ReceivableID FROM dbo.UXCommReceivable WHERE PremDepoKey = @p0", earlier));
			Assert.Null(Db.Scalar("SELECT TranID FROM dbo.UXUlipTran WHERE PremDepoKey = @p0", earlier));
		}

		[Fact]
		public void NewDishonouredMonthlyEntryCountsThePremiumsSinceCommencement()
		{
			DataRow row = NewDeposit(Due);
			row["Dishonoured"] = 1;
			row["Premium"] = 1000m;
			DataSet details = Details(Due, 0);
			details.Tables["PolicyDetail"].Rows[0]["PaymMode"] = "M";
			// Monthly mode over 20 years since commencement gives 20 × 12 premiums of 1000, an
			// expected total of 240000, which replaces the 20000 in the PolicyDetail row.
			details.Tables["PolicyDetail"].Rows[0]["CommDate"] = Due.AddYears(-20);

			Save(row, details);

			Assert.Equal(240000m, Db.Scalar("SELECT TotaPremPaid FROM dbo.UXPolicy WHERE PoliKey = @p0", policy));
		}

		/// <summary>A deposit of 100 units, 80 of which a later withdrawal takes, so they cannot be reversed.</summary>
		private int DepositWithWithdrawnUnits()
		{
			int key = Save(NewDeposit(Due), Details(Due, 100));
			// A withdrawal master on the same DataLib takes 80 of the 100 units a day after Due.
			InsurerUlipWithdrawalMaster withdrawals = new InsurerUlipWithdrawalMaster();
			withdrawals.DataLibrary = lib;
			DataRow withdrawal = withdrawals.GetMasterRow(0);
			withdrawal["PoliKey"] = policy;
			withdrawal["TranDate"] = Due.AddDays(1);
			withdrawal["TranTypeId"] = 3;
			withdrawal["ModiBy"] = 1;
			// Reuses the deposit details builder with -80 units as the withdrawal's set.
			DataSet units = Details(Due, -80);
			Assert.True(withdrawals.SaveMasterDetails(withdrawal, units));
			return key;
		}

		[Fact]
		public void UnitsThatCannotBeReversedBecomeAnAdjustmentWithAWarning()
		{
			int key = DepositWithWithdrawnUnits();
			int tranId = (int)Db.Scalar("SELECT TranID FROM dbo.UXUlipTran WHERE PremDepoKey = @p0", key);

			// The delete completes and then throws one error sourced FundRow. The deposit row
			// reads back detached, and its ULIP transaction is kept as type 5 with no deposit key
			// and a remark.
			var warning = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => deposits.DeleteMaster(key));

			Assert.Equal(1, warning.Errors.Count);
			foreach (Error error in warning.Errors)
				Assert.Equal("FundRow", error.ErrorSource);
			Assert.Equal(DataRowState.Detached, deposits.GetMasterRow(key).RowState);
			Assert.Equal((short)5, Db.Scalar("SELECT TranTypeId FROM dbo.UXUlipTran WHERE TranID = @p0 AND PremDepoKey IS NULL", tranId));
			Assert.Equal("From Deleted premium deposit entry", Db.Scalar("SELECT Remarks FROM dbo.UXUlipTran WHERE TranID = @p0", tranId));
		}

		[Fact]
		public void DishonouringUnitsThatCannotBeReversedWarnsAfterSaving()
		{
			int key = DepositWithWithdrawnUnits();
			DataRow again = NewDeposit(Due);
			again["DishonouredPremDepoKey"] = key;
			DataSet details = Details(Due, 0);
			details.Tables["UlipTransaction"].Clear();

			var warning = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => deposits.SaveMasterDetails(again, details));

			Assert.Equal(1, warning.Errors.Count);
			foreach (Error error in warning.Errors)
				Assert.Equal("Dishonoured", error.ErrorSource);
			// The exception comes after the save, so the earlier deposit is already flagged
			// dishonoured.
			Assert.Equal((short)1, Db.Scalar("SELECT Dishonoured FROM dbo.UXPremDepo WHERE PremDepoKey = @p0", key));
		}
	}
}
