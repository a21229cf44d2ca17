/*
 * Runs the Loyalty library outside a web server. It installs the Loyalty Factory as the Vault
 * factory, gives System.Web the application paths it needs, and makes current an HttpContext whose
 * in-process session holds the current program URN. It then loads a gift code and an account
 * through that factory and prints them. All of this context setup happens before the first library
 * call, and the account goes into the session only after its customers and points have been
 * loaded.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Obvifen.Loyalty.Core.Business.Membership;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

/// <summary>
/// Does a web host's part: makes the Loyalty Factory current, builds the request with a session, then uses the library.
/// </summary>
static class Program
{
    static void Main()
    {
        // Set before anything asks VB.Factory.CurrentFactory for objects; the casts to the Loyalty
        // GiftCode and Account types below rely on this factory being the one installed.
        VB.Factory.CurrentFactory = new Factory();
        // the application paths that ASP.NET gives a site, without which System.Web cannot read configuration
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        var context = new HttpContext(new HttpRequest("", "http://loyalty.example.com/default.aspx", ""), new HttpResponse(TextWriter.Null));
        // Attaches a 20-minute, cookie-based, in-process session to the context, so that
        // context.Session is usable once the context is made current.
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
        context.Session["CurrentProgramUrn"] = "urn:obvifen:program:acme";

        // Load returns an int, which is printed as the access history id.
        var giftCode = (GiftCode)VB.Factory.CurrentFactory.CreateGiftCode();
        int accessHistoryId = giftCode.Load("GIFT-ACME-1", "Doe", "62701", "EXAMPLE");
        Console.WriteLine($"Gift code {giftCode.Code}: {giftCode.MessageText} (access history {accessHistoryId})");

        var account = (Account)VB.Factory.CurrentFactory.CreateAccount();
        // Loads the account by its number first, then its customers and its points, which the
        // lines below print.
        account.Load("100200300");
        account.LoadCustomers();
        account.LoadPoints();
        context.Session["Account"] = account;

        Console.WriteLine($"Account {account.AccountId}: program {account.ProgramCd}, account number {account.AccountNumber}");
        foreach (Customer customer in account.Customers)
            Console.WriteLine($"  customer {customer.CustomerId}: {customer.FirstName} {customer.LastName}, {customer.Address.City} {customer.Address.PostalCode}");
        Console.WriteLine($"Points ({account.PointServiceAvailability}): earned {account.EarnedPoints}, expired {account.ExpiredPoints}, " +
            $"redeemed {account.RedeemedPoints}, available {account.AvailablePoints}");
        foreach (VB.ExpiredPoints points in account.ExpiredPointsDetail)
            Console.WriteLine($"  {points.PointBalance} expiring {points.ExpirationDate:yyyy-MM-dd}");
    }
}
