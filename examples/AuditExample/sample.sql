-- Sample rows for the example: two accounts, one locked with an AE2 audit voucher, changed in March 2026 by two users.
INSERT INTO superuser VALUES (1, 'RAVI'), (2, 'MEERA');
INSERT INTO caccount (nfirm_id, naccntid, cacccode, caccname, defunct) VALUES (1, 10, 'A001', 'Alpha Traders', 'N'), (1, 11, 'A002', 'Beta Invest', 'N');
INSERT INTO cmacnthist (nuniqrec, nfirm_id, naccntid, nlastupd_userid, lckacc, defunct, dmodified, cidacctcode, ctractno)
  VALUES (100, 1, 10, 1, 1, 'N', DATE '2026-03-05', 'A001', 'T1'), (101, 1, 11, 2, 0, 'N', DATE '2026-03-06', 'A002', 'T2');
INSERT INTO tauditdetails VALUES ('A001', 'AE2', '0'), ('A002', 'JV', '0');
