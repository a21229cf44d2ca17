using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Xunit;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;
using Obvifen.Loyalty.Core.Business.Membership;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Loyalty.Tests
{
    /// <summary>
    /// Joins the library as a web host does: the Loyalty Factory current, and a request with a session.
    /// </summary>
    public abstract class Host
    {
        protected const string ProgramUrn = "urn:obvifen:program:acme";

        protected Host()
        {
            // xUnit builds a new test class instance for each test, so every test starts on
            // localhost even when an earlier one called UseHost with another host.
            UseHost("localhost");
        }

        protected static void UseHost(string host)
        {
            // A new Loyalty Factory on every call, so the VB factory always hands out the Loyalty
            // subclasses that the tests cast to.
            VB.Factory.CurrentFactory = new Factory();
            // the application paths that ASP.NET gives a site, without which System.Web cannot read configuration
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The request host comes from this URL, and the tests expect an account's program code
            // to follow it.
            var context = new HttpContext(new HttpRequest("", "http://" + host + "/default.aspx", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies,
                SessionStateMode.InProc, false));
            HttpContext.Current = context;
            // Set only after HttpContext.Current is assigned, because the session is reached
            // through it.
            HttpContext.Current.Session["CurrentProgramUrn"] = ProgramUrn;
        }

        protected static Account LoadAccount(int accountId)
        {
            var account = (Account)VB.Factory.CurrentFactory.CreateAccount(accountId);
            account.Load();
            // Code that reads the account from the session sees the account loaded last, so tests
            // call this first.
            HttpContext.Current.Session["Account"] = account;
            return account;
        }
    }
}
