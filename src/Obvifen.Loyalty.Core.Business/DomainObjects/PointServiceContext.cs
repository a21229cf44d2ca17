using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Obvifen.Loyalty.Core.Business.DomainObjects
{
    /// <summary>
    /// The calling program of a point bank call, carried in a message header.
    /// </summary>
    [DataContract(Namespace = Namespace)]
    public class PointServiceContext
    {
        #region Constants

        public const string Name = "PointServiceContext";
        public const string Namespace = "urn:obvifen:loyalty:pointbank";

        #endregion

        #region Properties

        private string sourceProgram;
        private string externalMerchantNumber;

        public PointServiceContext(string sourceProgram, string externalMerchantNumber)
        {
            this.sourceProgram = sourceProgram;
            this.externalMerchantNumber = externalMerchantNumber;
        }

        [DataMember]
        public string SourceProgram
        {
            get { return sourceProgram; }
            private set { sourceProgram = value; }
        }

        [DataMember]
        public string ExternalMerchantNumber
        {
            get { return externalMerchantNumber; }
            private set { externalMerchantNumber = value; }
        }

        /// <summary>
        /// Puts the context on the outgoing call of the current operation context scope.
        /// </summary>
        public static PointServiceContext Current
        {
            set
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(Name, Namespace, value));
            }
        }

        #endregion
    }
}
