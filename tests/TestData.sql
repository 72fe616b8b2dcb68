-- The tests' own data, loaded anew before each test. Manager version V1.
DELETE FROM tblUser; DELETE FROM tblUserSession; DELETE FROM tblProduct; DELETE FROM tblProductMktSegment; DELETE FROM tblBank;
DELETE FROM tblPGBank; DELETE FROM tblUserBank; DELETE FROM tblUserBankTemplate; DELETE FROM tblPGPeriodicity;
DELETE FROM tblTransferToClientRequest; DELETE FROM tblAlertQueue;
-- U1: an Odin user of market segments 1 and 2; U2: not an Odin user, with products 2 and 3 (mutual fund, IPO).
INSERT INTO tblUser VALUES ('U1', 'G1', 'C1', 'V1', 1, 0, 0, '1,2', ''), ('U2', 'G1', 'C2', 'V1', 0, 0, 0, '1', '2,3');
INSERT INTO tblProduct VALUES ('1', 'V1', 'Equity', 1, 1, 1, 1), ('2', 'V1', 'Derivatives', 2, 1, 2, 1), ('3', 'V1', 'Currency', 3, 1, 3, 1),
  ('5', 'V1', 'Partner Commodity', 5, 0, 5, 1), ('6', 'V1', 'Partner Bonds', 6, 0, 6, 1),
  ('7', 'V1', 'IPO', 99901, 1, 7, 0), ('8', 'V1', 'Mutual Fund', 99902, 1, 8, 1);
INSERT INTO tblProductMktSegment VALUES ('1', 1), ('5', 1), ('6', 6);
INSERT INTO tblBank VALUES ('HDFC', 'HDFC Bank'), ('ICICI', 'ICICI Bank'), ('AXIS', 'Axis Bank'), ('SBI', 'State Bank');
INSERT INTO tblPGBank VALUES ('HDFCPG', '1', 'HDFC'), ('ICICIPG', '1', 'ICICI'), ('AXISPG', '1', 'AXIS'), ('SBIPG', '1', 'SBI'),
  ('HDFCPG', '2', 'HDFC'), ('HDFCPG', '7', 'HDFC'), ('AXISPG', '7', 'AXIS');
INSERT INTO tblUserBank VALUES ('U1', 'G1', 'HDFC', '123456789', 'CU1', '0', 1, 1), ('U1', 'G1', 'ICICI', '555566667777', 'CU1', '1', 1, 0),
  ('U1', 'G1', 'ICICI', '999988881234', 'CU1', '1', 1, 0), ('U1', 'G1', 'ICICI', '111122223333', 'CU1', '1', 0, 0),
  ('U1', 'G1', 'ICICI', '222233334444', 'CU1', '2', 1, 0), ('U1', 'G1', 'AXIS', '444455556666', 'CU1', '1', 0, 0),
  ('U1', 'G1', 'SBI', '777788889999', 'CU1', '1', 1, 0);
INSERT INTO tblPGPeriodicity VALUES ('1', '1', 'V1', 'Daily');
