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

-- getAuditDemat, getAuditCashBank
CREATE TABLE IF NOT EXISTS auditaccountdetailslog (
  accountnumber varchar(20), ucctype varchar(10), name1 varchar(100), name2 varchar(100), name3 varchar(100),
  deptype varchar(10), depaccountnumber varchar(20), deptypeandname varchar(40), createdt date,
  clb1code varchar(20), clb1accountnumber varchar(20), clb2code varchar(20), clb2accountnumber varchar(20), firmcode varchar(10), firmnumber varchar(10),
  introducercode varchar(20), fmrelcode varchar(20), proccode varchar(20), clcode varchar(20), clsegment varchar(20), shortname varchar(40),
  contractpersonname varchar(100), contractdesignation varchar(40), contracttype varchar(20), contracttype1 varchar(20), contracttype2 varchar(20),
  contracttype3 varchar(20), contracttype4 varchar(20), dpid varchar(20), dpname varchar(100), cltype varchar(10),
  category1 varchar(20), category2 varchar(20), category3 varchar(20), category4 varchar(20), category5 varchar(20),
  banknameandacno varchar(100), pan varchar(20), con_a varchar(10), con_b varchar(10),
  inactivefrom date, activefrom date, operation varchar(1), cdt date
);
CREATE TABLE IF NOT EXISTS auditaccountdetails (LIKE auditaccountdetailslog);
CREATE TABLE IF NOT EXISTS gentable (enttyp varchar(10), enttypcd varchar(10), entcd varchar(10), groupname varchar(100), lad numeric);
CREATE TABLE IF NOT EXISTS irep_customeraccountdetails (
  accountnumber varchar(20), ucc_familycode varchar(20), finconsubcode varchar(20), ucc_sbcatcode varchar(20), ucc_subfamilycode varchar(20),
  ucc_dealercode varchar(20), ucc_teamleadercode varchar(20), ucc_branchcode varchar(20)
);
CREATE TABLE IF NOT EXISTS ltcashbanktransactions (
  tran_date_bl date, created_date_bl date, operator_type varchar(10), sub_acct_code varchar(20), gl_code varchar(20), tran_type char(1),
  voucher_no varchar(20), voucher_date date, net_amount numeric, instrument_date date, instrument_no varchar(20), instrument_bank_code varchar(20),
  effective_instrument_date date, narration varchar(200), entered_by varchar(30), remarks varchar(100)
);
CREATE TABLE IF NOT EXISTS ltsharebalances (sub_acct_code varchar(20), gl_code varchar(20), company_code varchar(20), branch_code varchar(20), net_quantity_shares numeric);
CREATE TABLE IF NOT EXISTS ldclientmaster (
  client_code varchar(20), co_operator_name varchar(200), ssi_number varchar(100), account_no varchar(20), client_name varchar(100), status varchar(10),
  member_type_code varchar(10), scheme_code varchar(10), branch_code varchar(20), default_bank_code varchar(20)
);
CREATE TABLE IF NOT EXISTS ldclientmasteradditional (
  client_code varchar(20), pan_number varchar(100), pan_exempted varchar(1), status varchar(10), family_code varchar(20), sub_family_code varchar(20),
  dealer_code varchar(20), team_leader_code varchar(20), introducer_code varchar(20), relationship_code varchar(20)
);
CREATE TABLE IF NOT EXISTS ldaccountoperatormaster (acct_operator_code varchar(20), acct_operator_name varchar(100), status varchar(10));
CREATE TABLE IF NOT EXISTS ldaccountmain (
  account_no varchar(20), client_code varchar(20), status varchar(10), scheme_code varchar(10), active_instrument_no varchar(40), active_bank_code varchar(20),
  company_code varchar(20), branch_code varchar(20)
);
CREATE TABLE IF NOT EXISTS ldglmaster (gl_code varchar(20), gl_name varchar(100), status varchar(10));
CREATE TABLE IF NOT EXISTS ldmembershiptypes (member_type_code varchar(10), member_type varchar(50), status varchar(10));
CREATE TABLE IF NOT EXISTS mst_branch (branch_code varchar(20), branch_name varchar(100), scheme_code varchar(10));
CREATE TABLE IF NOT EXISTS mst_schemes (scheme_code varchar(10), region_name varchar(50));
CREATE TABLE IF NOT EXISTS ldbankmaster (bank_code varchar(20), ifsc_code varchar(20), bank_name varchar(100), bank_branch varchar(100), status varchar(10));
CREATE TABLE IF NOT EXISTS mst_firm_attributes (attribute1_type varchar(50), attribute1_value varchar(100), attribute_status varchar(10));
