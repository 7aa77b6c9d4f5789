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

-- getAuditFatcaGuardianpoa
CREATE SCHEMA IF NOT EXISTS lpaa;
CREATE TABLE IF NOT EXISTS lpaa.amendedbps (
  bpid varchar(20), reqcode varchar(20), name varchar(100), poa varchar(100), poa1 varchar(100), poa2 varchar(100), poa3 varchar(100), poacc varchar(100),
  custlang varchar(10), source_reference varchar(20), postdate date, createdon date, createdby varchar(30), onashear10per varchar(1),
  source_module varchar(30), artifact_id varchar(20), process_id varchar(20), poststatus numeric
);
CREATE TABLE IF NOT EXISTS lpaa.ldacctholderprofiles (
  bpid varchar(20), name1 varchar(100), name2 varchar(100), langkey varchar(10), crtimestmp_dt date, uptimestmp_dt date, usrstamp varchar(30),
  flagstmp varchar(1), onashear10per varchar(1), non_individualind numeric, legalentityind numeric
);
CREATE TABLE IF NOT EXISTS lpaa.ldaddress (
  bpid varchar(20), poa varchar(100), poa1 varchar(100), poa2 varchar(100), poa3 varchar(100), poa4 varchar(100), validtodate date
);
CREATE TABLE IF NOT EXISTS lpaa.ldag (
  bpid varchar(20), firmnumber varchar(10), bpname varchar(100), bpnameextended varchar(200), branchid varchar(20), familyid varchar(20),
  subfamilyid varchar(20), dealerid varchar(20), curdealercode varchar(20), teamleaderid varchar(20), introducerid varchar(20), agentcode varchar(20)
);
