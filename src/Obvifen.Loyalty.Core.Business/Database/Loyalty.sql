-- The LoyaltyHQ membership procedures, for MariaDB: those called by bare name run in the Vault database,
-- those called as [LoyaltyHQ].[...] in the LoyaltyHQ database.
USE Vault;
CREATE TABLE StatementCredit (StatementCreditID INT AUTO_INCREMENT PRIMARY KEY, AccountID INT NOT NULL,
  ProductCD VARCHAR(24) NOT NULL, Amount DECIMAL(12,2) NOT NULL, CreditDT DATETIME NOT NULL);
CREATE TABLE CustomAttributeDefinition (ProgramCd VARCHAR(24) NOT NULL, CustomAttributeName VARCHAR(50) NOT NULL,
  IsClientInvoiceFilter BOOLEAN NOT NULL DEFAULT 0, PRIMARY KEY (ProgramCd, CustomAttributeName));

DELIMITER //
CREATE PROCEDURE GetCustomerByExternalCustomer(IN ExternalCustomer VARCHAR(35))
  SELECT c.*, v.Code AS SegmentValueCode, v.Description AS SegmentValueDescription
  FROM Customer c
  LEFT JOIN AccountSegmentValue s ON s.AccountID = c.AccountID
    AND s.SegmentValueID IN (SELECT p.SegmentValueID FROM SegmentValue p WHERE p.SegmentCode = 'PROGRAM')
  LEFT JOIN SegmentValue v ON v.SegmentValueID = s.SegmentValueID
  WHERE c.ExternalCustomer = ExternalCustomer LIMIT 1//

CREATE PROCEDURE UpdatePrimaryCustomer(IN CustomerID INT)
  UPDATE Account a JOIN Customer c ON c.AccountID = a.AccountID SET a.PrimaryCustomerID = c.CustomerID
  WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE GetAccountHistoryListByProgram(IN FollowUpOnly BOOLEAN, IN ProgramSegmentCd VARCHAR(24))
  SELECT h.* FROM AccountHistory h
  JOIN AccountSegmentValue s ON s.AccountID = h.AccountID
  JOIN SegmentValue v ON v.SegmentValueID = s.SegmentValueID AND v.SegmentCode = 'PROGRAM'
  WHERE v.Code = ProgramSegmentCd AND (NOT FollowUpOnly OR h.FollowUpFl)
  ORDER BY h.AccountHistoryID//

CREATE PROCEDURE GetStatementCreditTotalByAccountDateRange(IN AccountID INT, IN ProductCD VARCHAR(24),
  IN StartDT DATETIME, IN EndDT DATETIME)
  SELECT COALESCE(SUM(c.Amount), 0.00) AS Total FROM StatementCredit c
  WHERE c.AccountID = AccountID AND c.ProductCD = ProductCD AND c.CreditDT >= StartDT AND c.CreditDT < EndDT//

CREATE PROCEDURE GetAccountPointsByPointType(IN AccountID INT, IN PointTypeID INT)
  SELECT p.PointCategory, SUM(p.Points) AS Points FROM AccountPoint p
  WHERE p.AccountID = AccountID AND p.PointTypeID = PointTypeID GROUP BY p.PointCategory//

CREATE PROCEDURE GetCustomAttributesByUserName(IN UserName VARCHAR(50))
  SELECT d.CustomAttributeName, d.IsClientInvoiceFilter FROM CustomAttributeDefinition d
  WHERE d.ProgramCd IN (SELECT v.Code FROM Customer c
    JOIN AccountSegmentValue s ON s.AccountID = c.AccountID
    JOIN SegmentValue v ON v.SegmentValueID = s.SegmentValueID AND v.SegmentCode = 'PROGRAM'
    WHERE c.UserName = UserName)
  ORDER BY d.CustomAttributeName//
DELIMITER ;

USE LoyaltyHQ;
CREATE TABLE GiftCode (GiftCodeID INT AUTO_INCREMENT PRIMARY KEY, GiftCode VARCHAR(36) NOT NULL UNIQUE,
  Token VARCHAR(36) NOT NULL UNIQUE, ProgramUrn VARCHAR(255) NOT NULL, CustomerID INT NOT NULL, AccountID INT NOT NULL,
  PromoSegmentValueID INT NOT NULL DEFAULT 0, InternalTestingOnlyFl BOOLEAN NOT NULL DEFAULT 0);

DELIMITER //
-- Status: 1 not found, 2 customer already suspended, 3 suspended on this failed attempt, 4 wrong last name or
-- postal code, 0 success. An access history row is written on every attempt; the gift code row follows on success.
CREATE PROCEDURE LoginGiftPortal(IN GiftCodeID INT, IN Matches BOOLEAN, IN Credential VARCHAR(255),
  IN SourceCode VARCHAR(255), OUT Status INT, OUT AccessHistoryID INT)
BEGIN
  DECLARE CustomerID INT;
  DECLARE Suspended BOOLEAN;
  SELECT c.CustomerID, c.SuspendedFl INTO CustomerID, Suspended
  FROM GiftCode g JOIN Vault.Customer c ON c.CustomerID = g.CustomerID WHERE g.GiftCodeID = GiftCodeID;
  IF CustomerID IS NULL THEN
    SET Status = 1;
  ELSEIF Suspended THEN
    SET Status = 2;
  ELSEIF NOT Matches THEN
    CALL Vault.ProcessLoginAttempt(CustomerID, 0);
    SET Status = IF((SELECT c.SuspendedFl FROM Vault.Customer c WHERE c.CustomerID = CustomerID), 3, 4);
  ELSE
    CALL Vault.ProcessLoginAttempt(CustomerID, 1);
    SET Status = 0;
  END IF;
  CALL Vault.InsertAccessHistory(CONCAT('Gift portal login, status ', Status), Status = 0, Credential, '',
    'Login', CustomerID, SourceCode, AccessHistoryID);
  SELECT Status, AccessHistoryID;
  IF Status = 0 THEN
    SELECT g.* FROM GiftCode g WHERE g.GiftCodeID = GiftCodeID;
  END IF;
END//

CREATE PROCEDURE LoginGiftPortalByGiftCodeToken(IN Token VARCHAR(36), IN ProgramUrn VARCHAR(255),
  IN SourceCode VARCHAR(255), OUT Status INT, OUT AccessHistoryID INT)
  CALL LoginGiftPortal((SELECT g.GiftCodeID FROM GiftCode g WHERE g.Token = Token AND g.ProgramUrn = ProgramUrn),
    1, Token, SourceCode, Status, AccessHistoryID)//

CREATE PROCEDURE LoginGiftPortalByGiftCodeLastNamePostalCode(IN GiftCode VARCHAR(36), IN LastName VARCHAR(50),
  IN PostalCode VARCHAR(10), IN ProgramUrn VARCHAR(255), IN SourceCode VARCHAR(255), OUT Status INT,
  OUT AccessHistoryID INT)
  CALL LoginGiftPortal((SELECT g.GiftCodeID FROM GiftCode g WHERE g.GiftCode = GiftCode AND g.ProgramUrn = ProgramUrn),
    EXISTS (SELECT 1 FROM GiftCode g JOIN Vault.Customer c ON c.CustomerID = g.CustomerID
      JOIN Vault.Address a ON a.CustomerID = c.CustomerID
      WHERE g.GiftCode = GiftCode AND c.LastName = LastName AND a.PostalCode = PostalCode),
    GiftCode, SourceCode, Status, AccessHistoryID)//

CREATE PROCEDURE IsAccountEligibleForGiftPortal(IN ExternalAccount VARCHAR(24), IN ProgramUrn VARCHAR(50),
  OUT IsEligible BOOLEAN)
BEGIN
  SET IsEligible = EXISTS (SELECT 1 FROM GiftCode g JOIN Vault.AccountSegmentValue s ON s.AccountID = g.AccountID
    WHERE s.AccountNumber = ExternalAccount AND g.ProgramUrn = ProgramUrn);
  SELECT IsEligible;
END//
DELIMITER ;
