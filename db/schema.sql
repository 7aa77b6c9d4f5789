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

-- getAuditAccEdit
CREATE TABLE IF NOT EXISTS br_branch (firmnumber varchar(10), branchcode varchar(10), printname varchar(100));
CREATE TABLE IF NOT EXISTS ac_dealer (firmnumber varchar(10), intr_id varchar(20), printname varchar(100));
CREATE TABLE IF NOT EXISTS fn_cust_mast (firmnumber varchar(10), branchcode varchar(10), customerid varchar(20), acctname varchar(100), parentacctcode varchar(20),
  agent_id varchar(20), cur_cus_id varchar(20), relationshipid varchar(20), cancelled varchar(1), rep_ids varchar(20), subrep_ids varchar(20),
  branch_id varchar(20), tlead_id varchar(20));
CREATE TABLE IF NOT EXISTS fn_cust_pers (firmnumber varchar(10), customerid varchar(20), mobileno varchar(20), telephoneno varchar(20), orgordno varchar(20),
  dralloamt numeric, drintamt numeric, drodintamt numeric, drpenintamt numeric, drwaiveintamt numeric);
CREATE TABLE IF NOT EXISTS ag_pers_addr (firmnumber varchar(10), customerid varchar(20), setup_id varchar(20), add_type varchar(1), appcaddress varchar(200), locality varchar(100));
CREATE TABLE IF NOT EXISTS ac_rct_mast (firmnumber varchar(10), customerid varchar(20), rectype varchar(1), rctno varchar(20), orddate date, receipttype varchar(10),
  adddon_date date, adddon_no varchar(20), status varchar(10), favour varchar(100), postamt numeric, modeofpay varchar(10), payref varchar(20), chqdate date,
  instrno varchar(20), issuedat varchar(50), adddon_type varchar(10), narration varchar(200), monthlyinc numeric, okfl varchar(1), fundable varchar(1), loggeduser varchar(30));
CREATE TABLE IF NOT EXISTS vhac_rct_mast (LIKE ac_rct_mast);
CREATE TABLE IF NOT EXISTS ac_intro_rel (firmnumber varchar(10), customerid varchar(20), recordid varchar(20), introducer_id varchar(20));

-- getAuditOffOrderentry
CREATE SCHEMA IF NOT EXISTS appacctxn;
CREATE SCHEMA IF NOT EXISTS sgrdata;
CREATE TABLE IF NOT EXISTS dba_ar_appmasterview (firmnumber varchar(10), acccode varchar(20), tran_code varchar(20), acctopname varchar(100), pn_ho varchar(10),
  sup_acctopname varchar(100), hocode varchar(10), mobile_phone varchar(20));
CREATE TABLE IF NOT EXISTS dba_ar_transview (firmnumber varchar(10), tran_code varchar(20), contract_num varchar(20), postdate date, tran_date date, relcode varchar(20),
  debitqty numeric, creditqty numeric, dealercode varchar(20), leadercode varchar(20));
CREATE TABLE IF NOT EXISTS appacctxn.bdbdlmaster (acccode varchar(20), acctopname varchar(100));
CREATE TABLE IF NOT EXISTS sgrdata.bdhp_srats_dc (firmnumber varchar(10), acccode varchar(20), acctopname varchar(100), pn_ho varchar(10), post_date date,
  stockcode varchar(20), hocode varchar(10), productname varchar(100), productqty numeric, tran_qty numeric, ref1 varchar(20), account varchar(20),
  jvpost_flag numeric, save_price numeric, mand_price numeric);
-- AuditUserLogon, AuditUserModification, AuditBranch, Auditdatabase, Auditmenu
CREATE TABLE IF NOT EXISTS gssusers (firmid numeric, userid numeric, username varchar(50), operatorname varchar(50),
  firstname varchar(50), middlename varchar(50), lastname varchar(50), displayname varchar(100));
CREATE TABLE IF NOT EXISTS gssuserlog (firmsid numeric, computersid numeric, username varchar(50), logontimestamp date,
  clientipaddress varchar(50), clientcomputername varchar(100));
CREATE TABLE IF NOT EXISTS gssappl_params (firmid numeric, userid numeric, table_name varchar(50), field_name varchar(50), record_id varchar(50),
  old_value varchar(4000), new_value varchar(4000), operation varchar(20), timestamp date);
CREATE TABLE IF NOT EXISTS gne_ucaudituser (auditid numeric, firmnumber numeric, logonid varchar(50), methodname varchar(100));
CREATE TABLE IF NOT EXISTS gne_ucauditaddoninfo (auditid numeric, accountnumber varchar(20), categorycode varchar(20), quickcode varchar(20),
  ordernumber varchar(20), companyid varchar(20), contactnumber varchar(20), docrefnumber varchar(20), documentname varchar(100), offnumber varchar(20), messageid varchar(50));
CREATE TABLE IF NOT EXISTS gne_ucaudittab (auditid numeric, methodname varchar(100), lineagent varchar(100), eventlocation varchar(100), tracenumber varchar(50), eventdatetime date);
CREATE TABLE IF NOT EXISTS gne_logauditaddoninfo (LIKE gne_ucauditaddoninfo);
CREATE TABLE IF NOT EXISTS gne_logaudittab (LIKE gne_ucaudittab);
CREATE SCHEMA IF NOT EXISTS ldaudit;
CREATE TABLE IF NOT EXISTS ldaudit.visitmodulelocatoraccessed (adtimestamp date, adfileno numeric, adp1component varchar(100), adeventtype numeric,
  adp2component varchar(100), adlevelidtype numeric, adlevelid numeric, adadditionalinfo text, isaudit numeric, operator varchar(50), machine varchar(100),
  refkey varchar(50), justification varchar(200), ipaddress varchar(50), cfflag varchar(1), productversion varchar(20), locatorfilename varchar(200));
CREATE TABLE IF NOT EXISTS ldaudit.methodblobaccessed (LIKE ldaudit.visitmodulelocatoraccessed);
CREATE TABLE IF NOT EXISTS userlocator (standardfile varchar(200));
CREATE TABLE IF NOT EXISTS ldb_audit_log (date_time date, operator varchar(50), operation varchar(50), company varchar(100), branch varchar(20),
  reg_no varchar(20), cus_name varchar(100), leadid varchar(20), cus_address varchar(200), cus_status varchar(20), product_code varchar(20),
  type varchar(20), cons_ref varchar(20), firm_number varchar(10));
CREATE TABLE IF NOT EXISTS ldb_effected_staff (user_id varchar(50), effected_staff varchar(100));
CREATE TABLE IF NOT EXISTS ldb_report (reg_audit_change_date date, reg_audit_change_operator varchar(50), opr_name varchar(100),
  reg_audit_change_operation varchar(50), firm_name varchar(100), reg_audit_change_branch varchar(20), reg_number varchar(20), name1 varchar(100),
  leadid varchar(20), address varchar(200), status varchar(20), productissue varchar(20), reg_type varchar(20), reg_fee_ref varchar(20), firm_number varchar(10));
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

-- getAuditDelivery, getAuditTerminalBrok
CREATE TABLE IF NOT EXISTS t_packet_detail (sight_code varchar(10), sale_nbr varchar(20), packet_nbr varchar(20), receipt_nbr varchar(20), cert_nbr varchar(30),
  gia_cert_nbr varchar(30), status varchar(10), returned varchar(1), seller_code varchar(30), shape_code varchar(10), shape_color numeric, po_code varchar(10),
  usda_code varchar(10), wt_code varchar(10), fan_code varchar(10), noble_code varchar(10), pr_char_wt varchar(10), pr_wt numeric, final_et numeric,
  final_wt varchar(20), final_value varchar(20), workdesk_price varchar(20), av_date varchar(8), s_line numeric, tot_line numeric);
CREATE TABLE IF NOT EXISTS t_log_match_bill (sight_code varchar(10), sale_nbr varchar(20), process_code varchar(10), seller_code varchar(30), buyer_code varchar(20),
  quote_nbr varchar(20), tit_nbr varchar(20), sys_date date);
CREATE TABLE IF NOT EXISTS st_t_log_match_bill (sight_code varchar(10), sale_nbr varchar(20), workdesk_id varchar(20));
CREATE TABLE IF NOT EXISTS terminal_broker (dbrok_code varchar(30), old_dbrok_code varchar(30), dbrok_name varchar(100), bb_nlc varchar(20), dbrok_acct_ctra varchar(20));
CREATE TABLE IF NOT EXISTS project (proj_code varchar(20), prato_name varchar(100), creditstamp varchar(20), opti_option varchar(20), prop_name varchar(100),
  prdep_name varchar(30), prcos_name varchar(30), prreg_name varchar(30));
CREATE TABLE IF NOT EXISTS opit_item (proj_code varchar(20), enco_code varchar(20));
CREATE TABLE IF NOT EXISTS exchange (enco_code varchar(20));
CREATE TABLE IF NOT EXISTS access (access_code varchar(20), unique_id varchar(20));
CREATE TABLE IF NOT EXISTS access_table (access_code varchar(20), proj_code varchar(20));

-- getAuditPhyCertificate
CREATE TABLE IF NOT EXISTS ldg_namcod (fcg_sakcod varchar(10), fbr_code varchar(10), fcg_codnum varchar(20), fcg_oprnum varchar(20), fcg_accnar varchar(100),
  fcg_accar2 varchar(100), fct_acccls varchar(10), flg_phymtc varchar(1), fcg_accopf varchar(10), fdt_accopn date, fdt_dldate date);
CREATE TABLE IF NOT EXISTS ldg_accopf (fcg_accopf varchar(10));
CREATE TABLE IF NOT EXISTS generalmaster (fcg_sakcod varchar(10), fbr_code varchar(10), fcg_codnum varchar(20), fcg_oprnum varchar(20), fcg_ctgcod varchar(10),
  fcg_accopf varchar(10), fcg_fmlyhed varchar(20), fcg_dlrcod varchar(10));
CREATE TABLE IF NOT EXISTS tbl_operational (fcg_sakcod varchar(10), fcg_codnum varchar(20), fcg_oprnum varchar(20), fcg_oprcod varchar(10), fcg_oprnam varchar(100),
  fcg_fmlyflg varchar(1), fcg_emailad varchar(100), fcg_reasem varchar(100), fcg_smsmob varchar(20), fcg_rltcod varchar(10), fcn_rnknbr numeric, flg_jntflg varchar(1));
CREATE TABLE IF NOT EXISTS tbl_category (fcg_oprcod varchar(10), fcg_ctgdes varchar(100));
CREATE TABLE IF NOT EXISTS dealer (fcg_sakcod varchar(10), fcg_dlrbrn varchar(10), fcg_dlrcod varchar(10), fcg_dlrnam varchar(100));
CREATE TABLE IF NOT EXISTS branchmaster (fbr_brncod varchar(10), fcg_branchnm varchar(100));

-- getAuditFirmBehaviour
CREATE SCHEMA IF NOT EXISTS adb;
CREATE TABLE IF NOT EXISTS audit (firmnumber varchar(10), auditfirmname varchar(100), auditdate date, audittime varchar(10), auditauthor varchar(50),
  isscheduledvisited varchar(1), ispreviouslyresolved varchar(1), messageforsalesrep varchar(200), problemcomments varchar(200), actiontaken varchar(200),
  resolutiondate date, resolutiontime varchar(10), resolutionexplanation varchar(200), statedcitiesdelivery numeric, statedcitiespickup numeric, followupdate date,
  followupauthor varchar(50), currentcitiesdelivery numeric, currentcitiespickup numeric, deliveryschedulestatus varchar(10), deliveryscheduledate date,
  deliveryscheduletime varchar(10), variancetime varchar(10), pickupschedulestatus varchar(10), pickupscheduledate date, pickupscheduletime varchar(10),
  availableleave numeric, takenleave numeric, pendingleave numeric, barcodestatus varchar(10), cartoncountstatus varchar(10), shipmentvalidation varchar(10),
  todaysequence varchar(20), altsequence varchar(20), customersequencelog varchar(200), pickupboxescount numeric, bolstatus varchar(10), doxstatus varchar(10),
  pkgstatus varchar(10), substatus varchar(10), todaysfmvisit numeric, todaystmvisit numeric, altfmvisit numeric, alttmvisit numeric, varietystatus varchar(10),
  pieceversusweight varchar(10), timesstatus varchar(10));
CREATE TABLE IF NOT EXISTS invaccount (firmnumber varchar(10), shiftaccountcode varchar(20), invaccountcode varchar(20), invaccountname varchar(100));
CREATE TABLE IF NOT EXISTS adb.mergedfirm (firmnumber varchar(10), firmname varchar(100));
CREATE OR REPLACE FUNCTION get_shiftaccountname(tcFirmnumber varchar, tcShiftaccountcode varchar) RETURNS varchar AS $$
  SELECT invaccountname FROM invaccount WHERE firmnumber = tcFirmnumber AND invaccountcode = tcShiftaccountcode LIMIT 1 $$ LANGUAGE sql STABLE;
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

-- AuditJobbing, getAuditJobbingDevice
CREATE TABLE IF NOT EXISTS jobhisty (
  jobnumb varchar, jobwork varchar, docnumb varchar, nhorextra numeric, woffee numeric, wvaluabl numeric, wdisb numeric, estvalue numeric,
  fact numeric, dact numeric, rate numeric, outlayl numeric, devoper varchar, oprusr varchar, oprusrend varchar, outlay numeric,
  estwoffe numeric, estoutlay numeric, estdisb numeric, factual numeric, le1desc varchar, le2desc varchar, le3desc varchar, le4desc varchar,
  le5desc varchar, le6desc varchar, le7desc varchar, le8desc varchar, le9desc varchar, in1desc varchar, in2desc varchar, in3desc varchar,
  in4desc varchar, in5desc varchar, in6desc varchar, in7desc varchar, in8desc varchar, in9desc varchar, franback varchar, firmnumb numeric,
  joblead varchar, in1font varchar, in2font varchar, in3font varchar, in4font varchar, in5font varchar, in6font varchar, in7font varchar,
  in8font varchar, in9font varchar, le1font varchar, le2font varchar, le3font varchar, le4font varchar, le5font varchar, le6font varchar,
  le7font varchar, le8font varchar, le9font varchar, invnumb varchar, deptcode varchar, le9 varchar, in9 varchar, le9lmin numeric,
  nhorextraafterdisb numeric, audjobresc varchar, exchrate numeric, currencyused varchar, accountused varchar, whoprintedexpense varchar,
  contsauage varchar, contpaysd varchar, code_jt_prepay varchar, addcharges numeric, contspartner varchar, ben1desc varchar, ben2desc varchar,
  ben3desc varchar, ben4desc varchar, ben5desc varchar, ben6desc varchar, ben7desc varchar, ben8desc varchar, ben9desc varchar,
  contsorigpart varchar, contsreviwer varchar, wexpense numeric, contclass varchar, client varchar, contshouse varchar, cposition2 varchar,
  clienenclieninit varchar, clienencliencode varchar, le1amt numeric, le2amt numeric, le3amt numeric, le4amt numeric, le5amt numeric,
  le6amt numeric, le7amt numeric, le8amt numeric, le9amt numeric, in1amt numeric, in2amt numeric, in3amt numeric, in4amt numeric,
  in5amt numeric, in6amt numeric, in7amt numeric, in8amt numeric, in9amt numeric, ben1amt numeric, ben2amt numeric, ben3amt numeric,
  ben4amt numeric, ben5amt numeric, ben6amt numeric, ben7amt numeric, ben8amt numeric, ben9amt numeric, postdate date, jobfileno varchar,
  jobdevsp varchar, region varchar
);
CREATE TABLE IF NOT EXISTS job (
  jobopen date, jobfileno varchar, in1desc varchar, in2desc varchar, in3desc varchar, in4desc varchar, in5desc varchar, in6desc varchar,
  in7desc varchar, in8desc varchar, in9desc varchar, le1desc varchar, le2desc varchar, le3desc varchar, le4desc varchar, le5desc varchar,
  le6desc varchar, le7desc varchar, le8desc varchar, le9desc varchar, jobtype varchar, le9 varchar, in9 varchar, jobdisbamt numeric,
  jobfeeamt numeric, ben1desc varchar, ben2desc varchar, ben3desc varchar, ben4desc varchar, ben5desc varchar, ben6desc varchar,
  ben7desc varchar, ben8desc varchar, ben9desc varchar, jobdevsp varchar, jobauthby varchar, jobactidate date, jobtransdt date,
  reppartner varchar, jobbillmeth varchar, le1amt numeric, le2amt numeric, le3amt numeric, le4amt numeric, le5amt numeric, le6amt numeric,
  le7amt numeric, le8amt numeric, le9amt numeric, in1amt numeric, in2amt numeric, in3amt numeric, in4amt numeric, in5amt numeric,
  in6amt numeric, in7amt numeric, in8amt numeric, in9amt numeric, ben1amt numeric, ben2amt numeric, ben3amt numeric, ben4amt numeric,
  ben5amt numeric, ben6amt numeric, ben7amt numeric, ben8amt numeric, ben9amt numeric, jobnumb varchar, status varchar, firmnumb numeric
);
CREATE TABLE IF NOT EXISTS jobbudg (
  jobtotalbudg numeric, jobtotalact numeric, jobearnbv numeric, jobnumb varchar
);
CREATE TABLE IF NOT EXISTS invoice (
  invdate date, invexpo varchar, invinputby varchar, invnumb varchar
);
CREATE TABLE IF NOT EXISTS jobget (
  jobmissbi varchar, jobmissbe varchar, sourcecur varchar, jobsource varchar, recruiter varchar, jobnumb varchar
);
CREATE TABLE IF NOT EXISTS joblist (
  listcode varchar, jobnumb varchar, firmnumb numeric
);
CREATE TABLE IF NOT EXISTS infolist (
  infordesc varchar, infocode varchar, infotype varchar
);
CREATE TABLE IF NOT EXISTS inforlist (
  infocode varchar, infotype varchar, firmnumb numeric
);
CREATE TABLE IF NOT EXISTS infor (
  infordesc varchar, infocode varchar, infotype varchar, firmnumb numeric, infortext varchar
);
CREATE TABLE IF NOT EXISTS invamt (
  invisbill numeric, invibill numeric, invsbill numeric, invtbill numeric, invnumb varchar, invtype varchar
);
CREATE TABLE IF NOT EXISTS staffmember (
  staffname varchar, activecode varchar, firmnumb numeric
);
CREATE TABLE IF NOT EXISTS client (
  claecode varchar, claencod varchar, claeinit varchar, clainame varchar
);

-- getAuditTransaction
CREATE SCHEMA IF NOT EXISTS ldbo;
CREATE TABLE IF NOT EXISTS ldbo.vwbereportjournal (
  account1 varchar, account2 varchar, product2 varchar, trantype varchar, statementtype varchar, statementno varchar, transactiontype varchar,
  qobsettdate date, qobdatecode varchar, transactionno numeric, loaddate date, loadtime varchar, loaduser varchar, tradedate date,
  qtytype1 varchar, qtytype2 varchar, bookcode varchar, borl varchar, qty1 numeric, qty2 numeric, tradeno varchar, orderno varchar,
  tradetype varchar, tradeprice numeric, tradecomm1 numeric, tradeacindqty numeric, tradesettqty numeric, tradeexecrate numeric,
  tradeprateavgflag varchar, tradesettflag varchar, orderdate date, ordereffdate date, orderdurtype varchar, orderduration varchar,
  lvovr varchar, dividnadjustment numeric, dividnamount numeric, tranbrokerage numeric, exerciseprice numeric, setradvisor varchar,
  reference1 varchar, reference2 varchar, changemktrate numeric, transactionutype varchar, mclcalculation numeric, amount1 numeric,
  amount2 numeric, direction varchar, ordertype varchar, lvorderlinkedto varchar, lvordertuin varchar, orderflag varchar, orderstop numeric,
  orderlimit numeric, lvopenclose varchar, lvallornone varchar, ordermkttype varchar, orderstatus varchar, orderrejectreason varchar,
  orderuser varchar, bountyamount numeric, anothercurrencyrate numeric, sourcecurrencyrate numeric, icallconract varchar, orgcntcost numeric,
  destcurrencyrate numeric, pljdate date, plijustno varchar, payplijustno varchar, countrycode varchar, confiparentacc varchar,
  langidentifier varchar, exchange varchar, fxrate numeric, product1 varchar, firmnumber varchar, broker1 varchar, broker2 varchar,
  logcode varchar, agencytrade varchar, lvnseq numeric, accountname varchar, open_qty1 numeric, open_qty2 numeric, open_amt numeric,
  openprice numeric, tradetime varchar, accountopenswitch varchar, linkstatementtype1 varchar, linkstatementtype2 varchar,
  linkstatementno1 varchar, linkstatementno2 varchar
);
CREATE TABLE IF NOT EXISTS ldbo.cebroker (brokercode varchar, brokername varchar);
CREATE TABLE IF NOT EXISTS ldbo.beprodinfotrn (
  transactionno numeric, tradeext1fill varchar, tradeext2fill varchar, tradeext3fill varchar, actualtradeno varchar, actualprodcode numeric,
  bourseprodcode numeric, scid varchar
);
CREATE TABLE IF NOT EXISTS ldbo.beprodinfo (productcode varchar, productdesc2 varchar);
CREATE TABLE IF NOT EXISTS ldbo.beaccountopen (account varchar, statementtype varchar, statementno varchar);
CREATE TABLE IF NOT EXISTS ldbo.censgeneraldatatrn (recordid numeric, recordtype varchar, extfilename varchar, xmlval xml);
CREATE TABLE IF NOT EXISTS ldbo.vwbetransitlink (
  exchange varchar, product varchar, account1 varchar, account2 varchar, statementtype varchar, statementno varchar, transactionno numeric,
  direction varchar, qty1 numeric, qty2 numeric
);
CREATE TABLE IF NOT EXISTS ldbo.cecontrol (set_special_code varchar);
CREATE TABLE IF NOT EXISTS ldbo.beaccountreport (account varchar, limittype varchar, hierarchylevel varchar, hierarchydata varchar);
CREATE TABLE IF NOT EXISTS ldbo.beusersecurity (dimension varchar, aduser varchar);
-- Oracle's EXTRACTVALUE(XMLType, XPath): the text of the one node the path selects
CREATE OR REPLACE FUNCTION public.extractvalue(xml, text) RETURNS text AS $$ SELECT (xpath($2 || '/text()', $1))[1]::text $$ LANGUAGE sql IMMUTABLE;
-- getHrtBlockAudit, getAuditDelBrokDevice, getAuditNoDelivery, getHrtEntryAudit, BaseAuditsave, BaseAuditInsert, ProcessTaskAsync
CREATE TABLE IF NOT EXISTS firm_brok_pnl (
  currencytype numeric, pnlid numeric, txnnumber numeric, openrate numeric, qty numeric, amount numeric, write_on_amt numeric,
  premiumfinanceinterest numeric, cpbsettle numeric, profit_on_amt numeric, charges numeric, auditid numeric, approved_user numeric,
  alreadyterminated varchar(1), runningcontract varchar(1), voiceconfirmation varchar(1), alreadyupdated varchar(1), disableprint varchar(1),
  chargehalf varchar(1), visablepnl varchar(1), writonid varchar(20), pnlsettledid varchar(20), premiumfinanceflag varchar(1), clientside varchar(1),
  lienpledgeid varchar(20), lienpledgerelease varchar(20), modified_user varchar(50), source_country varchar(50), source_terminal varchar(50),
  source_name varchar(50), source_ipaddress varchar(50), source_realipaddress varchar(50), source_usb_machineid varchar(50), auditcid varchar(20),
  approved varchar(1), hedgeroundturnflag varchar(1), firmnumber varchar(10), trademonth varchar(10), accountcode varchar(20), branchid varchar(10),
  settlementpbdate date, modifieddate date, approved_date date, vip_startdate date, vip_enddate date, brokerdeviceid bytea
);
CREATE TABLE IF NOT EXISTS currency (currencyid numeric, currencyprefix varchar(10));
-- an account's family (guardian-link) record and its dealer record: getHrtBlockAudit's family and dealer filters
CREATE TABLE IF NOT EXISTS account_family (firmnumber varchar(10), accountcode varchar(20), guardianlinkcode varchar(20), secguardianlinkcode varchar(20));
CREATE TABLE IF NOT EXISTS account_dealer (firmnumber varchar(10), accountcode varchar(20), subdealbranch varchar(20), team_tl varchar(20), introducersubbran varchar(20));
CREATE TABLE IF NOT EXISTS cdtmonth (trademonth varchar(10), firmnumber varchar(10), load_flag varchar(1));
CREATE TABLE IF NOT EXISTS firm_brok_audit (auditid numeric, firmnumber varchar(10), txnnumber numeric, sequence_no numeric);
CREATE TABLE IF NOT EXISTS delbrok_audit (
  pnlid numeric, txnnumber numeric, auditid numeric, brokernumberprod_1 numeric, brokernumberev_1 numeric, brokernumberbatch numeric,
  terminalnumber numeric, clientnumber numeric, ordertype numeric, approved_user numeric,
  crossguid varchar(40), orderstatus varchar(10), formtype varchar(10), formuserid varchar(20), austracid varchar(20), orderno varchar(20), userid varchar(20),
  overriddenprod_1 varchar(1), overriddenev_1 varchar(1), customerid varchar(20), customerstatus varchar(10), ibstatus varchar(10),
  deliveringcountry varchar(10), branchcode varchar(10), trademonth varchar(10), riccode varchar(20), branchidprod_1 varchar(10), branchidev_1 varchar(10),
  branchid1 varchar(10), branchid2 varchar(10), trademethodprod_2 varchar(10), trademethod varchar(10), tradedirection varchar(1), remarks varchar(200),
  prodversion varchar(20), evversion varchar(20), dealtype varchar(10), firmnumber varchar(10),
  currencytype varchar(10), contractlot varchar(20), costprice varchar(20), triggerprice varchar(20), stopdistance varchar(20),
  formsubmittedtime date, orderdate date, authorizedtimeoperprod_1 date, authorizedtimeoperev_1 date, tradedate date, settlementpbdate date, txndate date,
  brokerdeviceid bytea
);
CREATE TABLE IF NOT EXISTS orderstatus (orderstatus varchar(10), description varchar(50));
CREATE TABLE IF NOT EXISTS formtype (formtype varchar(10), formtypedescription varchar(50));
CREATE TABLE IF NOT EXISTS firm_broker (firmnumber varchar(10), brokernumber numeric, brokername varchar(50));
CREATE TABLE IF NOT EXISTS iblogin (firmnumber varchar(10), customerid varchar(20), name varchar(50));
CREATE TABLE IF NOT EXISTS countryrelevance (countryid varchar(10), country varchar(50));
CREATE TABLE IF NOT EXISTS ricmaster (riccode varchar(20));
CREATE TABLE IF NOT EXISTS dealtype (dealtype varchar(10), dealtypedesc varchar(50));
CREATE TABLE IF NOT EXISTS marketstatus (marketstatusid varchar(10), marketstatus varchar(50));
CREATE TABLE IF NOT EXISTS xv6hrtaudit (
  hrtno varchar(20), accountcode varchar(20), hrtaccountname varchar(100), agecode varchar(10), agedescription varchar(50), blockdelpersonid varchar(20),
  companies varchar(50), blockdelpersonname varchar(50), block_delperson_i varchar(50), blockdelpersonno varchar(20), blockloginname varchar(50),
  blockreasonid varchar(10), blockreasoncode varchar(10), blockreason varchar(100), hrtaccountant varchar(50), hrtoperator varchar(20),
  hrtoperatorname varchar(50), dealercode varchar(20), tradingnameid varchar(20), highlyid numeric, firmnumber varchar(10), operator numeric,
  accounttype numeric, activestatus numeric, block_deldate_i date, blockdeldate date, activedate date, blocklogindate date
);
CREATE TABLE IF NOT EXISTS xv6hrtacclassification (
  hrtno varchar(20), accounttype numeric, name1 varchar(50), name2 varchar(50), name3 varchar(50), houseno varchar(20), street varchar(50),
  postcode varchar(10), city varchar(50), town varchar(50), countrycode varchar(10), country varchar(50), suburb varchar(50), dealingtype varchar(10),
  dealingtypename varchar(50), margint varchar(10), marginlastdt date
);
CREATE TABLE IF NOT EXISTS xv6salesmen (dealercode varchar(20), dealername varchar(50), tradingname varchar(50));
CREATE TABLE IF NOT EXISTS xv6sysopers (operatorcode varchar(20), username varchar(50));
CREATE TABLE IF NOT EXISTS xv6tradingaccount (tradingid varchar(20), tradingname varchar(50), dealingallocationtype numeric);
CREATE TABLE IF NOT EXISTS xv6highref (highlypersonid numeric, highlypersonno varchar(20), username varchar(50));
CREATE TABLE IF NOT EXISTS xv6hrtfirstopen (
  hrtno varchar(20), operator varchar(20), operatorname varchar(50), firstopen date, accstatusdate date, accstatusby varchar(20), accstatusbyname varchar(50),
  accstatuschangedate date, dlyaccdate date, dlyaccstatus varchar(10), dlyaccstatusdate date, dlyaccstatusby varchar(20), dlyaccstatusbyname varchar(50),
  dlyaccstatuschangedate date, dlytransdate date, dlytransactionstatus varchar(10), dlytransstatusdate date, dlytransstatusby varchar(20),
  dlytransstatusbyname varchar(50), dlytrastatuschangedate date
);
CREATE TABLE IF NOT EXISTS xv6delivery (
  del_hrtno varchar(20), delcount numeric, delmaxdate date, lastdeliveryoperator varchar(20), lastdeliveryoperatorname varchar(50),
  lastdeliveryby varchar(20), lastdeliverybyname varchar(50)
);
CREATE TABLE IF NOT EXISTS xv6hrtblock (
  personid varchar(20), personno varchar(20), blockdate date, blockflag varchar(1), blockdelpersonid varchar(20), blockdelpersonname varchar(50),
  blockdeldate date, blockdelpersonno varchar(20), blockloginname varchar(50), blocktimes numeric, cumulativepos numeric, blockrestrictid numeric,
  blockrestrictcode numeric, blockrestrictdesc varchar(100), unblockfirstdate date, unblockseconddate date
);
CREATE TABLE IF NOT EXISTS xv6transaction (hrtno varchar(20), operationdate date, operationhour numeric, operationmin numeric, formtype numeric, trantype numeric);
CREATE TABLE IF NOT EXISTS xv6hrt (hrtno varchar(20), enteredname varchar(50), accountname varchar(100), regtype varchar(10), nicnumber1 varchar(20), branchcode varchar(10));
CREATE TABLE IF NOT EXISTS xv6nicmember (
  nicno varchar(20), firmnumber varchar(10), forename varchar(50), forename2 varchar(50), surname varchar(50), dob date, sex varchar(1),
  placeofbirth varchar(50), add1 varchar(50), add2 varchar(50), add3 varchar(50), add4 varchar(50), add5 varchar(50), code varchar(10),
  countrycode varchar(10), regoperator varchar(50)
);
CREATE TABLE IF NOT EXISTS xv6branch (branchcode varchar(10), balcode varchar(10), bal_path varchar(200));
-- genaudit's column order is the one BaseAuditInsert 5 inserts in (no column list)
CREATE TABLE IF NOT EXISTS genaudit (
  urloaduniq varchar(10), gareaname varchar(50), areaid varchar(10), areaname varchar(50), pcode varchar(4), gtime varchar(20), digital varchar(20),
  label varchar(50), actualtime varchar(30), uploadtime varchar(30), milestone varchar(50), falsegr varchar(50), reason varchar(100), audited numeric
);
CREATE TABLE IF NOT EXISTS gendashes (
  pcode varchar(4), urloaduniq varchar(10), gareaname varchar(50), gdate date, digital varchar(20), label varchar(50), audited numeric
);
CREATE TABLE IF NOT EXISTS geoareas (eareaid varchar(10), eareaname varchar(50), customer varchar(4));
-- String2_Agg(x, sep): the values that are not NULL, joined by sep
CREATE OR REPLACE FUNCTION string2_agg_step(text, anyelement, text) RETURNS text AS $$
  SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2::text ELSE $1 || $3 || $2::text END $$ LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE AGGREGATE string2_agg(anyelement, text) (SFUNC = string2_agg_step, STYPE = text);
-- getvalues(x): the value as text, ' ' for NULL, so that the '!' lists of one row keep their places
CREATE OR REPLACE FUNCTION getvalues(anyelement) RETURNS text AS $$ SELECT coalesce($1::text, ' ') $$ LANGUAGE sql IMMUTABLE;
-- casewhenapprove(flag): the approval flag in words
CREATE OR REPLACE FUNCTION casewhenapprove(text) RETURNS text AS $$ SELECT CASE WHEN upper($1) = 'Y' THEN 'Approved' ELSE 'Not Approved' END $$ LANGUAGE sql IMMUTABLE;
-- name(user): the broker's name of a user number (firm_broker, as getAuditDelBrokDevice joins APPROVED_USER)
CREATE OR REPLACE FUNCTION public.name(numeric) RETURNS text AS $$ SELECT min(brokername) FROM firm_broker WHERE brokernumber = $1 $$ LANGUAGE sql STABLE;
-- BinaryBase64(raw): the raw value in base64
CREATE OR REPLACE FUNCTION binarybase64(bytea) RETURNS text AS $$ SELECT encode($1, 'base64') $$ LANGUAGE sql IMMUTABLE STRICT;
-- Overridden(flag), STATUS(code): the flag and the status in words
CREATE OR REPLACE FUNCTION overridden(text) RETURNS text AS $$ SELECT CASE WHEN upper($1) IN ('Y', '1') THEN 'Yes' ELSE 'No' END $$ LANGUAGE sql IMMUTABLE STRICT;
CREATE OR REPLACE FUNCTION status(text) RETURNS text AS $$ SELECT CASE WHEN upper($1) IN ('A', '1') THEN 'Active' ELSE 'Inactive' END $$ LANGUAGE sql IMMUTABLE STRICT;
-- Oracle's TO_CHAR(character): the text itself
CREATE OR REPLACE FUNCTION public.to_char(text) RETURNS text AS $$ SELECT $1 $$ LANGUAGE sql IMMUTABLE;
-- Oracle's REPLACE: a NULL (or '') replacement removes the search string; a NULL search string leaves the text as it is
CREATE OR REPLACE FUNCTION public.replace(text, text, text) RETURNS text AS $$
  SELECT CASE WHEN $2 IS NULL THEN $1 ELSE pg_catalog.replace($1, $2, coalesce($3, '')) END $$ LANGUAGE sql IMMUTABLE;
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
-- Oracle's LPAD takes a number to pad and a NUMBER length (coa codes, audit_master digit lengths).
CREATE OR REPLACE FUNCTION public.lpad(numeric, numeric, text) RETURNS text AS $$ SELECT pg_catalog.lpad($1::text, $2::int, $3) $$ LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION public.lpad(text, numeric, text) RETURNS text AS $$ SELECT pg_catalog.lpad($1, $2::int, $3) $$ LANGUAGE sql IMMUTABLE;
-- getAuditStateDetails, getAuditBenMaster, getAuditBillSum
-- GL postings (Glarly) with books (Gllmmd), currencies (Gldtld) and the balance chart; beneficiaries (Glben) with addresses and posting details;
-- account/correspondent copies (Glacpy) per GL type (Gltypecopy) with their movements (glmov, glmov_aux)
CREATE TABLE IF NOT EXISTS glarly (postingnum numeric, postingdate date, styleln varchar(20), stylelnudf varchar(20), capgrp varchar(20), glcode varchar(20),
  state numeric, analcode numeric, operator varchar(50), drcr varchar(1), disopt varchar(10), correcttype varchar(1), datamt numeric, charamt numeric);
CREATE TABLE IF NOT EXISTS gllmmd (book varchar(10), code varchar(20));
CREATE TABLE IF NOT EXISTS gldtld (code varchar(20), curcode varchar(10));
CREATE TABLE IF NOT EXISTS glbalchart (book varchar(10), capgrp varchar(20), glcode varchar(20), state numeric, analcode numeric);
CREATE TABLE IF NOT EXISTS glben (book varchar(10), disopt varchar(10), capgrp varchar(20), glcode varchar(20), state numeric, analcode numeric,
  ldfirmnumber varchar(10), operator varchar(50), directoryopt varchar(1), bencode varchar(20), benref varchar(20), transopt varchar(10), nacecollect varchar(10),
  benname varchar(100), corrflag varchar(10), iden varchar(30), phone varchar(20), phone2 varchar(20), fax varchar(20), email varchar(100));
CREATE TABLE IF NOT EXISTS glbenaddress (book varchar(10), disopt varchar(10), capgrp varchar(20), glcode varchar(20), state numeric, analcode numeric,
  orderopt varchar(1), addrselect varchar(1), address1 varchar(100), currbal numeric, bencode varchar(20), ldfirmnumber varchar(10), mainaddr varchar(1));
CREATE TABLE IF NOT EXISTS glbendetailvw (countrycode varchar(10), laccdate varchar(1), openbal numeric, postingdate date, book varchar(10), disopt varchar(10),
  capgrp varchar(20), glcode varchar(20), state numeric, analcode numeric);
CREATE TABLE IF NOT EXISTS gltradecode (description varchar(100), transnum varchar(10));
CREATE TABLE IF NOT EXISTS nv_nacecode (description varchar(100), nacecode varchar(10));
CREATE TABLE IF NOT EXISTS glacpy (capgrp varchar(20), corrname varchar(100), corriretcode varchar(20), corrflag varchar(10), corraname varchar(100),
  correname varchar(100), nacecoll varchar(100), corriden varchar(30), corrphone varchar(20), corrfax varchar(20), corrtelex varchar(20), glcode varchar(20),
  ldfirmnumber varchar(10), glbook varchar(10), gltypenum varchar(50), updatedate date);
CREATE TABLE IF NOT EXISTS gltypecopy (book varchar(10), gltypenum varchar(50), ldfirmnumber varchar(10));
CREATE TABLE IF NOT EXISTS glmov (glcode varchar(20), ldfirmnumber varchar(10));
CREATE TABLE IF NOT EXISTS glmov_aux (glcode varchar(20), ldfirmnumber varchar(10));
-- Oracle's TRANSLATE gives NULL where nothing is left (getAuditStateDetails tells a numeric StyleLnUdf by it)
CREATE OR REPLACE FUNCTION public.translate(text, text, text) RETURNS text AS $$ SELECT NULLIF(pg_catalog.translate($1, $2, $3), '') $$ LANGUAGE sql IMMUTABLE;
-- INDLAUDITVW: the bill and holding summary audit rows per account and period; LDBO's holds the LDBO login's own
CREATE TABLE IF NOT EXISTS indlauditvw (aud_refno_al_sr numeric, aud_compcode_ac varchar(20), aud_currentaccountsubtype_vc varchar(20), aud_fromdate_dt date,
  aud_todate_dt date, aud_computername_dt date, aud_computername_vc varchar(50), bo_inds varchar(10), bo_branchid varchar(10), bo_activeaccount_bl numeric,
  bo_fname_vc varchar(100), bo_auname_vc varchar(100), bo_cudsclientcode_ac varchar(20), bj_transno_num numeric, bj_balanceqty_num numeric,
  bj_summarytrans_bl numeric, bk_transno_num numeric, bk_balanceqty_num numeric, bk_summarytrans_bl numeric, bl_transno_num numeric, bl_bos_num numeric,
  bl_summarytrans_bl numeric, bm_srno_num numeric, bm_debitqty_num numeric, bm_reversaldebit_num numeric, bm_dpdebitrevqty_num numeric, bm_dpcredit_num numeric,
  bm_coopdebit_num numeric, bm_coopcredit_num numeric, bm_surrenderpayin_num numeric, bm_surrenderpayout_num numeric, bm_summarytrans_bl numeric,
  bm_salecustomer_num numeric, bm_salecustomerrev_num numeric, bm_saleadjustment_num numeric, bm_safekeepingpledgedebit_num numeric,
  bm_safekeepingpledgedebitrev_num numeric, bm_dprevcredit_num numeric, bm_reversalcredit_num numeric, bm_purchasesales_caclient_num numeric,
  bm_safekeepingpledgecredit_num numeric, bm_purchasesales_bl numeric, bm_purchasesalesrevoke_bl numeric, bm_purchasecustomer_num numeric,
  bm_purchasecustomerrev_num numeric, bm_purchaseadjustment_num numeric, bm_debit_num numeric, bm_credit_num numeric, bm_bonusshare_num numeric,
  bm_rightshare_num numeric, bm_debiteffect_num numeric, bm_creditseffect_num numeric, bm_balance_num numeric, bm_bosbalance_num numeric, enddate date,
  summarytransaction varchar(100), "LastRefreshedOn" date, "FinancialYear" varchar(10), "Acct_Code" varchar(20));
CREATE SCHEMA IF NOT EXISTS ldbo;
CREATE TABLE IF NOT EXISTS ldbo.indlauditvw (LIKE public.indlauditvw);

-- AuditBranchmismatch, getAuditCollateralDtls, getAuditClientDpAccounts, getAuditSegActive
CREATE SCHEMA IF NOT EXISTS rmdox;
CREATE SCHEMA IF NOT EXISTS rmhub;
CREATE SCHEMA IF NOT EXISTS mintdox;
CREATE TABLE IF NOT EXISTS rmdox.mtgr (grrcpt_no varchar(30), grrcpt_date date, grcustcode varchar(20), grcustcode_adj varchar(20), grremacode numeric,
  grformcode varchar(20), veamt numeric, current_flag varchar(1));
CREATE TABLE IF NOT EXISTS rmdox.mtform (formcode varchar(20), formname varchar(100), xdockflag varchar(1));
CREATE TABLE IF NOT EXISTS rmdox.tbmode (mode_code varchar(20), category varchar(1));
CREATE TABLE IF NOT EXISTS rmdox.mtcust (custcode varchar(20), custname varchar(100));
CREATE TABLE IF NOT EXISTS rmhub.mtgr (LIKE rmdox.mtgr);
CREATE TABLE IF NOT EXISTS rmhub.mtform (LIKE rmdox.mtform);
CREATE TABLE IF NOT EXISTS rmhub.tbmode (LIKE rmdox.tbmode);
CREATE TABLE IF NOT EXISTS rmhub.mtcust (LIKE rmdox.mtcust);
CREATE TABLE IF NOT EXISTS mintdox.launch_excl_mst (branch_code varchar(20), migration varchar(1));
CREATE TABLE IF NOT EXISTS ldacct (firmnumber varchar(10), firmacctno varchar(20), accountnumber varchar(20), folder varchar(20), operatornumber varchar(20),
  localaccountnum varchar(20), state varchar(10), fullname varchar(100), branchid varchar(10), firstadate date, last_act_date date);
CREATE TABLE IF NOT EXISTS ldacctco (firmacctno varchar(20), collateraltype numeric);
CREATE TABLE IF NOT EXISTS ldacctdoc (firmacctno varchar(20), val_to_date date);
CREATE TABLE IF NOT EXISTS lddomain (firmacctno varchar(20), domainname varchar(50), subdomainname varchar(50));
CREATE TABLE IF NOT EXISTS pt_pays (firmnumber varchar(10), accountnumber varchar(20), payreceivertype varchar(1), paycode numeric, paystatus varchar(2), posamt numeric);
CREATE TABLE IF NOT EXISTS sa_log (sa_table_orig_val varchar(50), sa_field_orig_val varchar(50), sa_orig_value varchar(50), sa_record_focus varchar(20),
  sa_scrname varchar(50), sa_first_addition varchar(1), sa_adate date);
CREATE TABLE IF NOT EXISTS facility (facilityid varchar(10), firmnumber varchar(10));
CREATE TABLE IF NOT EXISTS codetable (subfacilityid varchar(10), firmnumber varchar(10));
CREATE TABLE IF NOT EXISTS agent (dealerid varchar(10), teamleaderid varchar(10), introducerid varchar(10), firmnumber varchar(10));
CREATE TABLE IF NOT EXISTS relationship (relationship varchar(10), firmnumber varchar(10));
CREATE TABLE IF NOT EXISTS v_auditreport (
  firmnumber varchar(10), phandle varchar(20), csettlbank varchar(20), csellcode varchar(20), cacctcode varchar(20), ttdate date, caccttype varchar(10),
  cclicode varchar(20), cacctname varchar(100), opendt date, cstatcode varchar(10), csubbrcode varchar(10), cbrcode varchar(10), crelmgr varchar(20),
  chomebrcode varchar(10), ddatedocloading date, cagenauth varchar(20), crmsperson varchar(20), cgroupcode varchar(20), frmsho varchar(10),
  csuptype varchar(10), sup1 varchar(20), sup2 varchar(20), sup3 varchar(20), cclitype varchar(10), expnewcl varchar(10), nexptot numeric,
  cforceclose varchar(10), exchbrkg varchar(20), cauthrsnby varchar(20), saudittype varchar(10), guardian1 varchar(100), guardian2 varchar(100),
  guardian3 varchar(100), bgparent varchar(10), settlbank varchar(20), cauthpers varchar(100), bactchk varchar(10), bnomsgcr varchar(10),
  bnomsgtype varchar(10), bfno varchar(10), bfnosms varchar(10), bfnomail varchar(10), exchsetupdt date, exchstopdt date, oloading varchar(10),
  crelationship varchar(20), cnriorganization varchar(100), cnchildof varchar(100), cnresident varchar(10), cnpurpose varchar(100),
  cnsource varchar(100), cnincometype varchar(20), cnincomebracket varchar(20), cuser varchar(50), ldocloading varchar(10),
  bissttapproved varchar(10), bissttexproved varchar(10), ddateauthorized date, bismartorder varchar(10), bequityterm varchar(10),
  bcashtransfer varchar(10), bninternetallwd varchar(10), bnisttallwd varchar(10), sup1cltcode varchar(20), sup2cltcode varchar(20),
  sup3cltcode varchar(20), nlockcode numeric, clbranchcode varchar(10), larqandiduploaded varchar(10), lisstanding varchar(10),
  brelintsubmt varchar(10), ntaggingacct numeric, craceairspskip varchar(10), cdpid varchar(20), nacctstatus numeric, nklaccttype numeric,
  lemailnotify varchar(10), lisicc varchar(10)
);
CREATE TABLE IF NOT EXISTS v_auditreportldbo (LIKE v_auditreport);
CREATE TABLE IF NOT EXISTS clientacctmobile (phandle varchar(20), cmobile varchar(20), cprimary varchar(1));
CREATE TABLE IF NOT EXISTS picture (cclicode varchar(20), cpicture bytea);
CREATE TABLE IF NOT EXISTS bankbranch (cbranchid varchar(20), cbranchname varchar(100));
ALTER TABLE exchange ADD COLUMN IF NOT EXISTS cexchcode numeric;
ALTER TABLE exchange ADD COLUMN IF NOT EXISTS cexchname varchar(100);
CREATE TABLE IF NOT EXISTS v_clientacctemail (phandle varchar(20), cemail varchar(100), cprimary varchar(1));
CREATE TABLE IF NOT EXISTS v_clientacctclientregulator (cclicode varchar(20), cregulators varchar(50), cregulatorref varchar(50), bregulated varchar(10), nsequence numeric);
CREATE TABLE IF NOT EXISTS clientacct (cclicode varchar(20), phandle varchar(20));
CREATE TABLE IF NOT EXISTS clientacctemployee (phandle varchar(20), ccompname varchar(100));
CREATE TABLE IF NOT EXISTS clientacctfatca (cclicode varchar(20), carstatus varchar(20));
CREATE TABLE IF NOT EXISTS clientacctdocobt (cclicode varchar(20), csource varchar(50), cplace varchar(50));
CREATE TABLE IF NOT EXISTS clientacctworkinfo (cclicode varchar(20), cindusdesc varchar(100));
CREATE TABLE IF NOT EXISTS clientacctrisk (cclicode varchar(20), crisk varchar(20), frisk varchar(20), lclose numeric);
CREATE TABLE IF NOT EXISTS v_clientacctmarital (phandle varchar(20), cmstatus varchar(20), nsequence numeric);
CREATE TABLE IF NOT EXISTS clientacctstayinfo (cclicode varchar(20), cforworkpermit varchar(50), cdtofarrival varchar(20), nvisalength numeric,
  dvisaexpirydate date, clocofregistration varchar(100));
CREATE TABLE IF NOT EXISTS v_clientauthorizedperson (cclicode varchar(20), cname1 varchar(100), cnameholder varchar(100), cauthtype varchar(1),
  nclientno numeric, nsequence numeric, firmnumber varchar(10));
CREATE TABLE IF NOT EXISTS center_crmreportview (cclicode varchar(20));
CREATE SCHEMA IF NOT EXISTS apps;
CREATE SCHEMA IF NOT EXISTS fxbo;
CREATE TABLE IF NOT EXISTS apps.gl_code_combinations (code_combination_id numeric, segment1 varchar(20), segment2 varchar(20), segment3 varchar(20), segment4 varchar(20));
CREATE TABLE IF NOT EXISTS apps.zenvivex_glsegment_mst (firm_ledgerno varchar(20), lgcomp varchar(10));
CREATE TABLE IF NOT EXISTS apps.gl_account_type (segment_value varchar(20), segment_type varchar(10), account_type varchar(50));
CREATE TABLE IF NOT EXISTS fxbo.fxuser (username numeric, name varchar(100), akacodes varchar(20));
CREATE TABLE IF NOT EXISTS apps.xxrclc_branch_excel_upload (branchcode varchar(50), firm_number varchar(10));
CREATE TABLE IF NOT EXISTS apps.zenvivex_company (branchcode varchar(50), companycode varchar(20), branchid varchar(10));
CREATE TABLE IF NOT EXISTS gl_all_daily_balances (code_combination_id numeric, user_je_source_name varchar(20), effective_date varchar(10), entered_dr numeric,
  entered_cr numeric, attribute3 varchar(20));
CREATE TABLE IF NOT EXISTS apps.valbeno_transreport_mst_prev (licenceno varchar(20), grvno varchar(20), transcode varchar(10), tradedate date, commencementdate date,
  comments varchar(100), agentcode numeric);
CREATE TABLE IF NOT EXISTS apps.valbeno_userdtl (agentcode numeric, username varchar(50), name varchar(100));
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
