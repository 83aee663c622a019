/*
 * Exercises CommissionReceiptsMaster against the database. Each test inserts an insurer and a
 * policy through Db, builds a premium deposit and a commission receivable, then saves a receipt
 * row together with a bill set and checks the stored rows. GetMasterRow, keyed by receivable,
 * gives the row a receipt is edited in, and SaveMasterDetails writes that row along with the bill.
 * Afterwards, IsReco on UXCommReceivable shows whether the receipt settled the receivable, judged
 * against any tolerance row the insurer has.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.MI.Tests
{
	public class CommissionReceiptTests
	{
		/// <summary>
		/// The policy's FUP date, every deposit and receivable, and each bill date all use this one
		/// date, so rows built by the different helpers line up with each other.
		/// </summary>
		private static readonly DateTime Due = new DateTime(2025, 4, 1);
		private readonly DataLib lib = Db.NewDataLib();
		private readonly CommissionReceiptsMaster receipts = new CommissionReceiptsMaster();
		/// <summary>
		/// Field initializers run before the constructor body, so the insurer key already exists
		/// when the constructor inserts the policy against it. xUnit builds a new instance for each
		/// test, so each test gets its own insurer and policy.
		/// </summary>
		private readonly int insurer = Db.Insert("UXInsurer", "InsuShorName", "HDFC");
		private readonly int policy;

		public CommissionReceiptTests()
		{
			// The master needs its DataLib before any read or save. Db reads and writes on its own
			// connections, apart from this DataLib.
			receipts.DataLibrary = lib;
			policy = Db.Insert("UXPolicy", "PoliNumb", Db.Unique("C"), "InsuID", insurer, "FUPDate", Due);
		}

		/// <summary>A premium deposit of the policy with one commission receivable, whose key it gives.</summary>
		internal static int Receivable(int policy, double commission)
		{
			// The deposit is inserted first because the receivable points at it through
			// PremDepoKey. Db.Insert returns the first column of the new row, which is its key.
			int deposit = Db.Insert("UXPremDepo", "PoliKey", policy, "DueFrom", Due, "DueTo", Due, "Premium", 10000m, "TranType", "P");
			return Db.Insert("UXCommReceivable", "PremDepoKey", deposit, "DueDate", Due, "Premium", 10000m, "PoliYear", 1, "CommReceivable", commission);
		}

		/// <summary>A details set holding a new commission bill.</summary>
		internal static DataSet Bill(string billCode)
		{
			DataSet details = new DataSet();
			// Each call gets a fresh bill code, so bills stay apart and a test can look up the
			// CommBillID the save created by that code.
			DataTable bill = details.Tables.Add("CommissionBillMasterTable");
			bill.Columns.Add("BillCode", typeof(string));
			bill.Columns.Add("AgenID", typeof(int));
			bill.Columns.Add("BillDate", typeof(DateTime));
			bill.Rows.Add(billCode, 7, Due);
			return details;
		}

		private DataRow Receipt(int receivable, double received)
		{
			// Starts from the row GetMasterRow gives for the receivable, so the receipt carries
			// that receivable's own key and columns. Only the amount, modifier and remarks are set
			// here.
			DataRow row = receipts.GetMasterRow(receivable);
			row["CommReceived"] = received;
			row["ModiBy"] = 1;
			row["Remarks"] = "cheque 1";
			return row;
		}

		private bool IsReconciled(int receivable)
		{
			// Reads the flag straight from the table rather than through the master, so it
			// reflects what the save stored.
			return Convert.ToBoolean(Db.Scalar("SELECT IsReco FROM dbo.UXCommReceivable WHERE ReceivableID = @p0", receivable));
		}

		[Fact]
		public void ReceiptWithABillAgainstAReceivableReadsBack()
		{
			// A receipt of 500 against a receivable of 500 matches exactly, so the receivable
			// reconciles without any tolerance row.
			int receivable = Receivable(policy, 500);
			string billCode = Db.Unique("B");

			Assert.True(receipts.SaveMasterDetails(Receipt(receivable, 500), Bill(billCode)));

			DataRow saved = receipts.GetMasterRow(receivable);
			// ReceivedID is DBNull until a receipt exists, so a value here shows that the save
			// created one.
			Assert.NotEqual(DBNull.Value, saved["ReceivedID"]);
			// The expected value is the int 500, so the stored amount reads back as a whole number
			// rather than the double that was set.
			Assert.Equal(500, saved["CommReceived"]);
			Assert.Equal(Db.Scalar("SELECT CommBillID FROM dbo.UXCommBillMast WHERE BillCode = @p0", billCode), saved["CommBillID"]);
			Assert.Equal("cheque 1", saved["Remarks"]);
			Assert.True(IsReconciled(receivable));
		}

		[Fact]
		public void ReceiptWithoutAReceivableRecordsTheDepositToo()
		{
			// Key 0 gives a blank row. With no receivable behind it, the row itself carries the
			// policy, deposit and receivable fields the save needs to record the deposit.
			DataRow row = receipts.GetMasterRow(0);
			row["PoliKey"] = policy;
			row["InsuID"] = insurer;
			row["DueDate"] = Due;
			row["DateOfPayment"] = Due;
			row["Premium"] = 10000m;
			row["TranType"] = "P";
			row["PaymMode"] = "Y";
			row["PoliYear"] = 2;
			row["CommReceivable"] = 500d;
			row["CommReceived"] = 500d;
			row["FUPDate"] = Due.AddYears(1);
			row["ModiBy"] = 1;

			Assert.True(receipts.SaveMasterDetails(row, Bill(Db.Unique("B"))));

			// The save writes the new receivable's key back into the row it was given, which is
			// how the test finds it.
			int receivable = (int)row["ReceivableID"];
			Assert.Equal(500, receipts.GetMasterRow(receivable)["CommReceived"]);
			Assert.Equal(policy, receipts.GetMasterRow(receivable)["PoliKey"]);
			// The policy's FUP date takes the row's value, a year after Due.
			Assert.Equal(Due.AddYears(1), Db.Scalar("SELECT FUPDate FROM dbo.UXPolicy WHERE PoliKey = @p0", policy));
		}

		[Fact]
		public void KeyListHoldsTheReceivables()
		{
			int receivable = Receivable(policy, 500);

			// The key list is sorted by DueDate, and filtering it on the new receivable's key must
			// match exactly one row.
			Assert.Single(receipts.GetMasterKeyData("DueDate").Select("ReceivableID = " + receivable));
		}

		[Fact]
		public void DeleteRemovesTheReceiptAndUnreconcilesTheReceivable()
		{
			int receivable = Receivable(policy, 500);
			receipts.SaveMasterDetails(Receipt(receivable, 500), Bill(Db.Unique("B")));

			Assert.True(receipts.DeleteMaster(receivable));

			// The receivable remains after the delete but reads back with no receipt, and its
			// IsReco flag is cleared.
			Assert.Equal(DBNull.Value, receipts.GetMasterRow(receivable)["ReceivedID"]);
			Assert.False(IsReconciled(receivable));
		}

		[Fact]
		public void ASecondOpenReceiptForTheReceivableIsRefused()
		{
			int receivable = Receivable(policy, 500);
			receipts.SaveMasterDetails(Receipt(receivable, 500), Bill(Db.Unique("B")));
			DataRow second = Receipt(receivable, 100);
			// Clearing ReceivedID turns the second row into a new receipt rather than an edit of
			// the first. The save refuses it while the first receipt stands.
			second["ReceivedID"] = DBNull.Value;

			var refused = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => receipts.SaveMasterDetails(second, Bill(Db.Unique("B"))));

			Assert.Contains("Commission already received", refused.Message);
		}

		[Fact]
		public void ReceivableIsReconciledWithinTheInsurersToleranceOnly()
		{
			// The insurer allows 5 above the receivable and nothing below it. A receipt of 505 is
			// 5 over and reconciles; 506 is 6 over and does not.
			Db.Insert("UXCommTolerance", "InsuID", insurer, "CommToleAmou", 5d, "IsPlusTole", (short)1, "IsMinuTole", (short)0);
			int within = Receivable(policy, 500);
			int past = Receivable(policy, 500);
			int under = Receivable(policy, 500);

			receipts.SaveMasterDetails(Receipt(within, 505), Bill(Db.Unique("B")));
			receipts.SaveMasterDetails(Receipt(past, 506), Bill(Db.Unique("B")));
			receipts.SaveMasterDetails(Receipt(under, 499), Bill(Db.Unique("B")));

			Assert.True(IsReconciled(within));
			Assert.False(IsReconciled(past));
			// A shortfall is not within tolerance when the insurer allows none below.
			Assert.False(IsReconciled(under));
		}

		[Fact]
		public void WithoutAToleranceRowOnlyTheFullAmountReconciles()
		{
			// A fractional commission is held in whole units.
			int full = Receivable(policy, 500.4);
			// This insurer has no tolerance row, so the margin is zero and 499 against 500 stays
			// unreconciled.
			int shortOf = Receivable(policy, 500);

			receipts.SaveMasterDetails(Receipt(full, 500), Bill(Db.Unique("B")));
			receipts.SaveMasterDetails(Receipt(shortOf, 499), Bill(Db.Unique("B")));

			Assert.True(IsReconciled(full));
			Assert.False(IsReconciled(shortOf));

			// A caller's row may hold the received amount with its fraction.
			int fraction = Receivable(policy, 500);
			DataRow own = Receipt(fraction, 0);
			// Clone copies only the schema, and a column's type can be changed only while its
			// table is empty, so CommReceived becomes decimal before ImportRow copies the read
			// values in. The test expects 500.5 against a receivable of 500 to reconcile with no
			// tolerance row.
			DataTable amounts = own.Table.Clone();
			amounts.Columns["CommReceived"].DataType = typeof(decimal);
			amounts.ImportRow(own);
			amounts.Rows[0]["CommReceived"] = 500.5m;
			Assert.True(receipts.SaveMasterDetails(amounts.Rows[0], Bill(Db.Unique("B"))));
			Assert.True(IsReconciled(fraction));
		}
	}
}
