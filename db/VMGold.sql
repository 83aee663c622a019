-- The VMGold database: the tables and stored procedures that the MI data access layer calls,
-- written for PostgreSQL, which runs them behind the SQL Server stand-in (stubs/). A procedure is a
-- function; its result set is what it returns, its Output parameters are OUT parameters.
-- T-SQL bit columns are smallint 0/1; commission receivable and received are whole units (int), as the DAL
-- reads and sends them; recovery and tolerance amounts are float.
CREATE SCHEMA dbo;
SET search_path = dbo, public;

-- Lookups (no seed rows: callers insert what they use)
CREATE TABLE UXInsurer (InsuID serial PRIMARY KEY, InsuShorName varchar(30));
CREATE TABLE UXProduct (ProdID serial PRIMARY KEY, InsuID int, ProdShorName varchar(50), StarDate timestamp);
CREATE TABLE UXRider (RideID serial PRIMARY KEY, ProdID int, RideShorName varchar(50));
CREATE TABLE UXFund (FundId serial PRIMARY KEY, ProdID int, FundName varchar(50));
CREATE TABLE UXCommRate (ProdID int, PoliYear int, CommRate float);
CREATE TABLE UXCommTolerance (InsuID int, CommToleAmou float, IsPlusTole smallint, IsMinuTole smallint);

-- Policy and its details
CREATE TABLE UXPolicy (
	PoliKey serial PRIMARY KEY, PoliNumb varchar(15), MembID int, JoinLifeMembID int, CommDate timestamp,
	InsuID smallint, ProdID smallint, Term smallint, PremTerm smallint, SumAssu numeric(18,2),
	PremEndDate timestamp, MatuDate timestamp, FUPDate timestamp, PaymMode varchar(1), PremMont varchar(12),
	VestBonu numeric(18,2), SurrValu numeric(18,2), RiskCove numeric(18,2), LoanAvai numeric(18,2),
	Nominee varchar(50), NomiType varchar(1), NomiRelaCode varchar(3), PoliStatCode smallint, PoliServ smallint,
	OwnAgen smallint, BranShorName varchar(30), Remarks text, ModiBy smallint, CompDate timestamp, SaleChanID int,
	AgenID int, StatDate timestamp, DueDate timestamp, CashFlowRuleId int, TotaPremPaid numeric(18,2),
	BirtDate timestamp, JoinLifeMembName varchar(50), IsValidRecord smallint);
CREATE TABLE UXPoliRider (
	RideKey serial PRIMARY KEY, PoliKey int, RideID int, RideCommDate timestamp, RideSum numeric(18,2),
	RidePrem numeric(18,2), RideTerm smallint, RidePremTerm smallint, RideExpiDate timestamp, RidePremEndDate timestamp);
CREATE TABLE UXPoliCashFlow (PoliKey int, CashFlowDate timestamp, CashFlowAmou numeric(18,2), CashFlowType varchar(1), CashFlowDesc varchar(25));
CREATE TABLE UXPoliAnnu (
	AnnuKey serial PRIMARY KEY, PoliKey int, PurcPric numeric(18,2), AnnuStarDate timestamp, MiniAnnuEndDate timestamp,
	AnnuMode varchar(1), AnnuAmou numeric(18,2), CommAmou numeric(18,2), RemiDate timestamp, Remarks varchar(100));
CREATE TABLE UXPoliECSDeta (PoliKey int, AccoNumb varchar(15), Bank varchar(25), Branch varchar(25), MandExpiDate timestamp);
CREATE TABLE UXPoliECSDebiDeta (PoliKey int, DueDate varchar(6), DebiDate timestamp);
CREATE TABLE UXPoliAddiInfo (PoliKey int, RowID int, ColuName varchar(50), ColuValu varchar(255));
CREATE TABLE UXPoliFundAllo (PoliKey int, FundID int, Allocation numeric(5,2));
CREATE TABLE UXPoliPremSche (
	PoliPremID serial PRIMARY KEY, PoliKey int, DueDate timestamp, PaymMode char(1), BasiPrem numeric(18,2),
	ExtrPrem numeric(18,2), RidePrem numeric(18,2), CommPrem numeric(18,2), TaxaPrem numeric(18,2),
	TaxOnPrem numeric(18,2), InstPrem numeric(18,2), AnnuPrem numeric(18,2), TaxBene varchar(30));

-- Premium deposits and commission
CREATE TABLE UXPremDepo (
	PremDepoKey serial PRIMARY KEY, PoliKey int, DueFrom timestamp, NumbOfPrem smallint, DueTo timestamp,
	DateOfPaym timestamp, Premium numeric(18,2), LateFees numeric(18,2), MiscChar numeric(18,2), TotaAmou numeric(18,2),
	TranType varchar(50), TranNumb varchar(15), Dishonoured smallint NOT NULL DEFAULT 0, ModeofPaym smallint,
	CheqNumb varchar(16), Bank varchar(50), Branch varchar(15), CollCent varchar(25), Remarks varchar(255),
	PaymMode char(1), ModiBy smallint);
CREATE TABLE UXCommReceivable (
	ReceivableID serial PRIMARY KEY, PremDepoKey int REFERENCES UXPremDepo ON DELETE CASCADE, DueDate timestamp,
	Premium numeric(18,2), PoliYear smallint, CommReceivable int, IsReco smallint NOT NULL DEFAULT 0, Remarks varchar(255));
CREATE TABLE UXCommReceived (
	ReceivedID serial PRIMARY KEY, ReceivableID int, CommReceived int, CommBillID int, ModiBy smallint,
	CommRecoID int, RecoCaus smallint, RecoAmou float);
CREATE TABLE UXCommBillMast (CommBillID serial PRIMARY KEY, BillCode varchar(20), AgenID int, BillDate timestamp);

-- ULIP unit transactions. TranTypeId: 1 opening balance (OBP), 2 top-up, 3 withdrawal, 4 switch-out,
-- 5 adjustment.
CREATE TABLE UXUlipTran (
	TranID serial PRIMARY KEY, PoliKey int, TranDate timestamp, TranTypeId smallint, Amount numeric(18,2),
	SwitchFee numeric(18,2), Remarks varchar(100), PremDepoKey int, CBFriz smallint NOT NULL DEFAULT 0, ModiBy smallint);
CREATE TABLE UXUlipTranDeta (TranId int, FundId int, NAV numeric(18,4), Units numeric(18,4), CBUnits numeric(18,4), Remark varchar(75));

-- The column a key-row procedure sorts by: '' or a name, bracketed or not.
CREATE FUNCTION SortColumn(sortcolumn text, fallback text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT coalesce(nullif(lower(btrim(coalesce($1, ''), '[] ')), ''), $2) $$;

-- ---------------------------------------------------------------- Policy (InsurerPolicy)
CREATE FUNCTION spPolicyGetKeyRows(sortcolumn text DEFAULT '')
RETURNS TABLE (PoliKey int, PoliNumb varchar, InsuShorName varchar, ProdShorName varchar) LANGUAGE plpgsql AS $$
BEGIN
	RETURN QUERY EXECUTE format('SELECT * FROM (SELECT p.PoliKey, p.PoliNumb, i.InsuShorName, d.ProdShorName FROM UXPolicy p'
		' LEFT JOIN UXInsurer i ON i.InsuID = p.InsuID LEFT JOIN UXProduct d ON d.ProdID = p.ProdID) k ORDER BY %I', SortColumn($1, 'polikey'));
END $$;

-- The policy with its ECS header and the save's other inputs, so that a fetched row saves again.
CREATE VIEW PolicyRow AS
	SELECT p.*, e.PoliKey IS NOT NULL AS IsECS, e.AccoNumb, e.Bank, e.Branch, e.MandExpiDate,
		0 AS premAjdusted, NULL::varchar AS GrouCode, NULL::numeric AS InstPrem, NULL::numeric AS TaxOnPrem, NULL::numeric AS Premium
	FROM UXPolicy p LEFT JOIN UXPoliECSDeta e ON e.PoliKey = p.PoliKey;
CREATE FUNCTION spPolicyGetRow(polikey int) RETURNS SETOF PolicyRow LANGUAGE sql AS
$$ SELECT * FROM PolicyRow r WHERE r.PoliKey = $1 $$;

CREATE FUNCTION spPolicySave(PoliNumb text, MembID int, JoinLifeMembID int, CommDate timestamp, InsuID int, ProdID int,
	Term int, PremTerm int, SumAssu numeric, PremEndDate timestamp, MatuDate timestamp, FUPDate timestamp, PaymMode text,
	PremMont text, VestBonu numeric, SurrValu numeric, RiskCove numeric, LoanAvai numeric, Nominee text, NomiType text,
	NomiRelaCode text, PoliStatCode int, PoliServ int, OwnAgen int, BranShorName text, Remarks text, ModiBy int,
	CompDate timestamp, SaleChanID int, AgenID int, StatDate timestamp, DueDate timestamp, CashFlowRuleId int,
	INOUT PoliKey int, TotaPremPaid numeric, BirtDate timestamp, JoinLifeMembName text, IsValidRecord int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	IF coalesce(polikey, 0) = 0 THEN
		INSERT INTO UXPolicy AS t (PoliNumb, MembID, JoinLifeMembID, CommDate, InsuID, ProdID, Term, PremTerm, SumAssu,
			PremEndDate, MatuDate, FUPDate, PaymMode, PremMont, VestBonu, SurrValu, RiskCove, LoanAvai, Nominee, NomiType,
			NomiRelaCode, PoliStatCode, PoliServ, OwnAgen, BranShorName, Remarks, ModiBy, CompDate, SaleChanID, AgenID,
			StatDate, DueDate, CashFlowRuleId, TotaPremPaid, BirtDate, JoinLifeMembName, IsValidRecord)
		VALUES (polinumb, membid, joinlifemembid, commdate, insuid, prodid, term, premterm, sumassu,
			premenddate, matudate, fupdate, paymmode, premmont, vestbonu, surrvalu, riskcove, loanavai, nominee, nomitype,
			nomirelacode, polistatcode, poliserv, ownagen, branshorname, remarks, modiby, compdate, salechanid, agenid,
			statdate, duedate, cashflowruleid, totaprempaid, birtdate, joinlifemembname, isvalidrecord)
		RETURNING t.PoliKey INTO polikey;
	ELSE
		UPDATE UXPolicy t SET (PoliNumb, MembID, JoinLifeMembID, CommDate, InsuID, ProdID, Term, PremTerm, SumAssu,
			PremEndDate, MatuDate, FUPDate, PaymMode, PremMont, VestBonu, SurrValu, RiskCove, LoanAvai, Nominee, NomiType,
			NomiRelaCode, PoliStatCode, PoliServ, OwnAgen, BranShorName, Remarks, ModiBy, CompDate, SaleChanID, AgenID,
			StatDate, DueDate, CashFlowRuleId, TotaPremPaid, BirtDate, JoinLifeMembName, IsValidRecord)
		= (polinumb, membid, joinlifemembid, commdate, insuid, prodid, term, premterm, sumassu,
			premenddate, matudate, fupdate, paymmode, premmont, vestbonu, surrvalu, riskcove, loanavai, nominee, nomitype,
			nomirelacode, polistatcode, poliserv, ownagen, branshorname, remarks, modiby, compdate, salechanid, agenid,
			statdate, duedate, cashflowruleid, totaprempaid, birtdate, joinlifemembname, isvalidrecord)
		WHERE t.PoliKey = polikey;
	END IF;
END $$;

-- The other policies with this number at this insurer.
CREATE FUNCTION spPolicyIsExist(PoliKey int, PoliNumb text, InsuID int, OUT PoliCount int) LANGUAGE sql AS
$$ SELECT count(*)::int FROM UXPolicy p WHERE p.PoliNumb = $2 AND p.InsuID = $3 AND p.PoliKey <> coalesce($1, 0) $$;

-- The policy with its details, its deposits (their receivables go with them) and receipts, and its ULIP transactions.
CREATE FUNCTION spPolicyDelete(polikey int) RETURNS void LANGUAGE sql AS $$
	DELETE FROM UXCommReceived r USING UXCommReceivable cr, UXPremDepo d
		WHERE r.ReceivableID = cr.ReceivableID AND cr.PremDepoKey = d.PremDepoKey AND d.PoliKey = $1;
	DELETE FROM UXPremDepo t WHERE t.PoliKey = $1;
	DELETE FROM UXUlipTranDeta d USING UXUlipTran t WHERE d.TranId = t.TranID AND t.PoliKey = $1;
	DELETE FROM UXUlipTran t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliRider t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliCashFlow t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliAnnu t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliECSDebiDeta t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliECSDeta t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliAddiInfo t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliFundAllo t WHERE t.PoliKey = $1;
	DELETE FROM UXPoliPremSche t WHERE t.PoliKey = $1;
	DELETE FROM UXPolicy t WHERE t.PoliKey = $1;
$$;

-- The product's riders, the policy's saved ones selected.
CREATE FUNCTION spPolicyRiderDataGet(polikey int, prodid int)
RETURNS TABLE ("Select" boolean, RowStatus int, RideID int, RideShorName varchar, CommDate timestamp, RiderSum numeric,
	RiderPrem numeric, RiderTerm int, RiderPPT int, RideKey int, RideExpiDate timestamp, RidePremEndDate timestamp)
LANGUAGE sql AS $$
	SELECT pr.RideKey IS NOT NULL, 0, r.RideID, r.RideShorName, pr.RideCommDate, pr.RideSum, pr.RidePrem, pr.RideTerm::int,
		pr.RidePremTerm::int, pr.RideKey, pr.RideExpiDate, pr.RidePremEndDate
	FROM UXRider r LEFT JOIN UXPoliRider pr ON pr.RideID = r.RideID AND pr.PoliKey = $1
	WHERE r.ProdID = $2 ORDER BY r.RideID
$$;

CREATE FUNCTION spPolicyRiderSave(PoliKey int, RideID int, RideCommDate timestamp, RideSum numeric, RidePrem numeric,
	RideTerm int, RidePremTerm int, RideExpiDate timestamp, RidePremEndDate timestamp, RideKey int)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	UPDATE UXPoliRider t SET (PoliKey, RideID, RideCommDate, RideSum, RidePrem, RideTerm, RidePremTerm, RideExpiDate, RidePremEndDate)
		= (polikey, rideid, ridecommdate, ridesum, rideprem, rideterm, ridepremterm, rideexpidate, ridepremenddate)
	WHERE t.RideKey = ridekey;
	IF NOT FOUND THEN
		INSERT INTO UXPoliRider (PoliKey, RideID, RideCommDate, RideSum, RidePrem, RideTerm, RidePremTerm, RideExpiDate, RidePremEndDate)
		VALUES (polikey, rideid, ridecommdate, ridesum, rideprem, rideterm, ridepremterm, rideexpidate, ridepremenddate);
	END IF;
END $$;

CREATE FUNCTION spPolicyRiderDelete(ridekey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXPoliRider t WHERE t.RideKey = $1 $$;

CREATE FUNCTION spPolicyCashFlowDataGet(polikey int)
RETURNS TABLE (RowStatus int, CashFlowDate timestamp, CashFlowAmou numeric, CashFlowType varchar, CashFlowDesc varchar) LANGUAGE sql AS
$$ SELECT 0, c.CashFlowDate, c.CashFlowAmou, c.CashFlowType, c.CashFlowDesc FROM UXPoliCashFlow c WHERE c.PoliKey = $1 ORDER BY c.CashFlowDate $$;

CREATE FUNCTION spPolicyCashFlowDataDelete(polikey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXPoliCashFlow t WHERE t.PoliKey = $1 $$;

CREATE FUNCTION spPolicyCashFlowDataSave(PoliKey int, CashFlowDate timestamp, CashFlowAmou numeric, CashFlowType text, CashFlowDesc text)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliCashFlow (PoliKey, CashFlowDate, CashFlowAmou, CashFlowType, CashFlowDesc) VALUES ($1, $2, $3, $4, $5) $$;

CREATE FUNCTION spPolicyAnnuDataGet(polikey int)
RETURNS TABLE (AnnuKey int, PurcPric numeric, AnnuStarDate timestamp, MiniAnnuEndDate timestamp, AnnuMode varchar,
	AnnuAmou numeric, CommAmou numeric, RemiDate timestamp, Remarks varchar) LANGUAGE sql AS
$$ SELECT a.AnnuKey, a.PurcPric, a.AnnuStarDate, a.MiniAnnuEndDate, a.AnnuMode, a.AnnuAmou, a.CommAmou, a.RemiDate, a.Remarks
	FROM UXPoliAnnu a WHERE a.PoliKey = $1 $$;

CREATE FUNCTION spPolicyAnnuSave(PoliKey int, PurcPric int, AnnuStarDate timestamp, MiniAnnuEndDate timestamp, AnnuMode text,
	AnnuAmou numeric, CommAmou numeric, RemiDate timestamp, Remarks text, AnnuKey int)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	UPDATE UXPoliAnnu t SET (PoliKey, PurcPric, AnnuStarDate, MiniAnnuEndDate, AnnuMode, AnnuAmou, CommAmou, RemiDate, Remarks)
		= (polikey, purcpric, annustardate, miniannuenddate, annumode, annuamou, commamou, remidate, remarks)
	WHERE t.AnnuKey = annukey;
	IF NOT FOUND THEN
		INSERT INTO UXPoliAnnu (PoliKey, PurcPric, AnnuStarDate, MiniAnnuEndDate, AnnuMode, AnnuAmou, CommAmou, RemiDate, Remarks)
		VALUES (polikey, purcpric, annustardate, miniannuenddate, annumode, annuamou, commamou, remidate, remarks);
	END IF;
END $$;

CREATE FUNCTION spPolicyAnnuDelete(polikey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXPoliAnnu t WHERE t.PoliKey = $1 $$;

CREATE FUNCTION spPolicyECSDetaGet(polikey int) RETURNS TABLE (DueDate varchar, DebiDate timestamp) LANGUAGE sql AS
$$ SELECT d.DueDate, d.DebiDate FROM UXPoliECSDebiDeta d WHERE d.PoliKey = $1 ORDER BY d.DebiDate $$;

CREATE FUNCTION spPolicyECSDetailsSave(PoliKey int, AccoutNo text, BankName text, BankBranch text, MandateExpiryDate timestamp)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliECSDeta (PoliKey, AccoNumb, Bank, Branch, MandExpiDate) VALUES ($1, $2, $3, $4, $5) $$;

CREATE FUNCTION spPolicyDebitDateSave(PoliKey int, DueDate text, DebiDate timestamp) RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliECSDebiDeta (PoliKey, DueDate, DebiDate) VALUES ($1, $2, $3) $$;

-- One row per RowID, a column per stored ColuName, then RowStatus and the policy's ProdID. Its shape
-- is the policy's own, so it comes back as a cursor.
CREATE FUNCTION spPolicyAddiInfoGet(polikey int) RETURNS refcursor LANGUAGE plpgsql AS $$
DECLARE
	result refcursor;
	columnList text;
BEGIN
	SELECT string_agg(format('max(a.ColuValu) FILTER (WHERE a.ColuName = %L) AS %I', n.ColuName, n.ColuName), ', ' ORDER BY n.ColuName)
	INTO columnList FROM (SELECT DISTINCT i.ColuName FROM UXPoliAddiInfo i WHERE i.PoliKey = $1) n;
	OPEN result FOR EXECUTE format('SELECT %s 0 AS "RowStatus", p.ProdID AS "ProdID" FROM UXPoliAddiInfo a'
		' JOIN UXPolicy p ON p.PoliKey = a.PoliKey WHERE a.PoliKey = $1 GROUP BY a.RowID, p.ProdID ORDER BY a.RowID',
		coalesce(columnList || ', ', '')) USING $1;
	RETURN result;
END $$;

CREATE FUNCTION spPolicyAddiInfoDelete(polikey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXPoliAddiInfo t WHERE t.PoliKey = $1 $$;

CREATE FUNCTION spPolicyAddiInfoSave(PoliKey int, RowID int, ColuName text, ColuValu text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliAddiInfo (PoliKey, RowID, ColuName, ColuValu) VALUES ($1, $2, $3, $4) $$;

-- The product's funds with the policy's allocation.
CREATE FUNCTION spPolicyFundAllocationGet(polikey int) RETURNS TABLE (FundId int, FundName varchar, Allocation numeric) LANGUAGE sql AS
$$ SELECT f.FundId, f.FundName, a.Allocation FROM UXPolicy p JOIN UXFund f ON f.ProdID = p.ProdID
	LEFT JOIN UXPoliFundAllo a ON a.PoliKey = p.PoliKey AND a.FundID = f.FundId WHERE p.PoliKey = $1 ORDER BY f.FundId $$;

CREATE FUNCTION spPolicyAllocationSave(PoliKey int, FundID int, Allocation numeric) RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliFundAllo (PoliKey, FundID, Allocation) VALUES ($1, $2, $3) $$;

-- The schedule under the names that SavePolicyPremiumSchedule reads.
CREATE VIEW PremiumSchedule AS
	SELECT s.PoliKey, s.DueDate, s.PaymMode, s.BasiPrem AS "Basic Premium", s.ExtrPrem AS "Extra Premium",
		s.RidePrem AS "Rider Premium", s.CommPrem AS "Commissionable Premium", s.TaxaPrem AS "Taxable Premium",
		s.TaxOnPrem AS "TaxOnPremium", s.InstPrem AS "Installment Premium", s.AnnuPrem AS "Annual Premium", s.TaxBene AS "TaxBeneficiary"
	FROM UXPoliPremSche s;
CREATE FUNCTION spPremiumScheduleGet(polikey int) RETURNS SETOF PremiumSchedule LANGUAGE sql AS
$$ SELECT * FROM PremiumSchedule s WHERE s.PoliKey = $1 ORDER BY s.DueDate $$;
CREATE FUNCTION spLookUpPolicyPremiumSchedule(polikey int) RETURNS SETOF PremiumSchedule LANGUAGE sql AS
$$ SELECT * FROM spPremiumScheduleGet($1) $$;

CREATE FUNCTION spPolicyPremScheduleSave(PoliKey int, DueDate timestamp, PaymMode text, BasiPrem numeric, ExtrPrem numeric,
	RidePrem numeric, CommPrem numeric, TaxaPrem numeric, TaxOnPrem numeric, InstPrem numeric, AnnuPrem numeric, TaxBene text)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXPoliPremSche (PoliKey, DueDate, PaymMode, BasiPrem, ExtrPrem, RidePrem, CommPrem, TaxaPrem, TaxOnPrem, InstPrem, AnnuPrem, TaxBene)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12) $$;

-- Products by insurer, name and product; 0 and null match all.
CREATE FUNCTION spLookUpProductDetails(insuid int, prodshorname text, prodid int)
RETURNS TABLE (ProdID int, InsuID int, ProdShorName varchar, StarDate timestamp) LANGUAGE sql AS
$$ SELECT d.ProdID, d.InsuID, d.ProdShorName, d.StarDate FROM UXProduct d
	WHERE coalesce($1, 0) IN (0, d.InsuID) AND ($2 IS NULL OR d.ProdShorName = $2) AND coalesce($3, 0) IN (0, d.ProdID) ORDER BY d.ProdID $$;

-- The product's commission rate (percent) for a policy year; 0 when the rate table has none.
CREATE FUNCTION spCommissionRateGet(ProdID int, PoliYear int, OUT CommRate float) LANGUAGE sql AS
$$ SELECT coalesce((SELECT r.CommRate FROM UXCommRate r WHERE r.ProdID = $1 AND r.PoliYear = $2 LIMIT 1), 0) $$;

-- 1 when the policy's deposits are no longer just the one its save created.
CREATE FUNCTION spIsPremDepoOrRecordUpdated(PoliKey int, OUT IsUpdated int) LANGUAGE sql AS
$$ SELECT ((SELECT count(*) FROM UXPremDepo d WHERE d.PoliKey = $1) > 1 OR EXISTS (SELECT 1 FROM UXPremDepo d
	JOIN UXCommReceivable cr ON cr.PremDepoKey = d.PremDepoKey JOIN UXCommReceived r ON r.ReceivableID = cr.ReceivableID
	WHERE d.PoliKey = $1))::int $$;

-- ---------------------------------------------------------------- ULIP transactions (InsurerUlip)
CREATE FUNCTION spUlipMasterGetRow(tranid int) RETURNS SETOF UXUlipTran LANGUAGE sql AS
$$ SELECT * FROM UXUlipTran t WHERE t.TranID = $1 $$;

CREATE FUNCTION spUlipTranDetails(tranid int)
RETURNS TABLE (TranId int, FundId int, Fund varchar, NAV numeric, Units numeric, CBUnits numeric, Remark varchar) LANGUAGE sql AS
$$ SELECT d.TranId, d.FundId, f.FundName, d.NAV, d.Units, d.CBUnits, d.Remark FROM UXUlipTranDeta d
	LEFT JOIN UXFund f ON f.FundId = d.FundId WHERE d.TranId = $1 ORDER BY d.FundId $$;

-- @CBFriz left out keeps the stored value, and is 0 on insert.
CREATE FUNCTION spUlipTranSave(PoliKey int, TranDate timestamp, TranTypeId int, Amount numeric, SwitchFee numeric, Remarks text,
	PremDepoKey int, ModiBy int, INOUT TranID int, CBFriz int DEFAULT NULL)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	IF coalesce(tranid, 0) = 0 THEN
		INSERT INTO UXUlipTran AS t (PoliKey, TranDate, TranTypeId, Amount, SwitchFee, Remarks, PremDepoKey, CBFriz, ModiBy)
		VALUES (polikey, trandate, trantypeid, amount, switchfee, remarks, nullif(premdepokey, 0), coalesce(cbfriz, 0), modiby)
		RETURNING t.TranID INTO tranid;
	ELSE
		UPDATE UXUlipTran t SET (PoliKey, TranDate, TranTypeId, Amount, SwitchFee, Remarks, PremDepoKey, CBFriz, ModiBy)
			= (polikey, trandate, trantypeid, amount, switchfee, remarks, nullif(premdepokey, 0), coalesce(cbfriz, t.CBFriz), modiby)
		WHERE t.TranID = tranid;
	END IF;
END $$;

CREATE FUNCTION spUlipTranDelete(TranId int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXUlipTran t WHERE t.TranID = $1 $$;

CREATE FUNCTION spUlipTranDetailDelete(TranId int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXUlipTranDeta d WHERE d.TranId = $1 $$;

CREATE FUNCTION spUlipTranDateGet(tranid int) RETURNS timestamp LANGUAGE sql AS
$$ SELECT t.TranDate FROM UXUlipTran t WHERE t.TranID = $1 $$;

-- A fund's transactions in date order (then TranID), with the units and closing balance of each.
CREATE VIEW UlipFundUnits AS
	SELECT t.PoliKey, t.TranID AS TranId, t.TranDate, t.TranTypeId::int AS TranTypeId, d.FundId, d.Units, d.CBUnits
	FROM UXUlipTran t JOIN UXUlipTranDeta d ON d.TranId = t.TranID;

-- For a new date: the latest transaction on or before it as 'BefDate', the later ones as 'FutDate'.
CREATE FUNCTION spUlipUnitsFromPrevTranDateGet(polikey int, fundid int, trandate timestamp)
RETURNS TABLE (TranId int, TranTypeId int, Units numeric, CBUnits numeric, Status text) LANGUAGE sql AS $$
	(SELECT u.TranId, u.TranTypeId, u.Units, u.CBUnits, 'BefDate' FROM UlipFundUnits u
		WHERE u.PoliKey = $1 AND u.FundId = $2 AND u.TranDate <= $3 ORDER BY u.TranDate DESC, u.TranId DESC LIMIT 1)
	UNION ALL
	SELECT u.TranId, u.TranTypeId, u.Units, u.CBUnits, 'FutDate' FROM UlipFundUnits u
		WHERE u.PoliKey = $1 AND u.FundId = $2 AND u.TranDate > $3
$$;

-- For a saved transaction: itself as 'ToDate', the ones after it as 'FutDate'.
CREATE FUNCTION spUlipUnitsFromTranDateGet(polikey int, fundid int, trandate timestamp, tranid int)
RETURNS TABLE (TranId int, TranTypeId int, Units numeric, CBUnits numeric, Status text) LANGUAGE sql AS $$
	SELECT u.TranId, u.TranTypeId, u.Units, u.CBUnits, CASE WHEN u.TranId = $4 THEN 'ToDate' ELSE 'FutDate' END FROM UlipFundUnits u
		WHERE u.PoliKey = $1 AND u.FundId = $2 AND (u.TranId = $4 OR (u.TranDate, u.TranId) > ($3, $4))
$$;

CREATE FUNCTION spIsUlipFundPrevEdited(tranid int, fundid int) RETURNS int LANGUAGE sql AS
$$ SELECT count(*)::int FROM UXUlipTranDeta d WHERE d.TranId = $1 AND d.FundId = $2 $$;

CREATE FUNCTION spUlipTranDetaSave(NAV numeric, Units numeric, CBUnits numeric, Remark text, TranId int, FundId int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO UXUlipTranDeta (TranId, FundId, NAV, Units, CBUnits, Remark) VALUES ($5, $6, $1, $2, $3, $4) $$;

CREATE FUNCTION spUlipTranDetaUpdate(NAV numeric, Units numeric, CBUnits numeric, Remark text, TranId int, FundId int) RETURNS void LANGUAGE sql AS
$$ UPDATE UXUlipTranDeta d SET NAV = $1, Units = $2, CBUnits = $3, Remark = $4 WHERE d.TranId = $5 AND d.FundId = $6 $$;

-- Adds a change of units (@CBUnits) to the fund's closing balances after the transaction.
CREATE FUNCTION spUlipTranDetailCBUpdate(PoliKey int, TranDate timestamp, TranId int, CBUnits numeric, FundId int) RETURNS void LANGUAGE sql AS
$$ UPDATE UXUlipTranDeta d SET CBUnits = d.CBUnits + $4 FROM UXUlipTran t
	WHERE t.TranID = d.TranId AND t.PoliKey = $1 AND d.FundId = $5 AND (t.TranDate, t.TranID) > ($2, $3) $$;

-- Makes the transaction the policy's one frozen closing balance.
CREATE FUNCTION spUlipTranFrizStatUpdate(polikey int, tranid int) RETURNS void LANGUAGE sql AS
$$ UPDATE UXUlipTran t SET CBFriz = (t.TranID = $2)::int WHERE t.PoliKey = $1 $$;

CREATE FUNCTION spUlipTranCBFrizTranDateGet(polikey int) RETURNS TABLE (TranDate timestamp) LANGUAGE sql AS
$$ SELECT t.TranDate FROM UXUlipTran t WHERE t.PoliKey = $1 AND t.CBFriz = 1 $$;

-- The key rows of one transaction type.
CREATE TYPE UlipKeyRow AS (TranID int, PoliNumb varchar, TranDate timestamp, Amount numeric);
CREATE FUNCTION UlipKeyRows(trantypeid int, sortcolumn text) RETURNS SETOF UlipKeyRow LANGUAGE plpgsql AS $$
BEGIN
	RETURN QUERY EXECUTE format('SELECT * FROM (SELECT t.TranID, p.PoliNumb, t.TranDate, t.Amount FROM UXUlipTran t'
		' LEFT JOIN UXPolicy p ON p.PoliKey = t.PoliKey WHERE t.TranTypeId = $1) k ORDER BY %I', SortColumn($2, 'tranid')) USING $1;
END $$;
CREATE FUNCTION spUlipTopUpGetKeyRows(sortcolumn text DEFAULT '') RETURNS SETOF UlipKeyRow LANGUAGE sql AS $$ SELECT * FROM UlipKeyRows(2, $1) $$;
CREATE FUNCTION spUlipWithdrawalGetKeyRows(sortcolumn text DEFAULT '') RETURNS SETOF UlipKeyRow LANGUAGE sql AS $$ SELECT * FROM UlipKeyRows(3, $1) $$;
CREATE FUNCTION spUlipSwitchingGetKeyRows(sortcolumn text DEFAULT '') RETURNS SETOF UlipKeyRow LANGUAGE sql AS $$ SELECT * FROM UlipKeyRows(4, $1) $$;
CREATE FUNCTION spUlipAdjustmentGetKeyRows(sortcolumn text DEFAULT '') RETURNS SETOF UlipKeyRow LANGUAGE sql AS $$ SELECT * FROM UlipKeyRows(5, $1) $$;

-- ---------------------------------------------------------------- Premium deposits (PremiumDeposits)
CREATE FUNCTION spPremiumDepositsGetKeyRows(sortcolumn text DEFAULT '')
RETURNS TABLE (PremDepoKey int, PoliNumb varchar, DueFrom timestamp, DueTo timestamp, Premium numeric) LANGUAGE plpgsql AS $$
BEGIN
	RETURN QUERY EXECUTE format('SELECT * FROM (SELECT d.PremDepoKey, p.PoliNumb, d.DueFrom, d.DueTo, d.Premium FROM UXPremDepo d'
		' LEFT JOIN UXPolicy p ON p.PoliKey = d.PoliKey) k ORDER BY %I', SortColumn($1, 'premdepokey'));
END $$;

-- The deposit with every column its save passes, no dishonoured deposit named, and the policy's total.
CREATE VIEW PremiumDepositRow AS
	SELECT d.*, 0 AS DishonouredPremDepoKey, p.TotaPremPaid FROM UXPremDepo d LEFT JOIN UXPolicy p ON p.PoliKey = d.PoliKey;
CREATE FUNCTION spPremiumDepositsGetRow(premdepokey int) RETURNS SETOF PremiumDepositRow LANGUAGE sql AS
$$ SELECT * FROM PremiumDepositRow r WHERE r.PremDepoKey = $1 $$;

CREATE FUNCTION spPremiumDepositsSave(PoliKey int, DueFrom timestamp, NumbOfPrem int, DueTo timestamp, DateOfPaym timestamp,
	Premium numeric, LateFees numeric, MiscChar numeric, TotaAmou numeric, TranType text, TranNumb text, Dishonoured int,
	ModeofPaym int, CheqNumb text, Bank text, Branch text, CollCent text, Remarks text, PaymMode text, ModiBy int,
	INOUT PremDepoKey int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	IF coalesce(premdepokey, 0) = 0 THEN
		INSERT INTO UXPremDepo AS t (PoliKey, DueFrom, NumbOfPrem, DueTo, DateOfPaym, Premium, LateFees, MiscChar, TotaAmou, TranType,
			TranNumb, Dishonoured, ModeofPaym, CheqNumb, Bank, Branch, CollCent, Remarks, PaymMode, ModiBy)
		VALUES (polikey, duefrom, numbofprem, dueto, dateofpaym, premium, latefees, miscchar, totaamou, trantype,
			trannumb, coalesce(dishonoured, 0), modeofpaym, cheqnumb, bank, branch, collcent, remarks, paymmode, modiby)
		RETURNING t.PremDepoKey INTO premdepokey;
	ELSE
		UPDATE UXPremDepo t SET (PoliKey, DueFrom, NumbOfPrem, DueTo, DateOfPaym, Premium, LateFees, MiscChar, TotaAmou, TranType,
			TranNumb, Dishonoured, ModeofPaym, CheqNumb, Bank, Branch, CollCent, Remarks, PaymMode, ModiBy)
		= (polikey, duefrom, numbofprem, dueto, dateofpaym, premium, latefees, miscchar, totaamou, trantype,
			trannumb, coalesce(dishonoured, 0), modeofpaym, cheqnumb, bank, branch, collcent, remarks, paymmode, modiby)
		WHERE t.PremDepoKey = premdepokey;
	END IF;
END $$;

CREATE FUNCTION spPremiumDepositsDelete(premdepokey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXPremDepo d WHERE d.PremDepoKey = $1 $$;

-- The policy's deposits that run past the date.
CREATE FUNCTION spPremiumDepositsRecordCount(polikey int, duedate timestamp) RETURNS int LANGUAGE sql AS
$$ SELECT count(*)::int FROM UXPremDepo d WHERE d.PoliKey = $1 AND d.DueTo > $2 $$;

CREATE FUNCTION spPremiumDepositsPolicyUpdate(FUPDate timestamp, PoliStatCode int, DueDate timestamp, PoliKey int, TotaPremPaid numeric)
RETURNS void LANGUAGE sql AS
$$ UPDATE UXPolicy p SET FUPDate = $1, PoliStatCode = $2, DueDate = $3, TotaPremPaid = $5 WHERE p.PoliKey = $4 $$;

CREATE FUNCTION spCommReceivableSave(PremDepoKey int, DueDate timestamp, Premium numeric, PoliYear int, CommReceivable numeric,
	OUT ReceivableID int) LANGUAGE sql AS
$$ INSERT INTO UXCommReceivable (PremDepoKey, DueDate, Premium, PoliYear, CommReceivable) VALUES ($1, $2, $3, $4, $5) RETURNING ReceivableID $$;

CREATE FUNCTION spCommReceivableDelete(premdepokey int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXCommReceivable r WHERE r.PremDepoKey = $1 $$;

CREATE FUNCTION spPremiumDepositUlipTranGet(premdepokey int) RETURNS SETOF UXUlipTran LANGUAGE sql AS
$$ SELECT * FROM UXUlipTran t WHERE t.PremDepoKey = $1 $$;

CREATE FUNCTION spPremiumDepositUlipTranDetailGet(tranid int)
RETURNS TABLE (TranId int, FundId int, Fund varchar, NAV numeric, Units numeric, CBUnits numeric, Remark varchar) LANGUAGE sql AS
$$ SELECT * FROM spUlipTranDetails($1) $$;

-- ---------------------------------------------------------------- Commission receipts, keyed by ReceivableID
CREATE FUNCTION spCommReceiptsGetKeyRows(sortcolumn text DEFAULT '')
RETURNS TABLE (ReceivableID int, PoliNumb varchar, DueDate timestamp, CommReceivable int) LANGUAGE plpgsql AS $$
BEGIN
	RETURN QUERY EXECUTE format('SELECT * FROM (SELECT cr.ReceivableID, p.PoliNumb, cr.DueDate, cr.CommReceivable FROM UXCommReceivable cr'
		' JOIN UXPremDepo d ON d.PremDepoKey = cr.PremDepoKey LEFT JOIN UXPolicy p ON p.PoliKey = d.PoliKey) k ORDER BY %I', SortColumn($1, 'receivableid'));
END $$;

-- The receivable with its open receipt and every column the receipt save reads.
CREATE VIEW CommReceiptRow AS
	SELECT cr.ReceivableID, r.ReceivedID, r.CommReceived, r.CommBillID, r.ModiBy, p.InsuID, cr.CommReceivable, cr.Remarks,
		cr.IsReco, d.PoliKey, cr.DueDate, d.DateOfPaym AS DateOfPayment, cr.Premium, d.TranType, d.PaymMode, cr.PoliYear, p.FUPDate
	FROM UXCommReceivable cr JOIN UXPremDepo d ON d.PremDepoKey = cr.PremDepoKey JOIN UXPolicy p ON p.PoliKey = d.PoliKey
	LEFT JOIN UXCommReceived r ON r.ReceivableID = cr.ReceivableID AND r.CommRecoID IS NULL;
CREATE FUNCTION spCommReceiptsGetRow(receivableid int) RETURNS SETOF CommReceiptRow LANGUAGE sql AS
$$ SELECT * FROM CommReceiptRow r WHERE r.ReceivableID = $1 $$;

CREATE FUNCTION spCommissionReceiptsSave(commReceived int, commBillID int, receivableID int, modiBy int, receivedID int)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
	IF coalesce(receivedid, 0) = 0 THEN
		INSERT INTO UXCommReceived (ReceivableID, CommReceived, CommBillID, ModiBy) VALUES (receivableid, commreceived, commbillid, modiby);
	ELSE
		UPDATE UXCommReceived t SET (ReceivableID, CommReceived, CommBillID, ModiBy) = (receivableid, commreceived, commbillid, modiby)
		WHERE t.ReceivedID = receivedid;
	END IF;
END $$;

CREATE FUNCTION spCommRecievedDelete(receivableid int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM UXCommReceived r WHERE r.ReceivableID = $1 AND r.CommRecoID IS NULL $$;

-- ---------------------------------------------------------------- Commission recovery, keyed by ReceivedID
CREATE FUNCTION spCommRecoGetKeyRows(sortcolumn text DEFAULT '')
RETURNS TABLE (ReceivedID int, PoliNumb varchar, CommReceived int, RecoAmou float) LANGUAGE plpgsql AS $$
BEGIN
	RETURN QUERY EXECUTE format('SELECT * FROM (SELECT r.ReceivedID, p.PoliNumb, r.CommReceived, r.RecoAmou FROM UXCommReceived r'
		' JOIN UXCommReceivable cr ON cr.ReceivableID = r.ReceivableID JOIN UXPremDepo d ON d.PremDepoKey = cr.PremDepoKey'
		' LEFT JOIN UXPolicy p ON p.PoliKey = d.PoliKey) k ORDER BY %I', SortColumn($1, 'receivedid'));
END $$;

-- A recovery line as the save reads it from the CommRecovery table, with its bill as RecoBillId.
CREATE VIEW CommRecoveryRow AS
	SELECT r.RecoCaus IS NOT NULL AS "Select", r.ReceivedID, r.ReceivableID, cr.PremDepoKey, p.PoliNumb, cr.CommReceivable,
		r.CommReceived, r.RecoAmou, r.RecoCaus, r.CommRecoID AS RecoBillId, coalesce(t.CommToleAmou, 0) AS CommToleAmou,
		coalesce(t.IsPlusTole, 0) AS IsPlusTole, coalesce(t.IsMinuTole, 0) AS IsMinuTole
	FROM UXCommReceived r JOIN UXCommReceivable cr ON cr.ReceivableID = r.ReceivableID
	JOIN UXPremDepo d ON d.PremDepoKey = cr.PremDepoKey JOIN UXPolicy p ON p.PoliKey = d.PoliKey
	LEFT JOIN UXCommTolerance t ON t.InsuID = p.InsuID;
CREATE FUNCTION spCommRecoGetRow(receivedid int) RETURNS SETOF CommRecoveryRow LANGUAGE sql AS
$$ SELECT * FROM CommRecoveryRow r WHERE r.ReceivedID = $1 $$;
