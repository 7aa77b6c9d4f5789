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

-- getDailhit, getDailhit_1, getDailhit_2, getDailhit_3
-- Oracle takes upper()/lower() of a NUMBER (AUDIT_LOG.P_MENU, screens.MENU) as of its text.
CREATE OR REPLACE FUNCTION public.upper(numeric) RETURNS text AS $$ SELECT upper($1::text) $$ LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION public.lower(numeric) RETURNS text AS $$ SELECT lower($1::text) $$ LANGUAGE sql IMMUTABLE;
CREATE TABLE IF NOT EXISTS audit_log (
  p_trnno numeric, p_counter numeric, p_trndate date, p_intype varchar(20), p_menu numeric, p_menuoption varchar(100), p_keytext varchar(100),
  p_keyvalue varchar(100), p_oldrefno varchar(50), p_oldqty numeric, p_oldamt numeric, p_newrefno varchar(50), p_newqty numeric, p_newamt numeric,
  p_detial varchar(4000), p_oper varchar(50), last_updated_time date, p_indate date, p_mysystem varchar(100), p_loginshop varchar(50),
  p_ipaddress varchar(50), fld_priority numeric
);
CREATE SCHEMA IF NOT EXISTS oragold;
CREATE TABLE IF NOT EXISTS oragold.lmvx_partnopart (partno numeric, range1 numeric);
CREATE TABLE IF NOT EXISTS oragold.lmvx_partnoyear (partno numeric, finyear varchar(20));
CREATE TABLE IF NOT EXISTS listoftransaction (
  fyear varchar(10), ent_date date, firm_nm varchar(100), firm_name varchar(100), screenno numeric, screenname varchar(100), action varchar(50),
  operator_id varchar(20), operator_name varchar(50), operatorname varchar(50), macaddress varchar(50), modifieddate date, host_name varchar(100),
  action_details varchar(4000), trancode varchar(20), menu varchar(100), headoption varchar(100), menuoption varchar(100), schname varchar(50),
  location varchar(100), begin_time date, end_time date, total_min numeric, total_hr numeric, yearmth numeric, yyyymm numeric, yeardt numeric, mnth numeric
);
CREATE TABLE IF NOT EXISTS screens (screenno numeric, menu numeric);
CREATE TABLE IF NOT EXISTS ms_ldmslreport (screenno numeric, tablename varchar(100));
-- The year's report table of gcFinancialyear 2024: the SQL names none of its columns, it is only cross-joined.
CREATE TABLE IF NOT EXISTS ms_ldmslreport_2024 ();
