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
