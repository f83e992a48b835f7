/*
 * Declares the calls that check, prepare and roll back a node's network configuration for Ha use.
 * Prepare returns a NetworkValidationPreparingResult. Rollback takes Transaction records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network.HA;

namespace RemoteNodeClient
{
    public interface IHaNetworkValidator
    {
        Task<IEnumerable<NetworkValidationResult>> ValidateLocalNetworkAsync(string nodeId, HaNetworksValidationConfig networksConfig);
        /// <summary>
        /// The timeout is optional. Null leaves the wait to the implementation.
        /// </summary>
        Task<NetworkValidationPreparingResult> PrepareLocalNetworkAsync(string nodeId, HaNetworksConfig networksConfig, TimeSpan? timeout = null);
        Task RollbackLocalNetworkAsync(string nodeId, IEnumerable<Transaction> transactions, TimeSpan? timeout = null);
    }
}
