/*
 * Declares the synchronous operations for managing SMB and NFS file shares on a partner node,
 * addressed either by a node id string or by a parameter object. Listing shares and reading
 * defaults are protocol-neutral, while single-share reads, creation and updates are split by
 * protocol.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using RENVITEC.InterfaceProvider.Rest.Api.Models;
using RENVITEC.InterfaceProvider.Rest.Api.Models.FileServices;

namespace RemoteNodeClient
{
    public interface IPartnerNodeFileSharesClient
    {
        IEnumerable<UserInfoSMB> GetAvailableUsersSMB(string nodeId);
        FileShareDefaults GetFileSharesDefaults(string nodeId);
        IEnumerable<FileShareInfo> GetFileShares(string nodeId);
        FileShareInfoSMB GetFileShareSMB(string nodeId, string shareId);
        FileShareInfoNFS GetFileShareNFS(string nodeId, string shareId);
        FileShareInfoSMB CreateFileShareSMB(FileShareCreateParamsSMB pars);
        FileShareInfoNFS CreateFileShareNFS(FileShareCreateParamsNFS pars);
        FileShareInfoSMB UpdateFileShareSMB(FileShareUpdateParamsSMB pars);
        FileShareInfoNFS UpdateFileShareNFS(FileShareUpdateParamsNFS pars);
        CodeResult RemoveFileShare(FileShareDeleteParams pars);
        FileShareReservationInfo ReservateFileShare(FileShareReservationParams pars);
        /// <summary>
        /// Returns the HTTP status rather than a bool, so callers must decide which status means
        /// reservations exist.
        /// </summary>
        HttpStatusCode HasFileShareReservationsSMB(string nodeId);
        HttpStatusCode HasFileShareReservationsNFS(string nodeId);
        CodeResult RemoveFileShareReservation(FileShareReservationDeleteParams pars);
    }
}
