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

-- AuditReceiptRequest, getAuditJournal, getAuditOpeningBal, getAuditHavala
CREATE TABLE IF NOT EXISTS property_lists (codename varchar(30), codevalue varchar(30), codevaluee varchar(30));
CREATE TABLE IF NOT EXISTS jtvoucher (
  trandate date, trantime varchar(10), tranbasecode varchar(10), trancode varchar(20), vouchercode varchar(20), voucherno varchar(20), modname varchar(50),
  narration varchar(200), dracctcode varchar(20), cracctcode varchar(20), baseamount numeric, reversal numeric, revflag numeric, excfirmcode numeric,
  branchid varchar(20), famcode varchar(20), subfamcode varchar(20), dealercode varchar(20), teamleadercode varchar(20), introauthcode varchar(20),
  relationshipcode varchar(20), break_opt varchar(20)
);
CREATE TABLE IF NOT EXISTS onlacttran (bascode varchar(10), vouchercode varchar(20));
CREATE TABLE IF NOT EXISTS houvertran (
  trandate date, trantime varchar(10), trancode varchar(20), vouchercode varchar(20), tagcode varchar(10), modname varchar(50), empcode varchar(20),
  branchcode varchar(20), acctcode varchar(20), acctopname varchar(100), bankname varchar(100), narration varchar(200), debit numeric, open numeric,
  close numeric, nex numeric, lfeamount numeric, baseamount numeric, reversal numeric, revflag numeric, excfirmcode numeric, vername varchar(50),
  break_opt varchar(20)
);
CREATE TABLE IF NOT EXISTS appvariable (modname varchar(50), oper_flg varchar(1));
CREATE TABLE IF NOT EXISTS auditmaster (
  auditdate date, recorddate date, branch_recorddate date, recordnumber numeric, branch_recordnumber numeric, activitycode numeric, dataorigin numeric,
  financialyear numeric, screencode numeric, activity varchar(200), operatorip varchar(50), operatorid varchar(50), devicename varchar(100),
  operatoripwan varchar(50), operatorcode varchar(20), firmnumber varchar(10), branchcode varchar(20), departmentunitcode varchar(20),
  screenname varchar(100), serverip varchar(50), productname varchar(100), productversion varchar(50), productvendor varchar(100), proxiedip varchar(50)
);
CREATE TABLE IF NOT EXISTS operatormaster (code varchar(20), operatorname varchar(100));
CREATE TABLE IF NOT EXISTS auditnaturemaster (code numeric, usage varchar(50), shortdescription varchar(100), osname varchar(50));
CREATE TABLE IF NOT EXISTS usermaster (globalidtag varchar(50));
CREATE TABLE IF NOT EXISTS screenmaster (code numeric, metadata varchar(200));
CREATE SCHEMA IF NOT EXISTS system;
-- The voucher number as the unit shows it: unit code / branch voucher number (the firm's number where there is none).
CREATE OR REPLACE FUNCTION system.mt_dg_voucherno_with_unit(tcFirmnumber varchar, tnRecordnumber numeric, tdRecorddate date, tnBranchrecordnumber numeric, tcUnitcode varchar)
RETURNS varchar AS $$ SELECT concat_ws('/', tcUnitcode, COALESCE(tnBranchrecordnumber, tnRecordnumber)) $$ LANGUAGE sql STABLE;
CREATE TABLE IF NOT EXISTS receipt (
  rt_trntype varchar(2), rt_firmnumber varchar(10), rt_transdate date, rt_posted numeric, prt_transdate date, prt_tick_code varchar(20),
  prt_narration varchar(200), prt_bookno varchar(20), prt_amt numeric, prt_locnum numeric, prt_userid varchar(20), operator_id varchar(20), numvalue numeric,
  payment_analysis varchar(10), cash_dtl numeric, chq_dtl numeric, eft_dtl numeric, local_dtl numeric, frn_dtl numeric, dep_dtl numeric, adv_dtl numeric
);
CREATE TABLE IF NOT EXISTS audit_master (
  firmnumber varchar(10), am_funtion varchar(10), am_var_value varchar(20), am_coa_level1_id varchar(10), am_coa_level2_id varchar(10),
  am_coa_level3_id varchar(10), am_coa_level4_id varchar(10), am_coa_level4_digitlength numeric, am_coa_level5_digitlength numeric
);
CREATE TABLE IF NOT EXISTS coa (
  coa_level1_id varchar(10), coa_level2_id varchar(10), coa_level3_id varchar(10), coa_level4_id varchar(10), coa_dtl_code numeric, costcenter_yn numeric,
  coa_dtl_source_code varchar(10), coa_level4_code varchar(20), coa_source_code varchar(20)
);
-- Oracle's DECODE with seven search/result pairs (orafce's stops at eight arguments).
CREATE OR REPLACE FUNCTION public.decode(text, text, anyelement, text, anyelement, text, anyelement, text, anyelement, text, anyelement, text, anyelement, text, anyelement)
RETURNS anyelement AS $$ SELECT CASE $1 WHEN $2 THEN $3 WHEN $4 THEN $5 WHEN $6 THEN $7 WHEN $8 THEN $9 WHEN $10 THEN $11 WHEN $12 THEN $13 WHEN $14 THEN $15 END $$ LANGUAGE sql IMMUTABLE;
-- Oracle's LPAD takes a number to pad and a NUMBER length (coa codes, audit_master digit lengths).
CREATE OR REPLACE FUNCTION public.lpad(numeric, numeric, text) RETURNS text AS $$ SELECT pg_catalog.lpad($1::text, $2::int, $3) $$ LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION public.lpad(text, numeric, text) RETURNS text AS $$ SELECT pg_catalog.lpad($1, $2::int, $3) $$ LANGUAGE sql IMMUTABLE;
-- Oracle's DECODE of a NUMBER against an integer literal (orafce's anyelement wants one type).
CREATE OR REPLACE FUNCTION public.decode(numeric, numeric, text, text) RETURNS text AS $$ SELECT CASE WHEN $1 = $2 THEN $3 ELSE $4 END $$ LANGUAGE sql IMMUTABLE;
