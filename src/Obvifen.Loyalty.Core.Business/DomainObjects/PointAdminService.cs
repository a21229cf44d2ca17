/*
 * Declares the point bank's admin contract, with one operation that sends an account holder's
 * demographics and gets them back. It also declares the WCF client that calls it over a basic HTTP
 * binding, and the data contract that is serialized in PointServiceContext.Namespace.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvifen.Loyalty.Core.Business.DomainObjects.PointAdminService
{
    /// <summary>
    /// The point bank's point admin service.
    /// </summary>
    [ServiceContract(Namespace = PointServiceContext.Namespace)]
    public interface IPointAdminService
    {
        [OperationContract]
        DemographicAccountInformation ChangeAccount(DemographicAccountInformation accountInformation);
    }

    /// <summary>
    /// WCF proxy of the point admin service; its endpoint comes from the host's configuration.
    /// </summary>
    public class PointAdminServiceClient : ClientBase<IPointAdminService>, IPointAdminService
    {
        /// <summary>
        /// The address is looked up by the contract's full name among the host's configured client
        /// endpoints. When no endpoint names IPointAdminService, ClientEndpoints.Address throws
        /// InvalidOperationException, so constructing the client fails.
        /// </summary>
        public PointAdminServiceClient()
            : base(new BasicHttpBinding(), ClientEndpoints.Address(typeof(IPointAdminService)))
        {
        }

        public DemographicAccountInformation ChangeAccount(DemographicAccountInformation accountInformation)
        {
            // Forwards the call to the channel that ClientBase builds for the binding and address
            // given to the constructor.
            return Channel.ChangeAccount(accountInformation);
        }
    }

    /// <summary>
    /// The account holder's demographics kept by the point bank.
    /// </summary>
    [DataContract(Namespace = PointServiceContext.Namespace)]
    public class DemographicAccountInformation
    {
        /// <summary>
        /// Each member is serialized under its property name; all fields are plain strings, with no
        /// checks on format or length.
        /// </summary>
        [DataMember] public string AccountNumber { get; set; }
        [DataMember] public string ExternalReferenceNumber { get; set; }
        [DataMember] public string EnrollmentStatusCode { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string MiddleInitial { get; set; }
        [DataMember] public string Address1 { get; set; }
        [DataMember] public string Address2 { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string StateProv { get; set; }
        [DataMember] public string PostalCode { get; set; }
        [DataMember] public string EmailAddress { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string CountryCd { get; set; }
    }
}
