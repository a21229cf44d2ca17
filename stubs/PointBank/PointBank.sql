-- Stand-in for the point bank's ledger (MariaDB): accounts with their holder's demographics, and point entries
-- (earned positive; redeemed and expired negative, against the expiration date of the points they take).
CREATE TABLE LedgerAccount (AccountNumber VARCHAR(24) PRIMARY KEY, EnrollmentStatusCode VARCHAR(24), FirstName VARCHAR(50),
  LastName VARCHAR(50), MiddleInitial VARCHAR(1), Address1 VARCHAR(100), Address2 VARCHAR(100), City VARCHAR(50),
  StateProv VARCHAR(50), PostalCode VARCHAR(10), CountryCd VARCHAR(3), EmailAddress VARCHAR(100), PhoneNumber VARCHAR(24),
  ExternalReferenceNumber VARCHAR(50));
CREATE TABLE PointEntry (PointEntryID INT AUTO_INCREMENT PRIMARY KEY, AccountNumber VARCHAR(24) NOT NULL,
  EntryType VARCHAR(10) NOT NULL, Points DECIMAL(12,2) NOT NULL, ExpirationDate DATE NOT NULL,
  FOREIGN KEY (AccountNumber) REFERENCES LedgerAccount (AccountNumber));
