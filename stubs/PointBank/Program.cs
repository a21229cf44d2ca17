// Stand-in for the point bank services: hosts the point service and the point admin service on BasicHttpBinding at
// 127.0.0.1, keeping the ledger in the MariaDB database PointBank. Usage: PointBank <port> [MariaDB connection string].
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using MySqlConnector;
using Obvifen.Loyalty.Core.Business.DomainObjects;
using Obvifen.Loyalty.Core.Business.DomainObjects.PointAdminService;
using Obvifen.Loyalty.Core.Business.DomainObjects.PointService;

static class Program
{
    internal static string Ledger = "Server=127.0.0.1;Port=3306;User ID=loyalty;Password=loyalty;Database=PointBank;SslMode=None";

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "8733";
        if (args.Length > 1)
            Ledger = args[1];
        var points = new ServiceHost(typeof(PointService), new Uri($"http://127.0.0.1:{port}/PointService"));
        points.AddServiceEndpoint(typeof(IPointService), new BasicHttpBinding(), "");
        var admin = new ServiceHost(typeof(PointAdminService), new Uri($"http://127.0.0.1:{port}/PointAdminService"));
        admin.AddServiceEndpoint(typeof(IPointAdminService), new BasicHttpBinding(), "");
        points.Open();
        admin.Open();
        Console.WriteLine($"Point bank stand-in listening on 127.0.0.1:{port}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>The calling program's context; a call without one is refused.</summary>
    internal static PointServiceContext Context()
    {
        var headers = OperationContext.Current.IncomingMessageHeaders;
        int index = headers.FindHeader(PointServiceContext.Name, PointServiceContext.Namespace);
        if (index < 0)
            throw new FaultException("The call carries no PointServiceContext.");
        return headers.GetHeader<PointServiceContext>(index);
    }

    internal static MySqlCommand Command(MySqlConnection db, string sql, string accountNumber)
    {
        var command = new MySqlCommand(sql, db);
        command.Parameters.AddWithValue("@AccountNumber", accountNumber);
        return command;
    }
}

class PointService : IPointService
{
    /// <summary>Earned, expired, redeemed and available points, and the available points by expiration date.</summary>
    public Balance GetBalance(string accountNumber)
    {
        Program.Context();
        using (var db = new MySqlConnection(Program.Ledger))
        {
            db.Open();
            var balance = new Balance { AvailableBalanceDetail = new List<Points>() };
            using (var reader = Program.Command(db, "SELECT SUM(IF(e.EntryType = 'EARNED', e.Points, 0)), " +
                "-SUM(IF(e.EntryType = 'EXPIRED', e.Points, 0)), -SUM(IF(e.EntryType = 'REDEEMED', e.Points, 0)), SUM(e.Points) " +
                "FROM LedgerAccount a LEFT JOIN PointEntry e ON e.AccountNumber = a.AccountNumber " +
                "WHERE a.AccountNumber = @AccountNumber GROUP BY a.AccountNumber", accountNumber).ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                balance.EarnedPoints = reader.IsDBNull(0) ? 0 : reader.GetDecimal(0);
                balance.ExpiredPoints = reader.IsDBNull(1) ? 0 : reader.GetDecimal(1);
                balance.RedeemedPoints = reader.IsDBNull(2) ? 0 : reader.GetDecimal(2);
                balance.AvailableBalance = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3);
            }
            using (var reader = Program.Command(db, "SELECT e.ExpirationDate, SUM(e.Points) FROM PointEntry e " +
                "WHERE e.AccountNumber = @AccountNumber AND e.ExpirationDate >= CURDATE() " +
                "GROUP BY e.ExpirationDate HAVING SUM(e.Points) > 0 ORDER BY e.ExpirationDate", accountNumber).ExecuteReader())
                while (reader.Read())
                    balance.AvailableBalanceDetail.Add(new Points { ExpirationDate = reader.GetDateTime(0), PointBalance = reader.GetDecimal(1) });
            return balance;
        }
    }
}

class PointAdminService : IPointAdminService
{
    /// <summary>Stores the sent demographics on the account; nothing for an unknown account number.</summary>
    public DemographicAccountInformation ChangeAccount(DemographicAccountInformation info)
    {
        Program.Context();
        using (var db = new MySqlConnection(Program.Ledger))
        {
            db.Open();
            var command = Program.Command(db, "UPDATE LedgerAccount SET EnrollmentStatusCode = @EnrollmentStatusCode, " +
                "FirstName = @FirstName, LastName = @LastName, MiddleInitial = @MiddleInitial, Address1 = @Address1, " +
                "Address2 = @Address2, City = @City, StateProv = @StateProv, PostalCode = @PostalCode, CountryCd = @CountryCd, " +
                "EmailAddress = @EmailAddress, PhoneNumber = @PhoneNumber, ExternalReferenceNumber = @ExternalReferenceNumber " +
                "WHERE AccountNumber = @AccountNumber", info.AccountNumber);
            foreach (var property in typeof(DemographicAccountInformation).GetProperties())
                if (property.Name != "AccountNumber")
                    command.Parameters.AddWithValue("@" + property.Name, property.GetValue(info));
            return command.ExecuteNonQuery() == 0 ? null : info;
        }
    }
}
