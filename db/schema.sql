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
