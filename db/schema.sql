-- Schema of the audit reports for the Oracle stand-in (PostgreSQL 15 + orafce; search_path public, oracle, pg_catalog).

-- Oracle's || ignores NULL operands (every report's concatenations)
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text AS $$ SELECT concat($1, $2) $$ LANGUAGE sql IMMUTABLE;
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);

-- getAuditLockTable, getAuditMFNotional
CREATE TABLE cmacnthist (
  nuniqrec numeric, nfirm_id numeric, naccntid numeric, nbranch_id numeric, nlastupd_userid numeric, nmcno numeric, lckacc numeric,
  defunct varchar(1), ctractno varchar(20), cidacctcode varchar(20), cbrokerref varchar(20), maddr text, cmaddr1 varchar(60), cmaddr2 varchar(60),
  dregdate date, dcancel date, dreinst date, ddeath date, dclosedate date, dapproved date, daccountstartdate date, dact_prosp date,
  dbirth date, dmodified date, dlasttrxdt date,
  lclosed numeric, lpoanodis numeric, lpobatch numeric, ldemut numeric, lcmfn numeric,
  csac varchar(20), cacc_type varchar(10), cacc_status varchar(10), cfax_no varchar(20), cstatus varchar(10), cmfnacno varchar(20),
  cassetcode varchar(10), cptrendind varchar(10), cacc_map_type varchar(10), cbenn_acc_type varchar(10), cholding_id varchar(20), cunittrust varchar(10),
  cfamily_code varchar(20), csubfamily_code varchar(20), cdealer_code varchar(20), ccurdealercode varchar(20), ctemleader_code varchar(20),
  cintroducer varchar(20), crelationshipmgr_code varchar(20)
);
CREATE TABLE caccount (
  nfirm_id numeric, naccntid numeric, nuniqrec numeric, nmcno numeric, nlastupd_userid numeric,
  cacccode varchar(20), caccname varchar(100), defunct varchar(1), maddr text, cmaddr1 varchar(60), cmaddr2 varchar(60),
  dregdate date, dcancel date, dreinst date, ddeath date, dclosedate date, dapproved date, daccbustmp date, dact_prosp date, dbirth date, dlasttrxdt date,
  lclosed numeric, lpoanodis numeric, lpobatch numeric, ldemut numeric, lmf numeric,
  csac varchar(20), cacc_type varchar(10), cacc_status varchar(10), cfax varchar(20), cstatus varchar(10), ctract_no varchar(20), cmfn_acc_no varchar(20),
  casset varchar(10), cptrendind varchar(10), cacc_map_type varchar(10), cbenn_acc_type varchar(10), chold_id varchar(20), cunittrust varchar(10)
);
CREATE TABLE superuser (nusr_id numeric, cusername varchar(50));
CREATE TABLE tauditdetails (cacctcode varchar(20), cvou_no varchar(10), cint_yn varchar(1));

-- AuditBranchmismatchsave
-- the back office's voucher lines and document lines, the log the voucher trigger keeps, the steps of a run
CREATE TABLE IF NOT EXISTS tvoucher (cfirmnumber varchar(4), nfinancialyear numeric, cvoucherno varchar(10), dvoudate date, cslno varchar(14), cbranchcode varchar(4), cdrcr char(1), cauditcode varchar(4));
CREATE TABLE IF NOT EXISTS tdocvou (cfirmnumber varchar(4), nfinancialyear numeric, cvoucherno varchar(10), dvoudate date, cslno varchar(14), cbranchcode varchar(4));
CREATE TABLE IF NOT EXISTS tvoucherlog (cslno varchar(14), coldbranchcode varchar(4), cbranchcode varchar(4), cauditcode varchar(4));
CREATE OR REPLACE FUNCTION tvoucher_log() RETURNS trigger AS $$
BEGIN
  INSERT INTO tvoucherlog VALUES (NEW.cslno, OLD.cbranchcode, NEW.cbranchcode, NEW.cauditcode);
  RETURN NEW;
END $$ LANGUAGE plpgsql;
CREATE OR REPLACE TRIGGER trg_tvoucher_log AFTER UPDATE ON tvoucher FOR EACH ROW EXECUTE FUNCTION tvoucher_log();
CREATE TABLE IF NOT EXISTS tbmprocess (nprocessid numeric, cfirmnumber varchar(4), nfinancialyear numeric, cstep varchar(30), dstep date);
-- one result table a report code
CREATE TABLE IF NOT EXISTS tbm_dupv (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_dupa (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_nadc (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_nadv (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_dbtr (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_almr (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_dupd (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_uavz (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bsna (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_pvnb (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_rvnb (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_jvnb (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bvnb (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bm01 (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bm02 (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bm03 (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bm04 (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
CREATE TABLE IF NOT EXISTS tbm_bm05 (creportcode varchar(4), cdescription varchar(4), crefnumber varchar(10), cslno varchar(14), cbranchcode varchar(4), dactdate date);
