using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Obvifen.Loyalty.Core.Business.DomainObjects
{
    /// <summary>
    /// The client endpoints of the host's system.serviceModel configuration, read from the host's configuration file:
    /// under Mono, System.Web's configuration system cannot read them while a request is current outside a real ASP.NET host.
    /// </summary>
    internal static class ClientEndpoints
    {
        private static readonly ClientSection clientSection = (ClientSection)ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
            ConfigurationUserLevel.None).GetSection("system.serviceModel/client");

        /// <summary>
        /// Gets the address of the host's client endpoint for the contract.
        /// </summary>
        internal static EndpointAddress Address(Type contract)
        {
            foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
            {
                if (endpoint.Contract == contract.FullName)
                    return new EndpointAddress(endpoint.Address);
            }
            throw new InvalidOperationException("No client endpoint is configured for " + contract.FullName);
        }
    }
}
