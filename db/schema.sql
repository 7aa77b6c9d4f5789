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

-- getAuditclientbrokerage
-- U10 account master (group 1 = clients), U18 branch master, U09 audit trail (one row a changed field; U09SREF_U09 the master it belongs to:
-- U10 client, U11 client detail, U05 client exchange registration, U06 client brokerage); LDBO.U09 holds the LDBO login's own operations.
CREATE TABLE IF NOT EXISTS u10 (u10fir_u10 numeric, u10acd_u10 varchar(20), u10nam_u10 varchar(100), u10gid_u10 numeric, u10sbr_u10 varchar(10),
  u10fam_u10 varchar(20), u10sfm_u10 varchar(20), u10dlr_u10 varchar(20), u10cdl_u10 varchar(20), u10tld_u10 varchar(20), u10int_u10 varchar(20), u10rmg_u10 varchar(20));
CREATE TABLE IF NOT EXISTS u18 (u18fir_u18 numeric, u18sbr_u18 varchar(10), u18sbh_u18 varchar(60), u18sub_u18 varchar(10));
CREATE TABLE IF NOT EXISTS u09 (u09fir_u09 numeric, u09sref_u09 varchar(3), u09acd_u09 varchar(20), u09exc_u09 varchar(10), u09bkt_u09 varchar(10),
  u09fld_u09 varchar(30), u09old_u09 varchar(100), u09new_u09 varchar(100), u09act_u09 char(1), u09usr_u09 varchar(20), u09dat_u09 date);
CREATE SCHEMA IF NOT EXISTS ldbo;
CREATE TABLE IF NOT EXISTS ldbo.u09 (LIKE public.u09);
