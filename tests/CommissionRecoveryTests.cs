/*
 * Exercises CommissionRecoveryMaster. Each test inserts a policy and reconciled receipts against
 * receivables of 500, then saves recovery lines built the way the screen sends them, or deletes a
 * recovery. It then checks the IsReco flag, the deposit's Dishonoured flag and the stored recovery
 * columns. Whether a receivable is reconciled after a save or delete depends on the receipt net of
 * any recovery, compared with the receivable and allowing the insurer's tolerance row if there is
 * one. Recovery reads and deletes are keyed by ReceivedID.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.MI.Tests
{
	public class CommissionRecoveryTests
	{
		/// <summary>
		/// Cause codes written to RecoCaus. With ChequeDishonoured, the test expects the deposit's
		/// Dishonoured flag to follow the recovery.
		/// </summary>
		private const int ChequeDishonoured = 1, Miscellaneous = 2;
		private readonly DataLib lib = Db.NewDataLib();
		private readonly CommissionRecoveryMaster recoveries = new CommissionRecoveryMaster();
		private readonly int insurer = Db.Insert("UXInsurer", "InsuShorName", "ICICI");
		private readonly int policy;

		public CommissionRecoveryTests()
		{
			// Set before any call. Received reuses CommissionReceiptTests.Receivable to build the
			// deposit and receivable behind each receipt.
			recoveries.DataLibrary = lib;
			policy = Db.Insert("UXPolicy", "PoliNumb", Db.Unique("R"), "InsuID", insurer);
		}

		/// <summary>A reconciled receipt of the given amount against a receivable of 500.</summary>
		private int Received(double received)
		{
			int receivable = CommissionReceiptTests.Receivable(policy, 500);
			// Marking the receivable reconciled up front lets a test see the save or delete clear
			// or keep the flag. The UPDATE yields no value and is run only for its effect.
			Db.Scalar("UPDATE dbo.UXCommReceivable SET IsReco = 1 WHERE ReceivableID = @p0", receivable);
			// The returned key is the ReceivedID that every recovery read, save line and delete
			// here takes.
			return Db.Insert("UXCommReceived", "ReceivableID", receivable, "CommReceived", received);
		}

		/// <summary>The lines as the screen sends them: each one read, then selected or not.</summary>
		private (DataRow, DataSet) Lines(string billCode, params (int receivedId, bool select, int cause, double amount)[] lines)
		{
			// A null bill code gives a set with no bill table.
			DataSet details = billCode == null ? new DataSet() : CommissionReceiptTests.Bill(billCode);
			DataTable table = null;
			foreach ((int receivedId, bool select, int cause, double amount) in lines)
			{
				DataRow read = recoveries.GetMasterRow(receivedId);
				// The first line's read row supplies the schema. Its clone is renamed CommRecovery
				// and collects every line.
				if (table == null)
				{
					table = read.Table.Clone();
					table.TableName = "CommRecovery";
					details.Tables.Add(table);
				}
				// ImportRow copies the read values into the shared table, and the screen's choices
				// are then set on that copy, leaving the read row untouched.
				table.ImportRow(read);
				DataRow line = table.Rows[table.Rows.Count - 1];
				line["Select"] = select;
				line["RecoCaus"] = cause;
				line["RecoAmou"] = amount;
			}
			// The first line doubles as the master row. With no lines the table stays null and
			// this throws, so callers pass at least one line.
			return (table.Rows[0], details);
		}

		private object Column(string sql, int receivedId)
		{
			// Joins each receipt to its receivable and deposit, so the caller's SELECT list can
			// name columns of any of the three by alias.
			return Db.Scalar(sql + " FROM dbo.UXCommReceived r JOIN dbo.UXCommReceivable cr ON cr.ReceivableID = r.ReceivableID"
				+ " JOIN dbo.UXPremDepo d ON d.PremDepoKey = cr.PremDepoKey WHERE r.ReceivedID = @p0", receivedId);
		}

		private bool IsReconciled(int receivedId)
		{
			return Convert.ToBoolean(Column("SELECT cr.IsReco", receivedId));
		}

		[Fact]
		public void SelectedLinesAreRecordedWithTheBillAndUnselectedOnesCleared()
		{
			int recovered = Received(500);
			int cleared = Received(500);
			// Gives the second receipt an existing recovery of the whole 500. Leaving it
			// unselected then shows the save clearing a recovery rather than just skipping a line.
			Db.Scalar("UPDATE dbo.UXCommReceived SET CommRecoID = 1, RecoCaus = 2, RecoAmou = 500 WHERE ReceivedID = @p0", cleared);
			string billCode = Db.Unique("RB");
			(DataRow master, DataSet details) = Lines(billCode, (recovered, true, Miscellaneous, 500), (cleared, false, Miscellaneous, 0));

			Assert.True(recoveries.SaveMasterDetails(master, details));

			DataRow saved = recoveries.GetMasterRow(recovered);
			Assert.Equal(true, saved["Select"]);
			Assert.Equal(500d, saved["RecoAmou"]);
			Assert.Equal(Db.Scalar("SELECT CommBillID FROM dbo.UXCommBillMast WHERE BillCode = @p0", billCode), saved["RecoBillId"]);
			// 500 recovered from 500 received leaves 0 against a receivable of 500, so it is no
			// longer reconciled. The cleared receipt is back to 500 against 500 and stays
			// reconciled.
			Assert.False(IsReconciled(recovered));
			Assert.Equal(false, recoveries.GetMasterRow(cleared)["Select"]);
			Assert.True(IsReconciled(cleared));
		}

		[Fact]
		public void KeyListHoldsTheReceipts()
		{
			int received = Received(500);

			// The key list is sorted by the bracketed PoliNumb column and must hold exactly one
			// row for the new receipt.
			Assert.Single(recoveries.GetMasterKeyData("[PoliNumb]").Select("ReceivedID = " + received));
		}

		[Fact]
		public void DeleteClearsTheRecoveryAndReconcilesABalancedReceivable()
		{
			int received = Received(500);
			(DataRow master, DataSet details) = Lines(Db.Unique("RB"), (received, true, Miscellaneous, 500));
			// A refused delete rolls back, so the next save on the same DataLib goes through.
			Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => recoveries.DeleteMaster(0));
			Assert.True(recoveries.SaveMasterDetails(master, details));

			// Deleting by ReceivedID clears the recovery columns, putting the receipt back to 500
			// against 500, which reconciles.
			Assert.True(recoveries.DeleteMaster(received));

			Assert.Equal(DBNull.Value, recoveries.GetMasterRow(received)["RecoCaus"]);
			Assert.True(IsReconciled(received));
		}

		[Fact]
		public void ChequeDishonourSetsTheDepositFlagAndItsDeleteClearsIt()
		{
			int received = Received(500);
			(DataRow master, DataSet details) = Lines(Db.Unique("RB"), (received, true, ChequeDishonoured, 500));

			recoveries.SaveMasterDetails(master, details);
			// Dishonoured is a short on the deposit: 1 after the cheque-dishonour recovery is
			// saved, and 0 again once it is deleted.
			Assert.Equal((short)1, Column("SELECT d.Dishonoured", received));
			recoveries.DeleteMaster(received);

			Assert.Equal((short)0, Column("SELECT d.Dishonoured", received));
		}

		[Fact]
		public void ToleranceDecidesReconciliationOnSaveAndOnDelete()
		{
			// The insurer allows 5 below and nothing above. Recovering 4 leaves 496, which is 4
			// short and reconciles; recovering 6 leaves 494, which is 6 short and does not.
			Db.Insert("UXCommTolerance", "InsuID", insurer, "CommToleAmou", 5d, "IsPlusTole", (short)0, "IsMinuTole", (short)1);
			int within = Received(500);
			int past = Received(500);
			int excess = Received(503);
			(DataRow master, DataSet details) = Lines(Db.Unique("RB"), (within, true, Miscellaneous, 4), (past, true, Miscellaneous, 6));

			recoveries.SaveMasterDetails(master, details);
			Assert.True(IsReconciled(within));
			Assert.False(IsReconciled(past));
			// Clears the flag for the excess receipt so the delete below must decide it afresh.
			// 503 against 500 is 3 over with no tolerance above, so it stays unreconciled even
			// though it holds no recovery.
			Db.Scalar("UPDATE dbo.UXCommReceivable SET IsReco = 0 WHERE ReceivableID = (SELECT ReceivableID FROM dbo.UXCommReceived WHERE ReceivedID = @p0)", excess);
			// Removing the recovery of 6 restores 500 against 500, which reconciles.
			recoveries.DeleteMaster(past);
			recoveries.DeleteMaster(excess);

			Assert.True(IsReconciled(past));
			Assert.False(IsReconciled(excess));
		}

		[Fact]
		public void AnInsurerWithNoToleranceRowReconcilesOnlyAnExactBalance()
		{
			int exact = Received(500);
			int shortOf = Received(499);
			// The flag is cleared so the outcome comes from the delete. Without a tolerance row
			// only an exact balance counts: 500 reconciles, 499 does not, and both deletes succeed
			// though neither receipt holds a recovery.
			Db.Scalar("UPDATE dbo.UXCommReceivable SET IsReco = 0 WHERE ReceivableID = (SELECT ReceivableID FROM dbo.UXCommReceived WHERE ReceivedID = @p0)", shortOf);

			Assert.True(recoveries.DeleteMaster(exact));
			Assert.True(recoveries.DeleteMaster(shortOf));

			Assert.True(IsReconciled(exact));
			Assert.False(IsReconciled(shortOf));
		}
	}
}
