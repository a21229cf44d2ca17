-- Stand-in for the Obvifen MLM Vault framework's database (MariaDB): the tables and procedures its business objects use.
CREATE TABLE Program (ProgramCd VARCHAR(24) PRIMARY KEY, ProgramUrn VARCHAR(255) NOT NULL);
CREATE TABLE ProgramInformation (ProgramCd VARCHAR(24) NOT NULL, VariableName VARCHAR(100) NOT NULL,
  VariableValue VARCHAR(255), PRIMARY KEY (ProgramCd, VariableName));
CREATE TABLE Account (AccountID INT AUTO_INCREMENT PRIMARY KEY, PrimaryCustomerID INT,
  AcceptTermsConditionsFl BOOLEAN NOT NULL DEFAULT 0, ActiveDate DATETIME, EnrollmentChannelCD VARCHAR(24),
  EnrollmentStatusCode VARCHAR(24), HireDate DATETIME, SecurityCode VARCHAR(24), Last4Identifier VARCHAR(4),
  CustomAttributes TEXT, SourceCode VARCHAR(24));
CREATE TABLE Customer (CustomerID INT AUTO_INCREMENT PRIMARY KEY, AccountID INT NOT NULL, FirstName VARCHAR(50),
  LastName VARCHAR(50), MI VARCHAR(1), UserName VARCHAR(50), ExternalCustomer VARCHAR(35),
  SuspendedFl BOOLEAN NOT NULL DEFAULT 0, FailedLoginCount INT NOT NULL DEFAULT 0, LogonDate DATETIME,
  AuthorizedUserFl BOOLEAN NOT NULL DEFAULT 0, ActiveFl BOOLEAN NOT NULL DEFAULT 1, Last4Identifier VARCHAR(4),
  Last4CreditCard VARCHAR(4), FOREIGN KEY (AccountID) REFERENCES Account (AccountID));
CREATE TABLE Address (AddressID INT AUTO_INCREMENT PRIMARY KEY, CustomerID INT NOT NULL, Address1 VARCHAR(100),
  Address2 VARCHAR(100), City VARCHAR(50), StateProv VARCHAR(50), PostalCode VARCHAR(10), CountryCode VARCHAR(3),
  EmailAddress VARCHAR(100), PrimaryPhone VARCHAR(24), FOREIGN KEY (CustomerID) REFERENCES Customer (CustomerID));
CREATE TABLE SegmentValue (SegmentValueID INT PRIMARY KEY, SegmentCode VARCHAR(24) NOT NULL, Code VARCHAR(24) NOT NULL,
  Description VARCHAR(100), GroupFl BOOLEAN NOT NULL DEFAULT 0);
CREATE TABLE AccountSegmentValue (AccountID INT NOT NULL, SegmentValueID INT NOT NULL, AccountNumber VARCHAR(24),
  CurrentFl BOOLEAN NOT NULL DEFAULT 1, PRIMARY KEY (AccountID, SegmentValueID));
CREATE TABLE PointBankAccount (PointBankAccountID INT AUTO_INCREMENT PRIMARY KEY, AccountID INT NOT NULL, CustomerID INT,
  AccountNumber VARCHAR(24), ClientProductID INT NOT NULL, ProductName VARCHAR(50), PrimaryFl BOOLEAN NOT NULL DEFAULT 0,
  CreatedBy VARCHAR(24));
CREATE TABLE RedemptionVehicle (RedemptionVehicleID INT PRIMARY KEY, AccountID INT NOT NULL, TypeCode VARCHAR(24),
  ProductSegmentValueID INT, ClientProductID INT, DisplayName VARCHAR(50));
CREATE TABLE AccountHistory (AccountHistoryID INT AUTO_INCREMENT PRIMARY KEY, AccountID INT NOT NULL, CustomerID INT NOT NULL,
  LogonUser VARCHAR(24), VerificationFl BOOLEAN NOT NULL DEFAULT 0, FollowUpFl BOOLEAN NOT NULL DEFAULT 0,
  HistoryText VARCHAR(255), SourceCode VARCHAR(24), CreatedDT DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FOREIGN KEY (AccountID) REFERENCES Account (AccountID), FOREIGN KEY (CustomerID) REFERENCES Customer (CustomerID));
CREATE TABLE AccessHistory (AccessHistoryID INT AUTO_INCREMENT PRIMARY KEY, Description VARCHAR(255), SuccessFl BOOLEAN,
  CIN VARCHAR(50), CustomerKey VARCHAR(50), AccessType VARCHAR(24), CustomerID INT, SourceCode VARCHAR(255),
  CreatedDT DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE AccountPoint (AccountID INT NOT NULL, PointTypeID INT NOT NULL, PointCategory VARCHAR(24) NOT NULL,
  Points DECIMAL(12,2) NOT NULL);

DELIMITER //
CREATE PROCEDURE GetProgramVariable(IN VariableName VARCHAR(100), IN ProgramCd VARCHAR(24))
  SELECT p.VariableValue FROM ProgramInformation p WHERE p.VariableName = VariableName AND p.ProgramCd = ProgramCd//

CREATE PROCEDURE GetAccount(IN AccountID INT, IN AccountNumber VARCHAR(24))
  SELECT a.* FROM Account a WHERE a.AccountID = AccountID
     OR a.AccountID = (SELECT s.AccountID FROM AccountSegmentValue s WHERE s.AccountNumber = AccountNumber LIMIT 1)//

CREATE PROCEDURE SaveAccount(IN AccountID INT, IN AcceptTermsConditionsFl BOOLEAN, IN ActiveDate DATETIME,
  IN EnrollmentChannelCD VARCHAR(24), IN HireDate DATETIME, IN SecurityCode VARCHAR(24), IN Last4Identifier VARCHAR(4),
  IN CustomAttributes TEXT)
  UPDATE Account a SET a.AcceptTermsConditionsFl = AcceptTermsConditionsFl, a.ActiveDate = ActiveDate,
    a.EnrollmentChannelCD = EnrollmentChannelCD, a.HireDate = HireDate, a.SecurityCode = SecurityCode,
    a.Last4Identifier = Last4Identifier, a.CustomAttributes = CustomAttributes
  WHERE a.AccountID = AccountID//

CREATE PROCEDURE GetCustomers(IN AccountId INT, IN ProgramUrn VARCHAR(255), IN ActiveAuthorizedOnlyPERACCOUNT INT)
  SELECT c.* FROM Customer c
  WHERE (AccountId IS NULL OR c.AccountID = AccountId)
    AND (ActiveAuthorizedOnlyPERACCOUNT IS NULL
      OR (c.AccountID = ActiveAuthorizedOnlyPERACCOUNT AND c.AuthorizedUserFl AND c.ActiveFl))
    AND (ProgramUrn IS NULL OR EXISTS (SELECT 1 FROM AccountSegmentValue s
      JOIN SegmentValue v ON v.SegmentValueID = s.SegmentValueID AND v.SegmentCode IN ('PROGRAM', 'GIFTPORTALSEGMENT')
      JOIN Program p ON p.ProgramCd = v.Code WHERE s.AccountID = c.AccountID AND p.ProgramUrn = ProgramUrn))
  ORDER BY c.CustomerID//

CREATE PROCEDURE GetCustomer(IN CustomerID INT)
  SELECT c.* FROM Customer c WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE GetAddresses(IN CustomerId INT)
  SELECT a.* FROM Address a WHERE a.CustomerID = CustomerId ORDER BY a.AddressID//

CREATE PROCEDURE SaveCustomer(IN CustomerID INT, IN FirstName VARCHAR(50), IN LastName VARCHAR(50), IN MI VARCHAR(1))
  UPDATE Customer c SET c.FirstName = FirstName, c.LastName = LastName, c.MI = MI WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE ProcessLoginAttempt(IN CustomerID INT, IN SuccessFl BOOLEAN)
  UPDATE Customer c SET c.SuspendedFl = c.SuspendedFl OR (NOT SuccessFl AND c.FailedLoginCount + 1 >= 3),
    c.FailedLoginCount = IF(SuccessFl, 0, c.FailedLoginCount + 1)
  WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE SetLogonDate(IN CustomerID INT, IN LogonDate DATETIME)
  UPDATE Customer c SET c.LogonDate = LogonDate WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE RemoveLoginCredentials(IN CustomerID INT)
  UPDATE Customer c SET c.UserName = NULL WHERE c.CustomerID = CustomerID//

CREATE PROCEDURE InactivateAuthorizedUser(IN CustomerID INT)
  UPDATE Customer c SET c.ActiveFl = 0 WHERE c.CustomerID = CustomerID AND c.AuthorizedUserFl//

CREATE PROCEDURE GetSegmentValues(IN AccountID INT, IN CurrentGroupType BOOLEAN, IN ProgramOnly BOOLEAN)
  SELECT v.SegmentValueID, v.SegmentCode, v.Code, v.Description, s.AccountNumber
  FROM AccountSegmentValue s JOIN SegmentValue v ON v.SegmentValueID = s.SegmentValueID
  WHERE s.AccountID = AccountID AND (NOT COALESCE(CurrentGroupType, 0) OR (v.GroupFl AND s.CurrentFl))
    AND (NOT COALESCE(ProgramOnly, 0) OR v.SegmentCode IN ('PROGRAM', 'GIFTPORTALSEGMENT'))
  ORDER BY v.SegmentValueID//

CREATE PROCEDURE GetPointBankAccounts(IN AccountID INT)
  SELECT p.* FROM PointBankAccount p WHERE p.AccountID = AccountID ORDER BY p.PointBankAccountID//

CREATE PROCEDURE SavePointBankAccount(IN AccountNumber VARCHAR(24), IN ClientProductID INT, IN CustomerID INT,
  IN CreatedBy VARCHAR(24))
BEGIN
  UPDATE PointBankAccount p JOIN Customer c ON c.AccountID = p.AccountID
  SET p.AccountNumber = AccountNumber, p.CustomerID = CustomerID, p.CreatedBy = CreatedBy
  WHERE c.CustomerID = CustomerID AND p.ClientProductID = ClientProductID;
  IF ROW_COUNT() = 0 THEN
    INSERT INTO PointBankAccount (AccountID, CustomerID, AccountNumber, ClientProductID, CreatedBy)
    SELECT c.AccountID, CustomerID, AccountNumber, ClientProductID, CreatedBy FROM Customer c WHERE c.CustomerID = CustomerID;
  END IF;
END//

CREATE PROCEDURE GetRedemptionVehicles(IN AccountId INT)
  SELECT r.* FROM RedemptionVehicle r WHERE r.AccountID = AccountId ORDER BY r.RedemptionVehicleID//

CREATE PROCEDURE GetAccountHistories(IN AccountID INT, IN OnlyVerificationFl BOOLEAN)
  SELECT h.* FROM AccountHistory h
  WHERE h.AccountID = AccountID AND (NOT COALESCE(OnlyVerificationFl, 0) OR h.VerificationFl)//

CREATE PROCEDURE InsertAccountHistory(IN AccountID INT, IN CustomerID INT, IN LogonUser VARCHAR(24),
  IN VerificationFl BOOLEAN, IN HistoryText VARCHAR(255), IN SourceCode VARCHAR(24), OUT AccountHistoryID INT)
BEGIN
  INSERT INTO AccountHistory (AccountID, CustomerID, LogonUser, VerificationFl, HistoryText, SourceCode)
  VALUES (AccountID, CustomerID, LogonUser, VerificationFl, HistoryText, SourceCode);
  SET AccountHistoryID = LAST_INSERT_ID();
END//

CREATE PROCEDURE InsertAccessHistory(IN Description VARCHAR(255), IN SuccessFl BOOLEAN, IN CIN VARCHAR(50),
  IN CustomerKey VARCHAR(50), IN AccessType VARCHAR(24), IN CustomerID INT, IN SourceCode VARCHAR(255),
  OUT AccessHistoryID INT)
BEGIN
  INSERT INTO AccessHistory (Description, SuccessFl, CIN, CustomerKey, AccessType, CustomerID, SourceCode)
  VALUES (Description, SuccessFl, CIN, CustomerKey, AccessType, CustomerID, SourceCode);
  SET AccessHistoryID = LAST_INSERT_ID();
END//

CREATE PROCEDURE GetAccountPoints(IN AccountID INT)
  SELECT SUM(IF(p.PointCategory = 'Earned', p.Points, 0)) AS Earned, SUM(IF(p.PointCategory = 'Adjusted', p.Points, 0)) AS Adjusted,
    SUM(IF(p.PointCategory = 'Redeemed', p.Points, 0)) AS Redeemed, SUM(IF(p.PointCategory = 'Expired', p.Points, 0)) AS Expired,
    SUM(IF(p.PointCategory = 'Transferred', p.Points, 0)) AS Transferred,
    SUM(IF(p.PointCategory = 'ExpiredDEC31', p.Points, 0)) AS ExpiredDEC31, SUM(IF(p.PointCategory = 'Bonus', p.Points, 0)) AS Bonus,
    SUM(IF(p.PointCategory = 'Returned', p.Points, 0)) AS Returned, SUM(IF(p.PointCategory = 'Escrowed', p.Points, 0)) AS Escrowed
  FROM AccountPoint p WHERE p.AccountID = AccountID//
DELIMITER ;
