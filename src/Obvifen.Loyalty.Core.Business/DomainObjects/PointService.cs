/*
 * Declares the point bank's balance contract, its basic-HTTP WCF client and the data contracts for
 * a balance and its expiring points. Balance.Load opens a client and, inside an operation context
 * scope, adds a PointServiceContext header naming the program and source application. It then asks
 * for the balance of AccountNumber and copies the answer onto the same object. IsLoaded tells
 * callers whether that copy happened.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvifen.Loyalty.Core.Business.DomainObjects.PointService
{
    /// <summary>
    /// The point bank's point service.
    /// </summary>
    [ServiceContract(Namespace = PointServiceContext.Namespace)]
    public interface IPointService
    {
        [OperationContract]
        Balance GetBalance(string accountNumber);
    }

    /// <summary>
    /// WCF proxy of the point service; its endpoint comes from the host's configuration.
    /// </summary>
    public class PointServiceClient : ClientBase<IPointService>, IPointService
    {
        /// <summary>
        /// Like the admin client, this throws InvalidOperationException when the host configures no
        /// endpoint for the IPointService contract.
        /// </summary>
        public PointServiceClient()
            : base(new BasicHttpBinding(), ClientEndpoints.Address(typeof(IPointService)))
        {
        }

        public Balance GetBalance(string accountNumber)
        {
            return Channel.GetBalance(accountNumber);
        }
    }

    /// <summary>
    /// Points that expire on one date.
    /// </summary>
    [DataContract(Namespace = PointServiceContext.Namespace)]
    public class Points
    {
        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [DataMember]
        public decimal PointBalance { get; set; }
    }

    /// <summary>
    /// The point balance of a point bank account.
    /// </summary>
    [DataContract(Namespace = PointServiceContext.Namespace)]
    public class Balance
    {
        #region Properties

        /// <summary>
        /// Not a data member, so a Balance deserialized from the service reports IsLoaded false.
        /// Only Load sets it.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Not a data member: this is the input that Load sends, and it is never filled from the
        /// answer.
        /// </summary>
        public string AccountNumber { get; set; }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        [DataMember]
        public decimal EarnedPoints { get; set; }

        [DataMember]
        public decimal ExpiredPoints { get; set; }

        [DataMember]
        public decimal RedeemedPoints { get; set; }

        [DataMember]
        public decimal AvailableBalance { get; set; }

        [DataMember]
        public List<Points> AvailableBalanceDetail { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the balance from the point service for the calling program; IsLoaded only when the service answers.
        /// </summary>
        public void Load(string programUrn, string sourceApp)
        {
            // Cleared first, so that a failed, null or thrown call leaves IsLoaded false even when
            // an earlier Load succeeded.
            isLoaded = false;
            using (var client = new PointServiceClient())
            {
                try
                {
                    Balance answer;
                    // The scope makes OperationContext.Current refer to this client's channel.
                    // Without it, setting PointServiceContext.Current would have no outgoing
                    // headers to add to.
                    using (new OperationContextScope(client.InnerChannel))
                    {
                        // programUrn travels as SourceProgram and sourceApp as
                        // ExternalMerchantNumber.
                        PointServiceContext.Current = new PointServiceContext(programUrn, sourceApp);
                        answer = client.GetBalance(AccountNumber);
                    }
                    // A null answer keeps the previous point values and leaves IsLoaded false.
                    if (answer == null)
                        return;
                    EarnedPoints = answer.EarnedPoints;
                    ExpiredPoints = answer.ExpiredPoints;
                    RedeemedPoints = answer.RedeemedPoints;
                    AvailableBalance = answer.AvailableBalance;
                    // The answer's list is taken as is, so this Balance shares the detail list
                    // with the deserialized answer.
                    AvailableBalanceDetail = answer.AvailableBalanceDetail;
                    isLoaded = true;
                }
                catch (CommunicationException)
                {
                    // Aborting discards the failed channel, so the using block's Dispose does not
                    // attempt a normal close. The error is swallowed and IsLoaded stays false; any
                    // other exception type reaches the caller.
                    client.Abort();
                }
                catch (TimeoutException)
                {
                    client.Abort();
                }
            }
        }

        #endregion
    }
}
