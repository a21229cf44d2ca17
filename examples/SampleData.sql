-- Sample data: the ACME program with three accounts (the third new, with no history yet), points and gift codes, and the point bank ledger.
USE Vault;
INSERT INTO Program VALUES ('ACME', 'urn:obvifen:program:acme');
INSERT INTO ProgramInformation VALUES ('ACME', 'SourceApplication', 'LHQ-ACME'), ('', 'ASN_loyaltyexamplecom', 'ACMEANON');
INSERT INTO Account (AccountID, PrimaryCustomerID, AcceptTermsConditionsFl, ActiveDate, EnrollmentChannelCD,
  EnrollmentStatusCode, HireDate, SecurityCode, Last4Identifier, CustomAttributes, SourceCode) VALUES
  (1, 1, 1, '2025-03-01', 'Web', 'A', '2020-05-17', 'SC1', '1234',
   '<customattributes><customattribute name="CostCenter" value="CC-42" /><customattribute name="Region" value="West" /></customattributes>', 'WEB'),
  (2, 3, 1, '2025-06-01', 'Web', 'A', NULL, 'SC2', '5678', '<customattributes />', 'WEB'),
  (3, 5, 1, '2026-11-02', 'Web', 'A', NULL, 'SC3', '2468', '<customattributes />', 'WEB');
INSERT INTO Customer (CustomerID, AccountID, FirstName, LastName, MI, UserName, ExternalCustomer, SuspendedFl, LogonDate,
  AuthorizedUserFl, Last4Identifier, Last4CreditCard) VALUES
  (1, 1, 'Jane', 'Doe', 'Q', 'jdoe', 'EXT-1001', 0, '2026-01-05', 0, '1234', '9876'),
  (2, 1, 'John', 'Adams', NULL, 'jadams', 'EXT-1002', 1, '2025-12-01', 1, NULL, NULL),
  (3, 2, 'Bob', 'Smith', 'R', 'bsmith', 'EXT-2001', 0, NULL, 0, '5678', '4321'),
  (4, 2, 'Carol', 'Brown', NULL, 'cbrown', 'EXT-2002', 0, '2026-02-01', 0, NULL, NULL),
  (5, 3, 'Eve', 'Clark', NULL, 'eclark', 'EXT-3001', 0, NULL, 0, '2468', NULL);
INSERT INTO Address (CustomerID, Address1, Address2, City, StateProv, PostalCode, CountryCode, EmailAddress, PrimaryPhone) VALUES
  (1, '1 Main St', 'Apt 2', 'Springfield', 'IL', '62701', 'US', 'jane@example.com', '555-0100'),
  (2, '1 Main St', NULL, 'Springfield', 'IL', '62704', 'US', 'john@example.com', '555-0101'),
  (3, '9 Oak Ave', NULL, 'Portland', 'OR', '97201', 'US', 'bob@example.com', '555-0102'),
  (4, '9 Oak Ave', NULL, 'Portland', 'OR', '97205', 'US', 'carol@example.com', '555-0103'),
  (5, '5 Elm St', NULL, 'Austin', 'TX', '73301', 'US', 'eve@example.com', '555-0104');
INSERT INTO SegmentValue VALUES (1, 'PROGRAM', 'ACME', 'Acme Rewards', 0), (2, 'GROUP', 'GOLD', 'Gold members', 1),
  (3, 'PROMO', 'HOLIDAY', 'Holiday gift', 0), (4, 'PRODUCT', 'LHQCARD', 'LoyaltyHQ card', 0), (5, 'GROUP', 'SILVER', 'Silver members', 1);
INSERT INTO AccountSegmentValue VALUES (1, 1, '100200300', 1), (1, 2, NULL, 1), (1, 5, NULL, 0), (2, 1, '100200400', 1), (3, 1, '100200500', 1);
INSERT INTO PointBankAccount (AccountID, CustomerID, AccountNumber, ClientProductID, ProductName, PrimaryFl, CreatedBy) VALUES
  (1, 1, 'PB-1001', 10, 'Rewards Card', 1, 'setup'), (1, 1, 'PB-1002', 20, 'LoyaltyHQ Redemption', 0, 'setup'),
  (2, 3, 'PB-9999', 10, 'Rewards Card', 1, 'setup'), (3, 5, 'PB-3001', 10, 'Rewards Card', 1, 'setup');
INSERT INTO RedemptionVehicle VALUES (1, 1, 'Account', 4, 20, 'LoyaltyHQ Account'), (2, 1, 'Check', 0, 30, 'Mailed check');
INSERT INTO AccountPoint VALUES (1, 1, 'Earned', 5000), (1, 1, 'Redeemed', 1200), (1, 1, 'Expired', 300), (1, 1, 'Adjusted', 50),
  (1, 1, 'Transferred', 100), (1, 1, 'Bonus', 250), (1, 1, 'Committed', 75), (1, 2, 'Earned', 800), (1, 2, 'ExpiredDEC31', 40);
INSERT INTO StatementCredit (AccountID, ProductCD, Amount, CreditDT) VALUES
  (1, 'StmtCredit', 25.50, MAKEDATE(YEAR(NOW()), 15)), (1, 'StmtCredit', 10.00, MAKEDATE(YEAR(NOW()), 1)),
  (1, 'StmtCredit', 99.00, MAKEDATE(YEAR(NOW()) - 1, 200)), (1, 'Other', 7.00, MAKEDATE(YEAR(NOW()), 20));
INSERT INTO CustomAttributeDefinition VALUES ('ACME', 'CostCenter', 1), ('ACME', 'Region', 0);
INSERT INTO AccountHistory (AccountID, CustomerID, LogonUser, VerificationFl, FollowUpFl, HistoryText, SourceCode) VALUES
  (1, 1, 'setup', 0, 0, 'Enrolled', 'WEB'), (1, 1, 'agent', 0, 1, 'Call back about the card', 'CALL'),
  (2, 3, 'agent', 1, 0, 'Verified identity', 'CALL');

USE LoyaltyHQ;
INSERT INTO GiftCode (GiftCode, Token, ProgramUrn, CustomerID, AccountID, PromoSegmentValueID, InternalTestingOnlyFl) VALUES
  ('GIFT-ACME-1', '6f1c2d3e-0000-4000-8000-000000000001', 'urn:obvifen:program:acme', 1, 1, 3, 0),
  ('GIFT-ACME-2', '6f1c2d3e-0000-4000-8000-000000000002', 'urn:obvifen:program:acme', 2, 1, 3, 0),
  ('GIFT-ACME-3', '6f1c2d3e-0000-4000-8000-000000000003', 'urn:obvifen:program:acme', 3, 2, 0, 1),
  ('GIFT-ACME-4', '6f1c2d3e-0000-4000-8000-000000000004', 'urn:obvifen:program:acme', 4, 2, 3, 0);

USE PointBank;
INSERT INTO LedgerAccount (AccountNumber, FirstName, LastName) VALUES ('PB-1001', 'Jane', 'Doe'), ('PB-1002', 'Jane', 'Doe'), ('PB-3001', 'Eve', 'Clark');
INSERT INTO PointEntry (AccountNumber, EntryType, Points, ExpirationDate) VALUES
  ('PB-1001', 'EARNED', 3000, DATE_ADD(CURDATE(), INTERVAL 1 YEAR)), ('PB-1001', 'EARNED', 1500, DATE_ADD(CURDATE(), INTERVAL 2 YEAR)),
  ('PB-1001', 'EARNED', 500, DATE_SUB(CURDATE(), INTERVAL 1 YEAR)), ('PB-1001', 'EXPIRED', -500, DATE_SUB(CURDATE(), INTERVAL 1 YEAR)),
  ('PB-1001', 'REDEEMED', -1000, DATE_ADD(CURDATE(), INTERVAL 1 YEAR)), ('PB-1002', 'EARNED', 750, DATE_ADD(CURDATE(), INTERVAL 1 YEAR));
