/*
 * Integration tests for the ULIP transaction masters (top-up, withdrawal, switching and
 * adjustment) that save headers and unit details and then check the stored closing balances. Each
 * test builds a header on a blank master row, attaches a one-row detail set for a single fund, and
 * saves it through the master. The four masters share one DataLib, so a save through one can move
 * the balances read for another's transactions. The constructor gives each test its own policy
 * key, so the balances start from that policy's first transaction in the test.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.MI.Tests
{
	public class UlipTests
	{
		/// <summary>
		/// Values written to TranTypeId; each test pairs a master with its matching type.
		/// </summary>
		private const int TopUp = 2, Withdrawal = 3, SwitchOut = 4, Adjustment = 5;
		private static readonly DateTime Day1 = new DateTime(2024, 5, 1);
		private readonly DataLib lib = Db.NewDataLib();
		private readonly InsurerUlipTopUpMaster topUps = new InsurerUlipTopUpMaster();
		private readonly InsurerUlipWithdrawalMaster withdrawals = new InsurerUlipWithdrawalMaster();
		private readonly InsurerUlipSwitchingMaster switches = new InsurerUlipSwitchingMaster();
		private readonly InsurerUlipAdjustmentMaster adjustments = new InsurerUlipAdjustmentMaster();
		private readonly int policy;
		private readonly int fund;

		public UlipTests()
		{
			// One DataLib feeds all four masters so their saves land on the same data.
			topUps.DataLibrary = withdrawals.DataLibrary = switches.DataLibrary = adjustments.DataLibrary = lib;
			policy = Db.Insert("UXPolicy", "PoliNumb", Db.Unique("U"));
			fund = Db.Insert("UXFund", "FundName", "Debt");
		}

		private DataRow Header(ITransactionDAL master, DateTime date, int type)
		{
			// Key 0 gives an unsaved row; after a save, the same row carries the new TranID.
			DataRow row = master.GetMasterRow(0);
			row["PoliKey"] = policy;
			row["TranDate"] = date;
			row["TranTypeId"] = type;
			row["ModiBy"] = 1;
			return row;
		}

		private DataSet Units(double units)
		{
			DataSet details = new DataSet();
			DataTable table = details.Tables.Add("UlipDetailTable");
			table.Columns.Add("FundId", typeof(int));
			table.Columns.Add("Fund", typeof(string));
			table.Columns.Add("Units", typeof(double));
			table.Columns.Add("CBUnits", typeof(double));
			// The detail's CBUnits is set to zero; the stored closing balance comes back from the
			// save, not from this input.
			table.Rows.Add(fund, "Debt", units, 0d);
			return details;
		}

		/// <summary>Adds a transaction of the master's type and gives its TranID.</summary>
		private int Add(ITransactionDAL master, DateTime date, int type, double units)
		{
			DataRow row = Header(master, date, type);
			Assert.True(master.SaveMasterDetails(row, Units(units)));
			// Only valid after the save above has returned true and filled in TranID.
			return (int)row["TranID"];
		}

		private decimal ClosingBalance(int tranId)
		{
			// The column reads back as decimal even though the detail set sends doubles.
			return (decimal)Db.Scalar("SELECT CBUnits FROM dbo.UXUlipTranDeta WHERE TranId = @p0", tranId);
		}

		private static bool Lists(ITransactionDAL master, int tranId)
		{
			// The master's list holds only its own transaction type, so the same TranID shows
			// under exactly one master.
			return master.GetMasterKeyData("").Select("TranID = " + tranId).Length == 1;
		}

		[Fact]
		public void AddedTransactionReadsBackAndIsListedUnderItsOwnType()
		{
			int tranId = Add(topUps, Day1, TopUp, 100);

			Assert.Equal(policy, topUps.GetMasterRow(tranId)["PoliKey"]);
			DataRow detail = topUps.GetMasterDetailData(Db.Parameters("TranID", tranId)).Tables["InsuUlipTranDetails"].Rows[0];
			Assert.Equal(100m, detail["Units"]);
			Assert.Equal(100m, detail["CBUnits"]);
			Assert.True(Lists(topUps, tranId));
			Assert.False(Lists(withdrawals, tranId) || Lists(switches, tranId) || Lists(adjustments, tranId));
			Assert.True(Lists(adjustments, Add(adjustments, Day1, Adjustment, 1)));
		}

		[Fact]
		public void HeaderSaveStoresTheTransaction()
		{
			DataRow row = Header(topUps, Day1, TopUp);
			row["Remarks"] = "header only";

			Assert.True(topUps.SaveMaster(row));

			Assert.Equal("header only", topUps.GetMasterRow(row["TranID"])["Remarks"]);
		}

		[Fact]
		public void ModifyCarriesTheChangeIntoLaterBalances()
		{
			int topUp = Add(topUps, Day1, TopUp, 100);
			int withdrawal = Add(withdrawals, Day1.AddDays(1), Withdrawal, -30);
			// The 100 top-up less the 30 withdrawn leaves 70.
			Assert.Equal(70m, ClosingBalance(withdrawal));

			Assert.True(topUps.SaveMasterDetails(topUps.GetMasterRow(topUp), Units(150)));

			Assert.Equal(150m, ClosingBalance(topUp));
			// Raising the earlier top-up to 150 carries through to the later row: 150 − 30 = 120.
			Assert.Equal(120m, ClosingBalance(withdrawal));
		}

		[Fact]
		public void DeleteRemovesTheTransaction()
		{
			Add(topUps, Day1, TopUp, 100);
			int withdrawal = Add(withdrawals, Day1.AddDays(1), Withdrawal, -30);

			Assert.True(withdrawals.DeleteMaster(withdrawal));

			Assert.False(Lists(withdrawals, withdrawal));
			Assert.Null(Db.Scalar("SELECT CBUnits FROM dbo.UXUlipTranDeta WHERE TranId = @p0", withdrawal));
		}

		[Fact]
		public void ChangesThatLeaveANegativeBalanceAreRefused()
		{
			int topUp = Add(topUps, Day1, TopUp, 100);

			// 100 − 150 would leave −50, so the save throws.
			Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => Add(withdrawals, Day1.AddDays(1), Withdrawal, -150));
			int withdrawal = Add(withdrawals, Day1.AddDays(1), Withdrawal, -80);
			// With 80 withdrawn, cutting the top-up to 50 would leave −30.
			Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => topUps.SaveMasterDetails(topUps.GetMasterRow(topUp), Units(50)));
			// Deleting the top-up would leave the withdrawal at −80.
			Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => topUps.DeleteMaster(topUp));

			// The refused changes leave both balances as they were: 100 and 100 − 80 = 20.
			Assert.Equal(100m, ClosingBalance(topUp));
			Assert.Equal(20m, ClosingBalance(withdrawal));
		}

		[Fact]
		public void FrozenClosingBalanceIsKeptWhenAnEarlierTransactionIsAdded()
		{
			DataRow frozen = Header(adjustments, Day1.AddDays(10), Adjustment);
			// With CBFriz set, the supplied 500 is stored as the closing balance instead of a
			// computed one.
			frozen["CBFriz"] = 1;
			DataSet units = Units(0);
			units.Tables[0].Rows[0]["CBUnits"] = 500d;
			Assert.True(adjustments.SaveMasterDetails(frozen, units));

			DataRow header = adjustments.GetMasterRow(frozen["TranID"]);
			header["Remarks"] = "header only";
			// A header-only save must not clear the freeze before the earlier top-up goes in.
			Assert.True(adjustments.SaveMaster(header));

			Add(topUps, Day1, TopUp, 100);

			Assert.Equal(500m, ClosingBalance((int)frozen["TranID"]));
		}

		[Fact]
		public void SwitchOutUnitsCountAsWithdrawn()
		{
			Add(topUps, Day1, TopUp, 100);
			int switchOut = Add(switches, Day1.AddDays(1), SwitchOut, -40);
			int later = Add(topUps, Day1.AddDays(2), TopUp, 10);
			// The −40 is stored as 40 units, yet it still lowers the balance: 100 − 40 + 10 = 70.
			Assert.Equal(40m, Db.Scalar("SELECT Units FROM dbo.UXUlipTranDeta WHERE TranId = @p0", switchOut));
			Assert.Equal(70m, ClosingBalance(later));

			Assert.True(switches.DeleteMaster(switchOut));

			// Removing the switch-out gives the later row 100 + 10 = 110.
			Assert.Equal(110m, ClosingBalance(later));
		}
	}
}
