#region Using statements

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;

using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Core.Business.Membership;
using Obvifen.MLM.Vault.Toolkit;
using Obvifen.Loyalty.Core.Business.DomainObjects.ProgramConfiguration;
using Obvifen.Loyalty.Core.Business.DomainObjects.PointService;
using Obvifen.Loyalty.Core.Business.DomainObjects.PointAdminService;
using PointSvcDO = Obvifen.Loyalty.Core.Business.DomainObjects.PointService;
using System.Web.UI;


#endregion

namespace Obvifen.Loyalty.Core.Business.Membership
{
    /// <summary>
    /// Provides account data and behaviors.
    /// </summary>
    public class Account : Obvifen.MLM.Vault.Core.Business.Membership.Account
    {
       
        #region Stored procedures

        /// <summary>
        /// Gets the stored procedure for getting an account's statement credit YTD total.
        /// </summary>
        protected static string SP_GETSTATEMENTCREDITTOTALBYACCOUNTDATERANGE
        {
            // Run by LoadStatementCreditYTD with the account ID, the statement credit product code
            // and a start and end date spanning the current calendar year; each returned row is
            // read through its Total column.
            get { return "GetStatementCreditTotalByAccountDateRange"; }            
        }

        /// <summary>
        /// Gets the stored procedure for getting an account's points.
        /// </summary>
        private static string SP_GETACCOUNTPOINTSBYPOINTTYPENAME
        {   
            // Run by LoadPointsByPointType with the account ID and a point type ID; each returned
            // row carries a PointCategory name and a Points value, instead of one column per
            // category as in the base points procedure.
            get { return "GetAccountPointsByPointType"; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Refers to the account number which is a segment value
        /// </summary>
        private const string ACCOUNTNUMBERFIELD = "AccountNumber";

        #endregion

        #region Members

        /// <summary>
        /// Gets or sets the account's segment values.
        /// </summary>
        public override Obvifen.MLM.Vault.Core.Business.Membership.SegmentValues SegmentValues
        {
            // Passes straight through to the base property. SetProgramCd walks this collection,
            // and LoadSegmentValues adds filters to the base segmentValues field behind it before
            // loading.
            get { return base.SegmentValues; }
            set { base.SegmentValues = value; }
        }

        /// <summary>
        /// Gets or sets the points id.
        /// </summary>
        /// <value>The points id.</value>
        public int PointTypeID
        {
            get
            {
                // LoadPointsByPointType also overwrites this value, so after that call it holds
                // the point type that the totals were loaded for.
                return pointTypeID;
            }
            set
            {
                pointTypeID = value;
            }
        }
        /// <summary>
        /// Searching in ABS, for "A " column 2 , if not found "A", if not found account is not activated
        /// </summary>
        public char[] RecPointsFactor
        {
            // Null until LoadPointFactors runs. The Load overloads call it, so after any
            // successful load this holds 'A' and a space.
            get { return recPointsFactor; }
        }
        /// <summary>
        /// Searching in ABS, for "A " column 2 , if not found "A", if not found account is not activated
        /// </summary>
        public char[] SendPointsFactor
        {
            // Filled by LoadPointFactors with the same two characters as RecPointsFactor, but as
            // its own array.
            get { return sendPointsFactor; }
        }
        /// <summary>
        /// Points factor to Take into consideration participant status criteria
        /// </summary>
        public char[] RecPointsFactorMULTICUST
        {
            // Filled by LoadPointFactors with 'A', 'C', 'L', 'U' and a space; null before the
            // first load.
            get { return recPointsFactorMULTICUST; }
        }
        /// <summary>
        /// Points factor to Take into consideration participant status criteria
        /// </summary>
        public char[] SendPointsFactorMULTICUST
        {
            // Holds the same five characters as RecPointsFactorMULTICUST, in a separate array.
            get { return sendPointsFactorMULTICUST; }
        }
        /// <summary>
        /// Redemption points factor
        /// </summary>
        public char[] ReissuePointsFactor
        {
            // Filled by LoadPointFactors with 'A', 'C' and a space; null before the first load.
            get { return reissuePointsFactor; }
        }
        /// <summary>
        /// Redemption points factor
        /// </summary>
        public char[] ReissuePointsFactorMULTICUST
        {
            // Filled by LoadPointFactors with 'A', 'C', 'L', 'U' and a space.
            get { return reissuePointsFactorMULTICUST; }
        }

        public Customers Customers
        {
            // Holds the empty collection from the constructor until LoadCustomers replaces it with
            // one filtered by this account and the session's program URN. Reading this property
            // never triggers a load.
            get { return customers; }
        }

        /// <summary>
        /// Gets whether or not the customers have been loaded.
        /// </summary>
        public bool CustomersLoaded
        {
            // LoadCustomers clears this flag first and sets it only after the collection loads, so
            // a load that throws leaves it false.
            get { return customersLoaded; }
        }

        public bool HasMultipleCustomers
        {
            // Only LoadCustomers computes this value, as a customer count greater than one; before
            // that it stays false.
            get { return hasMultipleCustomers; }
        }

        public decimal ExpiredDec31
        {
            get
            {
                // On first read this runs the stored-procedure load, which also zeroes and refills
                // the other point totals. LoadPoints, LoadPointsByPointType and the transactional
                // overload set pointsLoaded too, so after any of them this returns the current
                // field without reloading. Of these, only the procedure-based loads write
                // expiredDec31.
                if (!pointsLoaded)
                    LoadPointsOld();

                return expiredDec31;
            }
        }

        public string StatementCreditProductCD
        {
            get { return statementCreditProductCD; }
            set { statementCreditProductCD = value; }
        }

        public decimal StatementCreditYTD
        {
            // Filled by LoadStatementCreditYTD, which only the ID-based Load overloads call.
            // Loading by account number leaves the previous total in place.
            get { return statementCreditYTD; }
        }

        public string ProgramCd
        {
            get
            {
                // The lookup key is ASN_ plus the request host name with its dots removed; for
                // example, a host a.b.c gives ASN_abc. The key is built on every read, even for
                // authenticated accounts, so this getter needs a live HttpContext request.
                AppConfig appConfig = AppConfig.GetInstance();
                // check if this is an ANON Account (of PROGRAM type- THEGIFTPORTALSEGMENT is for the old GiftStudio portal)
                string asnKey = "ASN_" + HttpContext.Current.Request.Url.DnsSafeHost.Replace(".", string.Empty);
                // Since there is no account ID, an account is not authenticated
                // return anon program cod determined in the AppSetting for ASN+dnsSafeHost
                if (AccountId <= 0)
                {
                    // For an account without a positive ID, any stored code is replaced, and the
                    // replacement is cached in programCd. The program variable for the host key is
                    // used when it is not empty; otherwise the code becomes ANONYMOUS.
                    if (!string.IsNullOrEmpty(appConfig.GetProgramVariable(asnKey, string.Empty)))
                    {
                        programCd = appConfig.GetProgramVariable(asnKey, string.Empty);
                    }
                    else
                    {
                        programCd = "ANONYMOUS";
                    }
                }
                // Account Id exists which makes this an authenticated account (based on A2K implementations)
                return programCd;
            }
            // A code assigned here is returned only while AccountId is positive. SetProgramCd
            // fills programCd only while it is null, so a code set before a load survives that
            // load.
            set { programCd = value; }
        }

        /// <summary>
        /// Gets or sets the account's security code.
        /// </summary>
        public string SecurityCode
        {
            // Forwards to the base property without adding any behavior.
            get { return base.SecurityCode; }
            set { base.SecurityCode = value; }
        }

        public string Last4Identifier
        {
            get { return base.Last4Identifier; }
            set { base.Last4Identifier = value; }
        }

        /// <summary>
        /// Gets the available points.
        /// </summary>
        public override decimal AvailablePoints
        {
            get
            {
                // Returns only the cached field and never triggers a load. The value is 0 until
                // LoadPoints succeeds, and LoadPoints resets it to 0 before any of its early
                // returns.
                return availablePoints;
            }
        }

        /// <summary>
        /// Gets or sets the hire date.
        /// </summary>
        public string HireDateForjQuery
        {
            get
            {
                // DateTime.MinValue stands for no hire date and is shown as an empty string. Any
                // other date is shown in the current culture's short date format.
                if (this.HireDate == System.DateTime.MinValue)
                {
                    return "";
                }
                else
                {
                    return this.HireDate.ToShortDateString();
                }
            }
            set
            {
                DateTime newDate = DateTime.MinValue;
                // An empty string, a null, or text that DateTime.TryParse rejects leaves HireDate
                // unchanged instead of clearing it. For example, assigning an empty string after a
                // date was stored keeps the old date.
                if (value != "")
                {
                    if (DateTime.TryParse(value, out newDate))
                    {
                        this.HireDate = newDate;
                    }
                }
            }

        }

        /// <summary>
        /// Gets the available points for redemption
        /// </summary>
        public decimal AvailablePointsForRedemption
        {
            get
            {
                // Set by LoadRedemptionPoints, which zeroes it first. A skipped or failed
                // redemption load therefore reads 0.
                return availablePointsForRedemption;
            }
        }


        /// <summary>
        /// Gets the redemption vehicle to point bank account associations
        /// </summary>
        public RedemptionVehiclePointBankAccountAssociations RedemptionVehiclePointBankAccountAssociations
        {
            get 
            {
                // On first read this builds the associations. If the redemption vehicle load
                // reports an error, the builder returns before setting the flag, so the next read
                // tries again.
                if (!redemptionAssociationsLoaded)
                    LoadRedemptionPointBankAccountAssociations();

                return redemptionVehiclePointBankAccountAssociations;
            }
        }

        /// <summary>
        /// Gets the account's group's collection
        /// </summary>
        public SegmentValues Groups
        {
            get
            {
                // Loads once, and only for a saved account with accountId above 0. Otherwise the
                // empty collection created in the constructor is returned.
                if (!groupsLoaded && accountId > 0)
                {
                    // The filters are added on every load attempt, so after a failed load the next
                    // read adds the same filters to the collection again before it retries.
                    groups.Filter.Add(SegmentValues.Filters.AccountID, accountId);
                    groups.Filter.Add(SegmentValues.Filters.CurrentGroupType, true);
                    groups.Load();

                    if (groups.MessageNumber != 0)
                    {
                        // A load error is copied into this account's message fields, with
                        // messageNumber set to 1000 instead of the collection's own number;
                        // groupsLoaded stays false.
                        messageNumber = 1000;
                        messageText = groups.MessageText;
                        messageCode = groups.MessageCode;
                        messageParams = groups.MessageParams;
                    }
                    else
                        groupsLoaded = true;
                }
                return groups;
            }
        }

        /// <summary>
        /// Gets whether or not the points have been loaded.
        /// </summary>
        public bool PointsLoaded
        {
            get { return pointsLoaded; }
        }

        /// <summary>
        /// Gets whether or not the redemption points have been loaded.
        /// </summary>
        public bool RedemptionPointsLoaded
        {
            // True only after LoadRedemptionPoints finds exactly one account-type association and
            // obtains a balance for it, either from availablePoints or from the service.
            get { return redemptionPointsLoaded; }
        }

        /// <summary>
        /// Gets the account number of the program segment.
        /// </summary>
        public string AccountNumber
        {
            // Set by SetProgramCd from the first PROGRAM or GIFTPORTALSEGMENT segment value, and
            // null until then. ClientInvoiceFilter builds its value from it.
            get { return accountNumber; }
        }

        /// <summary>
        /// Gets whether or not the current customer is the primary customer of the account.
        /// </summary>
        public bool IsCurrentCustomerThePrimary
        {
            get
            {
                // A zero ID counts as unknown, so two unset IDs never compare as equal. Only a
                // primary ID and a current customer ID that are both nonzero and identical return
                // true.
                if (primaryCustomerId == 0 || CurrentCustomer == null || CurrentCustomer.CustomerId == 0)
                    return false;

                return primaryCustomerId == CurrentCustomer.CustomerId;
            }
        }
        #endregion

        #region Change Display Name
        public bool EarnFl
        {
            get { return earnFl; }
            set { earnFl = value; }
        }

        public bool RedeemFl
        {
            get { return redeemFl; }
            set { redeemFl = value; }
        }
        #endregion

        /// <summary>
        /// Cache behind CustomAttributesList; null means the XML has not been parsed yet.
        /// </summary>
        private Dictionary<string, string> customAttributesList = null;

        /// <summary>
        /// Gets the list of custom attributes from the account's CustomAttributes property.
        /// </summary>
        public Dictionary<string, string> CustomAttributesList
        {
            get
            {
                // Parses the CustomAttributes XML once and caches it, so later changes to
                // CustomAttributes are not reflected. Each customattribute element under
                // customattributes adds its name attribute as the key and its value attribute as
                // the value. A duplicate name makes Dictionary.Add throw, and so does an element
                // missing either attribute. Because the cache field is already non-null at that
                // point, later reads return the partly filled dictionary.
                if (customAttributesList == null)
                {
                    customAttributesList = new Dictionary<string, string>();
                    XDocument pax = null;

                    pax = XDocument.Parse(this.CustomAttributes.InnerXml);
                    List<XElement> pas = (from pa in pax.XPathSelectElements("customattributes/customattribute")
                                          select pa).ToList();

                    foreach (XElement pa in pas)
                    {
                        customAttributesList.Add(pa.Attribute("name").Value, pa.Attribute("value").Value);
                    }
                }
                return customAttributesList;
            }
        }

        #region Constructor

        /// <summary>
        /// Creates the collections through the shared factory, so later loads can add filters
        /// without null checks. The factory result is cast to this namespace's Customers type, and
        /// the cast throws if the factory produces another type.
        /// </summary>
        public Account()
            : base()
        {
            customers = (Customers)Factory.CurrentFactory.CreateCustomers();
            redemptionVehiclePointBankAccountAssociations = Factory.CurrentFactory.CreateRedemptionVehiclePointBankAccountAssociations();
            groups = Factory.CurrentFactory.CreateSegmentValues();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Runs the parameterless constructor, stores the ID, and then replaces the customers
        /// collection with a second new instance. No data is read until one of the Load methods is
        /// called.
        /// </summary>
        public Account(Int32 accountId): this()
        {
            this.accountId = accountId;
            customers = (Customers)Factory.CurrentFactory.CreateCustomers();
        }

        #endregion

        #region Load methods

        /// <summary>
        /// Loads an account based on the passed in object parameters.
        /// </summary>
        public  override void Load()
        {
            try
            {
                // After the base load, the follow-up steps run unless the base set the not-found
                // message code. They resolve the program code and account number, fill the point
                // factor arrays and read the statement credit total for the year. Any exception,
                // including one thrown by these steps, is rethrown wrapped in a VaultException.
                base.Load();

                if (this.MessageCode != "Business.Membership.Account.Load.AccountNotFoundForAccountId")
                {
                    SetProgramCd();

                    LoadPointFactors();
                    LoadStatementCreditYTD();
                }
            }
            catch (Exception e)
            {
                throw new VaultException(e, String.Empty, "Loading account", true, false);
            }
        }

        /// <summary>
        /// Loads an account based on the passed in accountId
        /// </summary>
        public override void Load(Int32 accountId)
        {
            try
            {
                // Runs the same sequence as the parameterless Load, but for an explicit ID. The
                // not-found test compares against the message code set by the base load.
                base.Load(accountId);

                if (this.MessageCode != "Business.Membership.Account.Load.AccountNotFoundForAccountId")
                {
                    SetProgramCd();

                    LoadPointFactors();
                    LoadStatementCreditYTD();
                }
            }
            catch (Exception e)
            {
                throw new VaultException(e, String.Empty, "Loading account by account ID", true, false);
            }
        }

        /// <summary>
        /// Loads an account based on the passed in accountnumber
        /// </summary>
        public override void Load(string accountNumber)
        {
            try
            {
                // This overload has no not-found check and does not call LoadStatementCreditYTD.
                // SetProgramCd runs even when the base load found nothing, and StatementCreditYTD
                // keeps its earlier value.
                base.Load(accountNumber);

                SetProgramCd();
                LoadPointFactors();
            }
            catch (Exception e)
            {
                throw new VaultException(e, String.Empty, "Loading account by number", true, false);
            }
        }

        /// <summary>
        /// Loads the info of Point factors based on the program variables passed from account.
        /// </summary>
        public void LoadPointFactors()
        {
            try
            {
                // Every call allocates new arrays, so callers holding an earlier array keep their
                // own copy. The contents are fixed literals, so every account gets the same sets
                // whatever its program.
                recPointsFactor = new char[] { 'A', ' ' };

                sendPointsFactor = new char[] { 'A', ' ' };

                recPointsFactorMULTICUST = new char[] { 'A', 'C', 'L', 'U', ' ' };//Take into consideration participant status criteria

                sendPointsFactorMULTICUST = new char[] { 'A', 'C', 'L', 'U', ' ' };//Take into consideration participant status criteria

                reissuePointsFactor = new char[] { 'A', 'C', ' ' };

                reissuePointsFactorMULTICUST = new char[] { 'A', 'C', 'L', 'U', ' ' };//Take into consideration participant status criteria
                
            }
            catch (Exception e)
            {
                throw new VaultException(e, "", "Loading point factors", true, false);
            }
        }

        /// <summary>
        /// Loads the point information for the account referenced by this instance.
        /// </summary>
        public override void LoadPoints()
        {
            // Asks the point bank balance service for one account's balance and copies the totals
            // into the point fields. The message fields and the earned, expired, redeemed and
            // available totals are reset first, so every early return leaves zeros behind. Early
            // returns skip setting pointsLoaded, while a call that reaches the service sets it
            // whether or not the balance loaded.
            string errorRef = string.Empty;
            Balance pointBalance = new Balance();
            AppConfig appConfig = Obvifen.MLM.Vault.Toolkit.AppConfig.GetInstance();

            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            earnedPoints = 0;
            expiredPoints = 0;
            redeemedPoints = 0;
            availablePoints = 0;

            // Once a previous call has marked the service unavailable, this returns before calling
            // it. The totals then stay zero until LoadPoints(true) clears the mark.
            if (PointServiceAvailability == PointServiceAvailabilityCode.Unavailable)
            {
                return;
            }
            try
            {
                // An account ID of 0 skips the service call. So does an account with no point bank
                // accounts.
                if (this.accountId == 0)
                    return;

                if (this.pointBankAccounts.Count == 0)
                    return;

                errorRef = "Getting Source application ID from the program information table";
                // The source application comes from the program variable for ProgramCd, so the
                // program code must already be resolved; the Load overloads do this through
                // SetProgramCd.
                string sourceApp = appConfig.GetProgramVariable("SourceApplication", ProgramCd);

                errorRef = "Getting programUrn from the session";
                // A missing program URN in the session throws. The catch below turns this into an
                // Unavailable mark plus a VaultException tagged with this step's errorRef.
                string programUrn = System.Convert.ToString(HttpContext.Current.Session.Contents["CurrentProgramUrn"]);
                if (String.IsNullOrEmpty(programUrn))
                {
                    throw new Exception("Error getting ProgramUrn from session.");
                }

                String accountNumber;
                // When there are several point bank accounts, only the single primary one is
                // queried, and zero or several primaries return with zeroed totals. For example,
                // three accounts with one primary query that primary's number. A lone account is
                // used whether or not it is flagged primary.
                if (this.pointBankAccounts.Count > 1)
                {
                    errorRef = "Loading primary PointBank account";
                    PointBankAccounts primaryPointBankAccounts = this.pointBankAccounts.GetPointBankAccountsByPrimaryFl(true);
                    if (primaryPointBankAccounts.Count != 1)
                        return;

                    accountNumber = primaryPointBankAccounts[0].AccountNumber;
                }
                else
                {
                    accountNumber = this.pointBankAccounts[0].AccountNumber;
                }
                errorRef = "Calling point bank service to load point balance for the primary account";

                pointBalance.AccountNumber = accountNumber;
                // The balance object reports its result through IsLoaded instead of throwing. A
                // false result marks the service unavailable but still falls through to set
                // pointsLoaded, with the totals left at zero.
                pointBalance.Load(programUrn, sourceApp);
                if (pointBalance.IsLoaded)
                {
                    this.earnedPoints = pointBalance.EarnedPoints;
                    this.expiredPoints = pointBalance.ExpiredPoints;
                    this.redeemedPoints = pointBalance.RedeemedPoints;
                    this.availablePoints = pointBalance.AvailableBalance;
                    // The expiration detail list is rebuilt only when the service returns detail.
                    // Otherwise expiredPointsDetail keeps whatever list it held before.
                    if (pointBalance.AvailableBalanceDetail != null)
                    {
                        this.expiredPointsDetail = new List<ExpiredPoints>();
                        foreach (Points point in pointBalance.AvailableBalanceDetail)
                        {
                            ExpiredPoints expPoints = new ExpiredPoints();
                            expPoints.ExpirationDate = point.ExpirationDate;
                            expPoints.PointBalance = point.PointBalance;
                            this.expiredPointsDetail.Add(expPoints);
                        }
                    }
                    PointServiceAvailability = PointServiceAvailabilityCode.Available;
                }
                else
                {
                    PointServiceAvailability = PointServiceAvailabilityCode.Unavailable;
                }

            }
            catch (Exception e)
            {
                // Any failure marks the service unavailable before rethrowing. After that,
                // LoadPoints and LoadRedemptionPoints return without calling the service until
                // LoadPoints(true) is used.
                PointServiceAvailability = PointServiceAvailabilityCode.Unavailable;
                throw new VaultException(e, string.Empty, errorRef, true, false);
            }

            pointsLoaded = true;
        }

        /// <summary>
        /// Overrides using the default point service availability.
        /// </summary>
        /// <param name="overridePointServiceAvailability">A boolean value. True will override the point service availability.</param>
        public void LoadPoints(bool overridePointServiceAvailability)
        {
            // Sets availability before loading. Passing true clears an earlier Unavailable mark so
            // the service is tried again; passing false makes LoadPoints return right after
            // zeroing the totals.
            PointServiceAvailability = (overridePointServiceAvailability ? PointServiceAvailabilityCode.Available : PointServiceAvailabilityCode.Unavailable);
            LoadPoints();
        }

        /// <summary>
        /// Reads the point totals from the base class's account points stored procedure instead of
        /// the service. The totals are zeroed first, rows overwrite them, and a run with no rows
        /// leaves zeros. Unlike LoadPoints, this sets pointsLoaded even when IsValidAccountId
        /// rejects the account. The reader is closed in finally whether or not reading fails.
        /// </summary>
        [Obsolete("Please use the new Obvifen.Loyalty.Core.Business.Membership.Account.LoadPoints() method to get points from ABS")]
        /// <summary>
        /// Loads the point information for the account referenced by this instance.
        /// </summary>
        public void LoadPointsOld()
        {
            SqlAccessor accessor = null;
            ArrayList parameters;
            SqlDataReader dr = null;
            string errorRef = "";  // used in error handler

            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            try
            {
                // create instances of access point and data ports
                errorRef = "Creating instances of objects";
                accessor = new SqlAccessor(ConnectionStringKey);
                parameters = new ArrayList();
                earnedPoints = 0;
                redeemedPoints = 0;
                adjustedPoints = 0;
                expiredPoints = 0;
                committedPoints = 0;
                //Used when have more points to expire events in a calendar year
                expiredDec31 = 0;
                bonusPoints = 0;
                returnedPoints = 0; // REGN 5.1 Release
                escrowedPoints = 0; // REGN 5.1 Release

                // only attempt to fetch points if we have a valid accountId (we may not have a valid accountId if this is a new account)
                if (IsValidAccountId())
                {
                    // add parameter to pass to the stored procedure
                    errorRef = "Adding parameters";
                    parameters.Add(new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.INT, SqlAccessor.ParamDirections.Input, accountId, 4));

                    // call procedure and assign the data set to the tickets collection
                    errorRef = "Retrieving data";
                    // Uses the base class's procedure name constant and reads each row by column
                    // name.
                    dr = accessor.RunSPReturnDataReader(Obvifen.MLM.Vault.Core.Business.Membership.Account.SP_GETACCOUNTPOINTSNAME, ref parameters);

                    // check for and handle returned rows
                    while (dr.Read())
                    {
                        // Each row overwrites every field, so when several rows come back, only
                        // the last row's values remain.
                        earnedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Earned");
                        adjustedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Adjusted");
                        redeemedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Redeemed");
                        expiredPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Expired");
                        transferedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Transferred");
                        expiredDec31 = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "ExpiredDEC31");
                        bonusPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Bonus");
                        returnedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Returned");
                        escrowedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Escrowed");
                    }
                }

                pointsLoaded = true;
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Loads the point information for the account referenced by this instance.
        /// Used by the points expiration program
        /// </summary>
        public override void LoadPoints(ref SqlConnection conn, ref SqlTransaction trans)
        {
            // Performs the same reads as LoadPointsOld, but passes the caller's connection and
            // transaction to the accessor. Only the reader is closed here; the connection and
            // transaction are left to the caller.
            SqlAccessor accessor = null;
            ArrayList parameters;
            SqlDataReader dr = null;
            string errorRef = "";  // used in error handler

            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            try
            {
                // create instances of access point and data ports
                errorRef = "Creating instances of objects";
                accessor = new SqlAccessor(ConnectionStringKey);
                parameters = new ArrayList();
                earnedPoints = 0;
                redeemedPoints = 0;
                adjustedPoints = 0;
                expiredPoints = 0;
                transferedPoints = 0;
                expiredDec31 = 0;
                bonusPoints = 0;
                returnedPoints = 0; // REGN 5.1 Release
                escrowedPoints = 0; // REGN 5.1 Release

                // only attempt to fetch points if we have a valid accountId (we may not have a valid accountId if this is a new account)                
                if (IsValidAccountId())
                {
                    // add parameter to pass to the stored procedure
                    errorRef = "Adding parameters";
                    parameters.Add(new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.INT, SqlAccessor.ParamDirections.Input, accountId, 4));

                    // call procedure and assign the data set to the tickets collection
                    errorRef = "Retrieving data";
                    dr = accessor.RunSPReturnDataReader(Obvifen.MLM.Vault.Core.Business.Membership.Account.SP_GETACCOUNTPOINTSNAME, ref parameters, ref conn, ref trans);

                    // check for and handle returned rows
                    while (dr.Read())
                    {
                        // As in LoadPointsOld, the last row wins when the procedure returns more
                        // than one row.
                        earnedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Earned");
                        adjustedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Adjusted");
                        redeemedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Redeemed");
                        expiredPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Expired");
                        transferedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Transferred");
                        expiredDec31 = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "ExpiredDEC31");
                        bonusPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Bonus");
                        returnedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Returned");
                        escrowedPoints = Obvifen.MLM.DataAccess.SqlAccessor.GetDecimalValue(dr, "Escrowed");
                    }

                }

                pointsLoaded = true;
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Loads the statement credit YTD total for this account.
        /// </summary>
        protected void LoadStatementCreditYTD()
        {
            // Reads the total of statement credits for the configured product code within the
            // current calendar year. Unlike the point loads, this opens its own SqlConnection from
            // the default accessor's connection key, and closes it in finally.
            SqlAccessor accessor = new SqlAccessor();
            ArrayList parameters;
            SqlDataReader dr = null;
            string errorRef = "";  // used in error handler
            SqlConnection cnx = null;
            SqlTransaction trx = null;

            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            try
            {
                // create YTD periods
                DateTime startYTD, endYTD;
                // For year Y the window runs from 1/1/Y to 1/1/(Y+1), so the end date is the first
                // instant of the next year. DateTime.Parse uses the current culture, and 1/1 reads
                // the same in month-first and day-first cultures.
                startYTD = DateTime.Parse("1/1/" + DateTime.Now.Year);
                endYTD = DateTime.Parse("1/1/" + DateTime.Now.AddYears(1).Year);

                // create connection object
                errorRef = "create connection object";
                string connectionString = accessor.GetConnectionString(accessor.ConnectionStringKey);
                // When the accessor returns no connection string, the web configuration app
                // setting with the same key name is used instead.
                if (string.IsNullOrEmpty(connectionString))
                {
                    connectionString = System.Web.Configuration.WebConfigurationManager.AppSettings[accessor.ConnectionStringKey];
                }
                cnx = new SqlConnection(connectionString);
                cnx.Open();

                // create instances of access point and data ports
                errorRef = "Creating instances of objects";
                parameters = new ArrayList();

                // add parameter to pass to the stored procedure
                errorRef = "Adding parameters";
                parameters.Add(new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.INT, SqlAccessor.ParamDirections.Input, accountId, 4));
                // The product code defaults to StmtCredit. Set StatementCreditProductCD before a
                // load to sum a different product.
                parameters.Add(new SqlAccessor.Parameter("@ProductCD", SqlAccessor.DataTypes.NVARCHAR, SqlAccessor.ParamDirections.Input, statementCreditProductCD, 24));
                parameters.Add(new SqlAccessor.Parameter("@StartDT", SqlAccessor.DataTypes.DATETIME, SqlAccessor.ParamDirections.Input, startYTD, 8));
                parameters.Add(new SqlAccessor.Parameter("@EndDT", SqlAccessor.DataTypes.DATETIME, SqlAccessor.ParamDirections.Input, endYTD, 8));

                // call procedure and assign the data set to the tickets collection
                errorRef = "Retrieving data";
                // trx is still null here, so the procedure runs on the new connection without a
                // transaction. The finally block disposes trx only if something assigned it.
                dr = accessor.RunSPReturnDataReader(SP_GETSTATEMENTCREDITTOTALBYACCOUNTDATERANGE, ref parameters, ref cnx, ref trx);
                // check for and handle returned rows
                while (dr.Read())
                {
                    // Total is unboxed directly to decimal, so a NULL total throws and comes back
                    // as a VaultException. When no rows are returned, the previous
                    // statementCreditYTD is kept.
                    statementCreditYTD = (Decimal)dr["Total"];
                }
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
            finally
            {
                if (dr != null) { dr.Close(); }
                if (trx != null) { trx.Dispose(); }
                if (cnx != null)
                    if (cnx.State == ConnectionState.Open)
                        cnx.Close();
            }
        }

        /// <summary>
        /// Stores the requested point type, zeroes the category totals and reads one row per
        /// category from the point-type procedure. Bonus, returned and escrowed points are not
        /// touched here.
        /// </summary>
        public void LoadPointsByPointType(int ptTypeID)
        {
            pointTypeID = ptTypeID;
            SqlAccessor accessor = null;
            ArrayList parameters;
            SqlDataReader dr = null;
            string errorRef = "";  // used in error handler

            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            try
            {
                // create instances of access point and data ports
                errorRef = "Creating instances of objects";
                accessor = new SqlAccessor(ConnectionStringKey);
                parameters = new ArrayList();
                earnedPoints = 0;
                redeemedPoints = 0;
                adjustedPoints = 0;
                expiredPoints = 0;
                committedPoints = 0;
                transferedPoints = 0;
                expiredDec31 = 0;

                // only attempt to fetch points if we have a valid accountId (we may not have a valid accountId if this is a new account)                
                if (IsValidAccountId())
                {
                    // add parameter to pass to the stored procedure
                    errorRef = "Adding parameters";
                    parameters.Add(new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.INT, SqlAccessor.ParamDirections.Input, accountId, 4));
                    parameters.Add(new SqlAccessor.Parameter("@PointTypeID", SqlAccessor.DataTypes.INT, SqlAccessor.ParamDirections.Input, pointTypeID, 4));

                    // call procedure and assign the data set to the tickets collection
                    errorRef = "Retrieving data";
                    dr = accessor.RunSPReturnDataReader(SP_GETACCOUNTPOINTSBYPOINTTYPENAME, ref parameters);

                    // check for and handle returned rows
                    while (dr.Read())
                    {
                        // Both columns are cast directly, so a NULL in either one throws
                        // InvalidCastException, which surfaces as a VaultException.
                        decimal Points = (decimal)dr["Points"];
                        // PointCategory selects the field that receives Points; for example, a
                        // Redeemed row with 250 sets redeemedPoints to 250. Unknown categories are
                        // ignored, and a category with no row stays 0.
                        switch ((string)dr["PointCategory"])
                        {
                            case "Earned":
                                earnedPoints = Points;
                                break;
                            case "Redeemed":
                                redeemedPoints = Points;
                                break;
                            case "Adjusted":
                                adjustedPoints = Points;
                                break;
                            case "Expired":
                                expiredPoints = Points;
                                break;
                            case "Committed":
                                committedPoints = Points;
                                break;
                            case "Transferred":
                                transferedPoints = Points;
                                break;
                            case "ExpiredDEC31":
                                expiredDec31 = Points;
                                break;
                            default:
                                break;
                        }
                    }
                }

                pointsLoaded = true;
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Loads the customers associated with this account. 
        /// </summary>
        /// <remarks>
        /// Use the Customers property to reference the collection.
        /// </remarks>
        public void LoadCustomers()
        {
            try
            {
                // Builds a fresh collection filtered by account ID and the session's program URN.
                // A missing session URN makes ToString throw, which comes back as a VaultException
                // with customersLoaded still false.
                customersLoaded = false;
                customers = (Customers)Factory.CurrentFactory.CreateCustomers();
                customers.Filter.Add(Membership.Customers.Filters.AccountId, accountId);
                customers.Filter.Add(Membership.Customers.Filters.ProgramUrn, HttpContext.Current.Session.Contents["CurrentProgramUrn"].ToString());
                customers.Load();

                customersLoaded = true;

                // also go ahead and determine if this account has more than one customer
                if (this.customers.Count > 1)
                    this.hasMultipleCustomers = true;
                else
                    this.hasMultipleCustomers = false;

                // The first customer in load order becomes the current customer, or null when none
                // were found, replacing any current customer set before.
                currentCustomer = this.customers.Count > 0? this.customers[0] : null;
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, "Loading Customers", true, false);
            }
        }

        #endregion

        #region SetValues

        /// <summary>
        /// Assigns each column of a data row to a property of this account. 
        /// </summary>
        /// <remarks>
        /// pre: valid data row view
        /// </remarks>
        /// <param name="row">the data row to access</param>
        public override void SetValues(System.Data.DataRowView row)
        {
            // used by exception handler
            string errorRef = "";

            // Only delegates to the base. errorRef stays empty, so a wrapped failure carries no
            // step text.
            try
            {
                // do base class operations
                base.SetValues(row);
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
        }


        /// <summary>
        /// Assigns each column of a sqldatareader to a property of the account. 
        /// </summary>
        /// <remarks>
        /// pre: valid data row
        /// </remarks>
        /// <param name="reader">the sqldatareader to access</param>
        public override void SetValues(System.Data.SqlClient.SqlDataReader reader)
        {
            // used by exception handler
            string errorRef = "";


            // Delegates to the base in the same way as the DataRowView overload.
            try
            {
                // do base class operations
                base.SetValues(reader);
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
        }

        #endregion

        #region BuildSaveParameters

        /// <summary>
        /// Builds the save parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override void BuildSaveExistingParameters(ref ArrayList parameters)
        {
            string errorRef = "";

            try
            {
                // Adds no parameters of its own; the base fills the update parameters in place
                // through the ref list.
                errorRef = "Calling base method for update";
                // call base method to build update parameters
                base.BuildSaveExistingParameters(ref parameters);
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
        }

        #endregion

        #region SetProgramCd

        /// <summary>
        /// Sets the program CD.
        /// </summary>
        public virtual void SetProgramCd()
        {
            string errorRef = "";

            try
            {

                errorRef = "Looping through segments";
                // Runs only while programCd is null, so a code assigned through the setter, found
                // on an earlier call, or set by the ProgramCd getter for an account without an ID
                // is never replaced. When no matching segment exists, both programCd and
                // accountNumber stay null, and the next call repeats the search.
                if (this.programCd == null)
                {
                    // Segment values are loaded on demand; the first PROGRAM or GIFTPORTALSEGMENT
                    // entry in collection order supplies both the program code and the account
                    // number.
                    if (!SegmentValues.Loaded)
                    {
                        LoadSegmentValues();
                    }

                    foreach (SegmentValue segmentValue in SegmentValues)
                    {
                        if (segmentValue.SegmentCode == "PROGRAM" || segmentValue.SegmentCode == "GIFTPORTALSEGMENT")
                        {
                            this.programCd = segmentValue.Code;
                            accountNumber = segmentValue.AccountNumber;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
        }

        protected void LoadSegmentValues()
        {
            // Filters the base segment values to this account's program segments and then loads
            // them. The filters are added to the existing collection each time this method runs.
            this.segmentValues.Filter.Add(SegmentValues.Filters.AccountID, accountId);
            this.segmentValues.Filter.Add(SegmentValues.Filters.ProgramOnly, true);
            this.SegmentValues.Load();
        }
        #endregion

        /// <summary>
        /// Gets the ProductSegmenValueID from the redemption vechile collection for the account redemption type.
        /// </summary>
        /// <returns></returns>
        public int GetProductSegmentValueID()
        {
            // Matches redemption vehicles whose type code contains the Account enum name,
            // comparing both sides in lower case, so a type code that merely includes that word
            // also matches. The first match in collection order wins, and 0 means there was none.
            var redempVehicle = from redVehicle in this.RedemptionVehicles.Cast<RedemptionVehicle>()
                                where redVehicle.TypeCode.ToLower().Contains(RedemptionVehicle.RedemptionVehicleTypes.Account.ToString().ToLower())
                                select redVehicle;  
            if(redempVehicle.Count() > 0)
                return redempVehicle.First().ProductSegmentValueID;

            return 0;
        }

        #region Private Methods

        /// <summary>
        /// Loads the redemption point bank account associations.
        /// </summary>
        private void LoadRedemptionPointBankAccountAssociations()
        {
            // Loads this account's redemption vehicles if needed, then pairs each vehicle with the
            // point bank account that has the same client product ID. A pairing is made only when
            // exactly one account matches. For example, vehicles for products 10 and 20 with
            // accounts for 10, 20 and 20 yield one association, for 10. New associations are
            // appended to the existing collection.
            string errorRef = string.Empty;

            try
            {
                // Load redemption vehicles if they aren't already loaded
                if (!redemptionVehicles.Loaded)
                {
                    redemptionVehicles.Filter.Add(RedemptionVehicles.Filters.AccountId, accountId);
                    redemptionVehicles.Load();

                    // A vehicle load error is copied into the message fields and returns before
                    // redemptionAssociationsLoaded is set, so the property getter retries on its
                    // next read.
                    if (redemptionVehicles.MessageNumber != 0)
                    {
                        messageNumber = 1000;
                        messageText = redemptionVehicles.MessageText;
                        messageCode = redemptionVehicles.MessageCode;
                        messageParams = redemptionVehicles.MessageParams;
                        return;
                    }
                }

                // Look for a pointbankaccount with a matching clientproductid for each redemption vehicle
                foreach (RedemptionVehicle redemptionVehicle in redemptionVehicles)
                {
                    errorRef = "Filtering PointBank accounts by ClientProductID";
                    PointBankAccounts pointBankAccounts = this.pointBankAccounts.GetPointBankAccountsByClientProductID(redemptionVehicle.ClientProductID);

                    if (pointBankAccounts.Count == 1)
                    {
                        RedemptionVehiclePointBankAccountAssociation redemptionVehiclePointBankAccountAssociation = Factory.CurrentFactory.CreateRedemptionVehiclePointBankAccountAssociation();
                        redemptionVehiclePointBankAccountAssociation.PointBankAccountID = pointBankAccounts[0].PointBankAccountID;
                        redemptionVehiclePointBankAccountAssociation.ABSAccountNumber = pointBankAccounts[0].AccountNumber;
                        redemptionVehiclePointBankAccountAssociation.RedemptionVehicleTypeCode = redemptionVehicle.TypeCode;
                        redemptionVehiclePointBankAccountAssociation.RedemptionVehicleID = redemptionVehicle.RedemptionVehicleID;
                        redemptionVehiclePointBankAccountAssociation.RedemptionVehicleDisplayName = redemptionVehicle.DisplayName;
                        redemptionVehiclePointBankAccountAssociation.PrimaryFl = pointBankAccounts[0].PrimaryFl;          
                        
                        redemptionVehiclePointBankAccountAssociations.Add(redemptionVehiclePointBankAccountAssociation);
                    }
                }

                redemptionAssociationsLoaded = true;
            }
            catch (System.Exception e)
            {
                throw new VaultException(e, string.Empty, errorRef, true, false);
            }
        }

        /// <summary>
        /// Loads the information of available LHQ redemption points from ABS.
        /// </summary>
        public void LoadRedemptionPoints()
        {
            // Finds the balance available for redemption through the account-type association.
            // availablePointsForRedemption is zeroed first, and stays 0 when there is no account
            // ID, the service is marked unavailable, or there is not exactly one account-type
            // association.
            string errorRef = string.Empty;
            Balance pointBalance = new Balance();
            AppConfig appConfig = Obvifen.MLM.Vault.Toolkit.AppConfig.GetInstance();
            availablePointsForRedemption = 0;

            try
            {
                if (this.accountId == 0)
                    return;

                if (PointServiceAvailability == PointServiceAvailabilityCode.Unavailable)
                    return;

                errorRef = "Loading LoyaltyHQ RedemptionVehicle-PointBankAccount associations for account";
                RedemptionVehiclePointBankAccountAssociations associations = this.RedemptionVehiclePointBankAccountAssociations.GetAssociationsByTypeCode(RedemptionVehicle.RedemptionVehicleTypes.Account.ToString());
                if (associations.Count == 1)
                {
                    // A primary association reuses availablePoints from the last LoadPoints call
                    // instead of querying the service again. LoadPoints must run first, or 0 is
                    // copied.
                    if (associations[0].PrimaryFl)
                    {
                        // No need to call point service because primary point bank account and LHQ redemption account are the same
                        availablePointsForRedemption = this.availablePoints;
                        redemptionPointsLoaded = true;
                        return;
                    }

                    errorRef = "Getting Source application ID from the program information table";
                    // As in LoadPoints, the source application depends on a resolved ProgramCd,
                    // and the session must hold the program URN.
                    string sourceApp = appConfig.GetProgramVariable("SourceApplication", ProgramCd);

                    errorRef = "Getting programUrn from the session";
                    string programUrn = System.Convert.ToString(HttpContext.Current.Session.Contents["CurrentProgramUrn"]);
                    if (String.IsNullOrEmpty(programUrn))
                    {
                        throw new Exception("Error getting ProgramUrn from session.");
                    }

                    errorRef = "Calling point bank service to load point balance for the LHQ redemption account";
                    pointBalance.AccountNumber = associations[0].ABSAccountNumber;
                    pointBalance.Load(programUrn, sourceApp);
                    // A balance that does not load marks the service unavailable without throwing.
                    // redemptionPointsLoaded then stays false and the amount stays 0.
                    if (pointBalance.IsLoaded)
                    {
                        availablePointsForRedemption = pointBalance.AvailableBalance;
                        redemptionPointsLoaded = true;
                        PointServiceAvailability = PointServiceAvailabilityCode.Available;
                    }
                    else
                    {
                        PointServiceAvailability = PointServiceAvailabilityCode.Unavailable;
                    }

                }
   
            }
            catch (Exception e)
            {
                // Any failure marks the service unavailable, so later point loads skip the service
                // until LoadPoints(true) is used.
                PointServiceAvailability = PointServiceAvailabilityCode.Unavailable;
                throw new VaultException(e, string.Empty, errorRef, true, false);
            }
                  

        }

        #endregion

        #region Activation Reset

        /// <summary>
        /// Resets the account's activation, deactivating the account.
        /// </summary>
        public virtual void ResetActivation()
        {
            // Clears the terms acceptance, resets the active date to MinValue and sets the
            // enrollment channel to User, then saves the account and writes an account history
            // entry. conn and trans start as null and are passed by reference to both saves, so
            // whatever the account save sets up is reused by the history save.
            string errorRef = "";
            SqlAccessor accessor = new SqlAccessor(ConnectionStringKey);
            SqlConnection conn = null;
            SqlTransaction trans = null;
            AccountHistory accountHistory = null;
            bool actHistCommitStatus = false;
            messageNumber = 0;
            messageText = "";
            messageCode = "";
            messageParams.Clear();

            try
            {
                errorRef = "Setting account properties";
                acceptTermsConditionsFl = false;
                activeDate = DateTime.MinValue;
                enrollmentChannelCD = "User";

                errorRef = "Saving the account";
                Save(ref conn, ref trans);

                // If the account save reports a message, the method returns with
                // actHistCommitStatus still false, and no history entry is written.
                if (messageNumber != 0)
                    return;

                errorRef = "Inserting account history record";
                // currentCustomer must already be set, for example by LoadCustomers. A null
                // current customer throws here, and the exception is wrapped with the flag still
                // false.
                accountHistory = Factory.CurrentFactory.CreateAccountHistory(logonUser,
                                                                             false,
                                                                             "Customer's account has been deactivated.",
                                                                             currentCustomer.CustomerId,
                                                                             accountId,
                                                                             "ResetActivation");
                accountHistory.SourceCode = sourceCode;
                accountHistory.Save(ref conn, ref trans);
                // A history save error is copied into the message fields with messageNumber 1000,
                // and the status stays false.
                if (accountHistory.MessageNumber != 0)
                {
                    actHistCommitStatus = false;
                    //move ahead and return
                    messageNumber = 1000;
                    messageText = accountHistory.MessageText;
                    messageCode = accountHistory.MessageCode;
                    messageParams = accountHistory.MessageParams;
                    return;
                }
                else
                {
                    messageNumber = 0;
                    actHistCommitStatus = true;
                }
            }
            catch (VaultException e)
            {
                actHistCommitStatus = false;
                // A VaultException is handled and rethrown as it is, not wrapped again; any other
                // exception is wrapped with the current errorRef.
                e.Handle(e, "");
                throw e;
            }
            catch (System.Exception e)
            {
                actHistCommitStatus = false;
                throw new VaultException(e, String.Empty, errorRef, true, false);
            }
            finally
            {
                if (trans != null)
                {
                    // The final flag passed to FinalizeTransaction is true only after both saves
                    // have succeeded. The transaction and connection are finalized only if one of
                    // the saves created them.
                    accessor.FinalizeTransaction(ref trans, actHistCommitStatus);
                }
                if (conn != null)
                {
                    accessor.FinalizeConnection(ref conn);
                }

                accessor = null;
                accountHistory = null;
            }
        }

        #endregion
        public string ClientInvoiceFilter
        {
            get
            {
                // Built once and cached; an empty string means not built yet. The method takes the
                // first custom attribute definition flagged as the client invoice filter for the
                // current customer's user name, looks up its value in CustomAttributesList, and
                // joins that value to accountNumber with a colon. For example, account 12345 with
                // value EAST gives 12345:EAST, and with no value the result is just 12345.
                if (clientInvoiceFilter == string.Empty)
                {
                    string customAttribute = string.Empty;
                    string attributeValue = string.Empty;
                    List<CustomAttribute> customAttributes = CustomAttributeHelper.GetCustomAttributeList(CurrentCustomer.UserName);

                    foreach (CustomAttribute customAttributeDO in customAttributes)
                    {
                        if (customAttributeDO.IsClientInvoiceFilter)
                        {
                            customAttribute = customAttributeDO.CustomAttributeName;
                            break;
                        }
                    }
                    if (CustomAttributesList.ContainsKey(customAttribute))
                    {
                        attributeValue = CustomAttributesList[customAttribute];
                    }
                    // When accountNumber is empty the cache stays empty, so the attribute lookup
                    // runs again on the next read.
                    if (accountNumber != string.Empty)
                    {
                        clientInvoiceFilter = accountNumber + (attributeValue != string.Empty ? ":" + attributeValue : string.Empty);
                    }
                }
                return clientInvoiceFilter;
            }
        }



        /// <summary>
        /// Update pointbank admin account with customer's email address and primary phone.
        /// </summary>
        /// <param name="requestId">requestId</param>
        public string UpdatePointBankDemographicInformation(StringBuilder validationMessages, string requestId)
        {
            // Sends the current customer's name, address, email, phone and enrollment status to
            // the point admin service for each point bank account, then saves a point bank account
            // record with the account number the service returns. Problems for each account are
            // appended to validationMessages, starting with the product name and a colon, and the
            // accumulated text is returned. Exceptions from the service call are not caught and
            // end the loop.
            string sourceProgram = string.Empty;
            string externalMerchantNumber = string.Empty;
            AccountHistory accountHistory = null;
            DemographicAccountInformation demographicAccountInfo = null;
            DemographicAccountInformation demographicAccountInfoResponse = null;
            int programSegmentID = 0;
            VaultException traceException = new VaultException(new Exception("UpdatePointBankDemographicInformation Method Started, requestid:" + requestId ?? string.Empty), LogonUser, "Start: UpdatePointBankDemographicInformation", true, false);
            // Takes the ID of the first PROGRAM segment, compared without regard to case; it stays
            // 0 when there is none.
            for (int i = 0; i < SegmentValues.Count; i++)
            {
                if (SegmentValues[i].SegmentCode.Equals("PROGRAM", StringComparison.CurrentCultureIgnoreCase))
                {
                    programSegmentID = SegmentValues[i].SegmentValueId;
                    break;
                }
            }
            if (PointBankAccounts.Count > 0)
            {
                demographicAccountInfo = new DemographicAccountInformation();
                AppConfig appConfig = Obvifen.MLM.Vault.Toolkit.AppConfig.GetInstance();
                // Reads the programCd field rather than the ProgramCd property, so no host-based
                // fallback applies. An empty source application throws a plain Exception rather
                // than a VaultException.
                externalMerchantNumber = appConfig.GetProgramVariable("SourceApplication", programCd);
                if (string.IsNullOrEmpty(externalMerchantNumber))
                {
                    throw new Exception("Error getting externalMerchantNumber from session.");
                }

                sourceProgram = System.Convert.ToString(HttpContext.Current.Session.Contents["CurrentProgramUrn"]);
                if (string.IsNullOrEmpty(sourceProgram))
                {
                    throw new Exception("Error getting ProgramUrn from session.");
                }

                // When a history entry exists, its ID is appended to each external reference
                // number: product 42 with history entry 987 gives 42-987, and with no history the
                // reference is just 42.
                accountHistory = GetAccountHistoryByAccountID(this.AccountId, requestId);

                // One request object is reused for every account; only the reference number and
                // account number change on each pass. CurrentCustomer and its Address must both be
                // set.
                demographicAccountInfo.EnrollmentStatusCode = Enrollment.EnrollmentStatusCode;
                demographicAccountInfo.FirstName = CurrentCustomer.FirstName;
                demographicAccountInfo.LastName = CurrentCustomer.LastName;
                demographicAccountInfo.MiddleInitial = currentCustomer.MI;
                demographicAccountInfo.Address1 = CurrentCustomer.Address.Address1;
                demographicAccountInfo.Address2 = CurrentCustomer.Address.Address2;
                demographicAccountInfo.City = CurrentCustomer.Address.City;
                demographicAccountInfo.StateProv = CurrentCustomer.Address.StateProv;
                demographicAccountInfo.PostalCode = CurrentCustomer.Address.PostalCode;
                demographicAccountInfo.EmailAddress = CurrentCustomer.Address.EmailAddress;
                demographicAccountInfo.PhoneNumber = CurrentCustomer.Address.PrimaryPhone;
                demographicAccountInfo.CountryCd = CurrentCustomer.Address.CountryCode;


                foreach (PointBankAccount pointBankAccount in PointBankAccounts)
                {
                    demographicAccountInfo.ExternalReferenceNumber = pointBankAccount.ClientProductID.ToString() + (accountHistory == null ? string.Empty : '-' + accountHistory.AccountHistoryId.ToString());

                    demographicAccountInfo.AccountNumber = pointBankAccount.AccountNumber;
                    // A new client is created and disposed for each account. The point service
                    // context is assigned inside an OperationContextScope over that client's
                    // channel, before ChangeAccount is called.
                    using (PointAdminServiceClient client = new PointAdminServiceClient())
                    {
                        using (new OperationContextScope(client.InnerChannel))
                        {
                            DomainObjects.PointServiceContext.Current = new DomainObjects.PointServiceContext(sourceProgram, externalMerchantNumber);
                            demographicAccountInfoResponse = client.ChangeAccount(demographicAccountInfo);
                        }
                    }
                    // A null response is recorded only as the product name and a colon, and no
                    // record is saved.
                    if (demographicAccountInfoResponse == null)
                    {
                        traceException = new VaultException(new Exception("UpdatePointBankDemographicInformation Method returned null from pointservice, requestid:" + requestId ?? string.Empty), LogonUser, "UpdatePointBankDemographicInformation:returned null from point service", true, false);
                        validationMessages.Append(pointBankAccount.ProductName).Append(":");
                    }
                    else
                    {
                        // The new record takes the returned account number, the client product ID,
                        // the current customer and LogonUser. A save exception is not rethrown; it
                        // appears only as text in validationMessages.
                        PointBankAccount pointBankAccountDO = new PointBankAccount();
                        pointBankAccountDO.AccountNumber = demographicAccountInfoResponse.AccountNumber;
                        pointBankAccountDO.ClientProductID = pointBankAccount.ClientProductID;
                        pointBankAccountDO.CustomerID = CurrentCustomer.CustomerId;
                        pointBankAccountDO.CreatedBy = LogonUser;
                        try
                        {
                            pointBankAccountDO.Save();
                        }
                        catch (Exception)
                        {
                            validationMessages.Append(pointBankAccount.ProductName).Append(":");
                            validationMessages.Append("Failed to save PointBankAccount details.").Append("</br>");
                        }
                    }
                }
            }
            traceException = new VaultException(new Exception("UpdatePointBankDemographicInformation Method End, requestid:" + requestId ?? string.Empty), LogonUser, "End: UpdatePointBankDemographicInformation", true, false);
            return validationMessages.ToString();
        }

        private AccountHistory GetAccountHistoryByAccountID(int accountID, string requestId)
        {
            AccountHistory accountHistory = null;
            // Loads the account's history entries with OnlyVerificationFl set to false, sorts them
            // by AccountHistoryID and returns the first. It returns null when the load reports a
            // message number or finds nothing; only thrown exceptions are wrapped.
            VaultException traceException = new VaultException(new Exception("GetAccountHistoryByAccountID Method Started, requestid:" + requestId ?? string.Empty), LogonUser, "Start: GetAccountHistoryByAccountID", true, false);
            try
            {
                AccountHistories accountHistories = (AccountHistories)Factory.CurrentFactory.CreateAccountHistories();
                accountHistories.Filter.Add(AccountHistories.Filters.AccountID, accountID);
                accountHistories.Filter.Add(AccountHistories.Filters.OnlyVerificationFl, false);
                accountHistories.Load();
                if (accountHistories.MessageNumber == 0)
                {
                    if (accountHistories.Count > 0)
                    {
                        accountHistories.AddSort(AccountHistories.SortOptions.AccountHistoryID);
                        accountHistories.Sort();
                        accountHistory = accountHistories[0];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, String.Empty, "GetAccountHistoryByAccountID", true, false);
            }
            traceException = new VaultException(new Exception("GetAccountHistoryByAccountID Method End, requestid:" + requestId ?? string.Empty), LogonUser, "End: GetAccountHistoryByAccountID", true, false);
            return accountHistory;
        }


        /// <summary>
        /// Remove current login user's login credentials.
        /// If current user is primary, need to reload primary customer.
        /// </summary>
        public void RemoveCurrentUserLoginCredentials()
        {
            // Removes the current customer's credentials, then reloads primaryCustomer only when
            // the current customer is the primary, so the primary object reflects the change. For
            // any other customer, the primary is not reloaded.
            CurrentCustomer.RemoveLoginCredentials();
            if (IsCurrentCustomerThePrimary)
            {
                primaryCustomer.Load();
            }
        }
        /// <summary>
        /// Inactivates all authorized users of the account
        /// </summary>
        public void DeactivateAuthorizedUsers()
        {
            // Uses a local collection filtered to the account's active authorized users, so the
            // Customers property is left untouched. Each match is inactivated one at a time, and a
            // load that reports a message does nothing.
            Customers customers = (Customers)Factory.CurrentFactory.CreateCustomers();
            customers.Filter.Add(Membership.Customers.Filters.ActiveAuthorizedOnlyPERACCOUNT, accountId);
            customers.Load();

            if (customers.MessageNumber == 0 && customers.Count > 0)
            {
                foreach (Customer customer in customers)
                {
                    customer.InactivateAuthorizedUser();
                }
            }
        }
        #region Static Fields

        public static string BUSINESSPROGRAMCODE = "BUSINESS";
        public static string CONSUMERPROGRAMCODE = "CONSUMER";

        #endregion

        #region members
           
        /// <summary>
        /// Set only by the Groups getter after a load that reports no message.
        /// </summary>
        private bool groupsLoaded;
        protected Obvifen.MLM.Vault.Core.Business.Membership.SegmentValues groups;
        private int pointTypeID;

        private decimal expiredDec31;
        private char[] recPointsFactor;
        private char[] sendPointsFactor;
        private char[] recPointsFactorMULTICUST;
        private char[] sendPointsFactorMULTICUST;
        private char[] reissuePointsFactor;
        private char[] reissuePointsFactorMULTICUST;


        /// <summary>
        /// Null means not resolved. SetProgramCd searches the segments only while this is null, and
        /// the ProgramCd getter overwrites it for accounts without a positive ID.
        /// </summary>
        private string programCd;


        /// <summary>
        /// Filled by LoadPoints, and copied into availablePointsForRedemption when the redemption
        /// association is the primary account.
        /// </summary>
        protected decimal availablePoints = 0;

        protected decimal availablePointsForRedemption = 0;

        private bool customersLoaded;
        private Customers customers;
        private bool hasMultipleCustomers;

        /// <summary>
        /// Default product code that LoadStatementCreditYTD sends to the procedure.
        /// </summary>
        private string statementCreditProductCD = "StmtCredit";
        private decimal statementCreditYTD;

        private bool redemptionPointsLoaded;

        /// <summary>
        /// Set once the associations are built; the RedemptionVehiclePointBankAccountAssociations
        /// getter checks it before building them.
        /// </summary>
        private bool redemptionAssociationsLoaded;
        protected Obvifen.MLM.Vault.Core.Business.Membership.RedemptionVehiclePointBankAccountAssociations redemptionVehiclePointBankAccountAssociations;

        private string accountNumber;
        #endregion



        /// <summary>
        /// Starts at the enum's default value. LoadPoints and LoadRedemptionPoints skip the service
        /// only when this equals Unavailable, and update it after each service attempt or failure.
        /// Outside those loads, only LoadPoints(bool) sets it.
        /// </summary>
        PointServiceAvailabilityCode pointServiceAvailability;
        public PointServiceAvailabilityCode PointServiceAvailability
        {
            get { return pointServiceAvailability; }
            private set { pointServiceAvailability = value; }
        }

        bool earnFl;
        bool redeemFl;

        /// <summary>
        /// Empty means ClientInvoiceFilter has not built a value yet, so it tries again on the next
        /// read.
        /// </summary>
        private string clientInvoiceFilter = string.Empty;
    }
}
