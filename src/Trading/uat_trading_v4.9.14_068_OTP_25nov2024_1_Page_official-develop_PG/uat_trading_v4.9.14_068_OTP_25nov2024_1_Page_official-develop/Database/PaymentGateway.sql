-- Schema and procedures of the payment gateway pages, on MariaDB (standing in for SQL Server).
-- Safe to run again: tables are kept, procedures replaced.
CREATE DATABASE IF NOT EXISTS PaymentGateway CHARACTER SET utf8mb4;
USE PaymentGateway;

CREATE TABLE IF NOT EXISTS tblUser (sUserId VARCHAR(50) NOT NULL, sGroupId VARCHAR(50) NOT NULL, sUserCode VARCHAR(50) NOT NULL,
  sManagerVersion VARCHAR(20) NOT NULL, bOdinUser TINYINT(1) NOT NULL DEFAULT 0, bLoginThroughOdin TINYINT(1) NOT NULL DEFAULT 0,
  bInactive TINYINT(1) NOT NULL DEFAULT 0, sMktSegmentsAllowed VARCHAR(200) NOT NULL DEFAULT '', sProductsAllowed VARCHAR(200) NOT NULL DEFAULT '',
  PRIMARY KEY (sUserId, sGroupId));
CREATE TABLE IF NOT EXISTS tblUserSession (nId INT AUTO_INCREMENT PRIMARY KEY, sUserId VARCHAR(50) NOT NULL, sGroupId VARCHAR(50) NOT NULL,
  sSessionId VARCHAR(50) NOT NULL, dtLogin DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS tblMessage (sMsgCode VARCHAR(20) PRIMARY KEY, sMsgValue VARCHAR(500) NOT NULL);
CREATE TABLE IF NOT EXISTS tblDisclaimer (sModule VARCHAR(20) PRIMARY KEY, sDisclaimer TEXT NOT NULL);
-- Products by manager version; nOMMktSegId is the market segment of the product (99901 IPO, 99902 mutual fund).
CREATE TABLE IF NOT EXISTS tblProduct (sProductId VARCHAR(10) NOT NULL, sManagerVersion VARCHAR(20) NOT NULL, sProductName VARCHAR(100) NOT NULL,
  nOMMktSegId INT NULL, bSystemProduct TINYINT(1) NOT NULL DEFAULT 1, nSequenceId INT NOT NULL DEFAULT 0, nBankMapping INT NOT NULL DEFAULT 1,
  PRIMARY KEY (sProductId, sManagerVersion));
CREATE TABLE IF NOT EXISTS tblProductMktSegment (sProductId VARCHAR(10) NOT NULL, nMarketSegmentId INT NOT NULL);
CREATE TABLE IF NOT EXISTS tblBank (sMasterBankId VARCHAR(20) PRIMARY KEY, sBankName VARCHAR(100) NOT NULL);
-- The gateway banks (sBankId, as in PG_ALLOWEDBANKS) of each product, and the bank each one pays into.
CREATE TABLE IF NOT EXISTS tblPGBank (sBankId VARCHAR(20) NOT NULL, sProductId VARCHAR(10) NOT NULL, sMasterBankId VARCHAR(20) NOT NULL);
-- The users' bank accounts; nProductCode '0' is an account for every product.
CREATE TABLE IF NOT EXISTS tblUserBank (sUserId VARCHAR(50) NOT NULL, sGroupId VARCHAR(50) NOT NULL, sBankId VARCHAR(20) NOT NULL,
  sAccountNo VARCHAR(30) NOT NULL, sCustomerId VARCHAR(30) NOT NULL DEFAULT '', nProductCode VARCHAR(10) NOT NULL DEFAULT '0',
  bWithdrawAllowed TINYINT(1) NOT NULL DEFAULT 1, bDefault TINYINT(1) NOT NULL DEFAULT 0);
-- sBankList: the banks the user may use, as "'A','B'"; none or empty for no limit.
CREATE TABLE IF NOT EXISTS tblUserBankTemplate (sUserId VARCHAR(50) NOT NULL, sGroupId VARCHAR(50) NOT NULL, sBankList VARCHAR(500) NOT NULL DEFAULT '',
  PRIMARY KEY (sUserId, sGroupId));
CREATE TABLE IF NOT EXISTS tblPGPeriodicity (sProductId VARCHAR(10) NOT NULL, sTransferType VARCHAR(10) NOT NULL, sManagerVersion VARCHAR(20) NOT NULL,
  sPeriodicity VARCHAR(20) NOT NULL);
CREATE TABLE IF NOT EXISTS tblTransferRequestId (nRequestId INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE IF NOT EXISTS tblTransferToClientRequest (sRequestId VARCHAR(20) PRIMARY KEY, nAmount DECIMAL(18,2) NOT NULL, sClientId VARCHAR(50) NOT NULL,
  sModeId VARCHAR(10) NOT NULL, sNarration VARCHAR(500) NOT NULL, dtEntryDateTime DATETIME NOT NULL, sProductId VARCHAR(10) NOT NULL,
  sGroupId VARCHAR(50) NOT NULL, sBankId VARCHAR(20) NOT NULL, sBankAccNo VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS tblAlertQueue (nId INT AUTO_INCREMENT PRIMARY KEY, sAlertType VARCHAR(30) NOT NULL, sClientId VARCHAR(50) NOT NULL,
  sGroupId VARCHAR(50) NOT NULL, sProduct VARCHAR(100) NOT NULL, sAmount VARCHAR(30) NOT NULL, sDate VARCHAR(30) NOT NULL,
  sStatus VARCHAR(20) NOT NULL, sRequestId VARCHAR(20) NOT NULL);

INSERT IGNORE INTO tblMessage VALUES ('OTP1', 'A One Time Password has been sent to your registered mobile number and e-mail address.');
INSERT IGNORE INTO tblDisclaimer VALUES ('PG', 'Funds will be transferred to your bank account subject to the available withdrawable balance.'),
  ('PG-CA', 'Transfer requests made after market hours are processed on the next working day.');

DELIMITER //
CREATE OR REPLACE PROCEDURE stp_GetUserProfile(p_UserId VARCHAR(50), p_GroupId VARCHAR(50))
  SELECT * FROM tblUser WHERE sUserId = p_UserId AND sGroupId = p_GroupId //
CREATE OR REPLACE PROCEDURE stp_InsertUserSession(p_UserId VARCHAR(50), p_GroupId VARCHAR(50), p_SessionId VARCHAR(50))
  INSERT INTO tblUserSession (sUserId, sGroupId, sSessionId) VALUES (p_UserId, p_GroupId, p_SessionId) //
CREATE OR REPLACE PROCEDURE stp_GetSessionId(p_UserId VARCHAR(50), p_GroupId VARCHAR(50))
  SELECT sSessionId FROM tblUserSession WHERE sUserId = p_UserId AND sGroupId = p_GroupId ORDER BY nId DESC LIMIT 1 //
CREATE OR REPLACE PROCEDURE stp_GetUserSessionForNetNet(p_UserCode VARCHAR(50))
  SELECT s.sSessionId FROM tblUserSession s JOIN tblUser u ON u.sUserId = s.sUserId AND u.sGroupId = s.sGroupId
  WHERE u.sUserCode = p_UserCode ORDER BY s.nId //
CREATE OR REPLACE PROCEDURE stp_GetMsgCodeValue(p_MsgCode VARCHAR(20))
  SELECT sMsgValue FROM tblMessage WHERE sMsgCode = p_MsgCode //
CREATE OR REPLACE PROCEDURE stp_GetDisclaimer()
  SELECT sDisclaimer FROM tblDisclaimer WHERE sModule = 'PG' //
CREATE OR REPLACE PROCEDURE stp_GetDisclaimerDetails(p_Module VARCHAR(20))
  SELECT sModule, sDisclaimer FROM tblDisclaimer WHERE sModule = p_Module //
CREATE OR REPLACE PROCEDURE stp_GetProducts(p_ManagerVersion VARCHAR(20))
  SELECT sProductId, sProductName, nBankMapping FROM tblProduct WHERE sManagerVersion = p_ManagerVersion ORDER BY nSequenceId //
CREATE OR REPLACE PROCEDURE stp_PGGetProducts(p_ManagerVersion VARCHAR(20))
BEGIN
  SELECT sProductId, sProductName, nOMMktSegId, bSystemProduct, nSequenceId, nBankMapping FROM tblProduct WHERE sManagerVersion = p_ManagerVersion;
  SELECT m.sProductId, m.nMarketSegmentId FROM tblProductMktSegment m
  WHERE m.sProductId IN (SELECT sProductId FROM tblProduct WHERE sManagerVersion = p_ManagerVersion);
END //
CREATE OR REPLACE PROCEDURE stp_PGGetBankListMappedToProduct()
BEGIN
  SELECT sBankId, sProductId, sMasterBankId FROM tblPGBank;
  SELECT DISTINCT p.sProductId, p.sMasterBankId, b.sBankName FROM tblPGBank p JOIN tblBank b ON b.sMasterBankId = p.sMasterBankId;
  SELECT sMasterBankId, sBankName FROM tblBank;
END //
CREATE OR REPLACE PROCEDURE stp_WAGetUserBankDetails(p_UserId VARCHAR(50), p_GroupId VARCHAR(50), p_BankId VARCHAR(20), p_AccountNo VARCHAR(30), p_ProductId VARCHAR(10))
  SELECT sBankId, bWithdrawAllowed FROM tblUserBank WHERE sUserId = p_UserId AND sGroupId = p_GroupId
  AND (p_BankId = '' OR sBankId = p_BankId) AND (p_AccountNo = '' OR sAccountNo = p_AccountNo) AND nProductCode IN (p_ProductId, '0') //
CREATE OR REPLACE PROCEDURE stp_GetUserBankDetailsForPG(p_UserId VARCHAR(50), p_BankId VARCHAR(20), p_GroupId VARCHAR(50))
  SELECT sAccountNo, sCustomerId, nProductCode, bWithdrawAllowed FROM tblUserBank
  WHERE sUserId = p_UserId AND sBankId = p_BankId AND sGroupId = p_GroupId //
CREATE OR REPLACE PROCEDURE stp_GetDefaultBankDetails(p_UserId VARCHAR(50), p_GroupId VARCHAR(50), p_ProductId VARCHAR(10))
  SELECT sBankId, sAccountNo, sCustomerId FROM tblUserBank
  WHERE sUserId = p_UserId AND sGroupId = p_GroupId AND bDefault = 1 AND nProductCode IN (p_ProductId, '0') //
CREATE OR REPLACE PROCEDURE stp_WAGetUserBankTemplate(p_UserId VARCHAR(50), p_GroupId VARCHAR(50))
  SELECT sBankList FROM tblUserBankTemplate WHERE sUserId = p_UserId AND sGroupId = p_GroupId //
CREATE OR REPLACE PROCEDURE stp_GetMappedPGPeriodicity(p_ProductId VARCHAR(10), p_TransferType VARCHAR(10), p_ManagerVersion VARCHAR(20))
  SELECT sPeriodicity FROM tblPGPeriodicity
  WHERE sProductId = p_ProductId AND sTransferType = p_TransferType AND sManagerVersion = p_ManagerVersion //
CREATE OR REPLACE PROCEDURE stp_GetUniqueTransferRequestID()
BEGIN
  INSERT INTO tblTransferRequestId VALUES (NULL);
  SELECT LAST_INSERT_ID() AS nRequestId;
END //
CREATE OR REPLACE PROCEDURE stp_InsertTransferToClientRequest(p_RequestId VARCHAR(20), p_Amount VARCHAR(30), p_ClientId VARCHAR(50),
  p_ModeId VARCHAR(10), p_Narration VARCHAR(500), p_EntryDateTime VARCHAR(30), p_ProductId VARCHAR(10), p_GroupId VARCHAR(50),
  p_BankId VARCHAR(20), p_BankAccNo VARCHAR(100))
  INSERT INTO tblTransferToClientRequest VALUES (p_RequestId, p_Amount, p_ClientId, p_ModeId, p_Narration,
    STR_TO_DATE(p_EntryDateTime, '%m/%d/%Y %H:%i:%s'), p_ProductId, p_GroupId, p_BankId, p_BankAccNo) //
CREATE OR REPLACE PROCEDURE stp_InsertFundWithdrawAlert(p_ClientId VARCHAR(50), p_GroupId VARCHAR(50), p_Product VARCHAR(100),
  p_Amount VARCHAR(30), p_Date VARCHAR(30), p_Status VARCHAR(20), p_RequestId VARCHAR(20))
  INSERT INTO tblAlertQueue (sAlertType, sClientId, sGroupId, sProduct, sAmount, sDate, sStatus, sRequestId)
  VALUES ('FundWithdraw', p_ClientId, p_GroupId, p_Product, p_Amount, p_Date, p_Status, p_RequestId) //
DELIMITER ;
