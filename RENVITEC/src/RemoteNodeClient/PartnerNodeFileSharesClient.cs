/*
 * Reaches a partner node's file-share API through IRemoteHostClient with synchronous GET, POST,
 * PUT and DELETE calls. Reads use a 7 s request timeout and changes use 60 s. SMB and NFS shares
 * have separate get, create and update routes, while deletion goes to the shared base route with a
 * parameter body. List reads turn a null reply or a null collection into an empty sequence.
 * Single-item reads and writes return whatever the host client deserializes. Reservations are
 * created and deleted as objects, but the reservation checks return only the HTTP status of a raw
 * GET and do not parse a body. The node id is passed as a query-string parameter on every read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RENVITEC.InterfaceProvider.Rest.Api.Models;
using RENVITEC.InterfaceProvider.Rest.Api.Models.FileServices;

namespace RemoteNodeClient
{
    /// <summary>
    /// File shares (SMB/NFS) of a partner node, through its REST API under /api/v1/fileShares.
    /// </summary>
    public class PartnerNodeFileSharesClient : IPartnerNodeFileSharesClient
    {
        /// <summary>
        /// Every route in this class starts with this prefix.
        /// </summary>
        private const string _fileSharesRoute = "/api/v1/fileShares";
        /// <summary>
        /// For reads: 1000 × 7 = 7000 ms.
        /// </summary>
        private const int _fastOperationRequestTimeoutMs = 1000 * 7;   // 7 seconds
        /// <summary>
        /// For creates, updates and deletes: 1000 × 60 = 60000 ms.
        /// </summary>
        private const int _slowOperationRequestTimeoutMs = 1000 * 60;  // one minute

        private IRemoteHostClient _remoteHostClient;

        public PartnerNodeFileSharesClient(IRemoteHostClient remoteHostClient, IRemoteTaskTracker taskTracker)
        {
            _remoteHostClient = remoteHostClient;
        }

        /// <summary>
        /// "?.Collection ?? Enumerable.Empty" gives an empty sequence both when the reply is null
        /// and when its collection is null.
        /// </summary>
        public IEnumerable<UserInfoSMB> GetAvailableUsersSMB(string nodeId) =>
            _remoteHostClient.ExecuteGetCommand<CollectionContainer<UserInfoSMB>>($"{_fileSharesRoute}/smb/users?nodeId={nodeId}", _fastOperationRequestTimeoutMs)?.Collection ?? Enumerable.Empty<UserInfoSMB>();

        /// <summary>
        /// Unlike the list reads, this has no null fallback. Callers get the client's result as is.
        /// </summary>
        public FileShareDefaults GetFileSharesDefaults(string nodeId) =>
            _remoteHostClient.ExecuteGetCommand<FileShareDefaults>($"{_fileSharesRoute}/defaults?nodeId={nodeId}", _fastOperationRequestTimeoutMs);

        public IEnumerable<FileShareInfo> GetFileShares(string nodeId) =>
            _remoteHostClient.ExecuteGetCommand<CollectionContainer<FileShareInfo>>($"{_fileSharesRoute}?nodeId={nodeId}", _fastOperationRequestTimeoutMs)?.Collection ?? Enumerable.Empty<FileShareInfo>();

        public FileShareInfoSMB GetFileShareSMB(string nodeId, string shareId) =>
            _remoteHostClient.ExecuteGetCommand<FileShareInfoSMB>($"{_fileSharesRoute}/smb/{shareId}?nodeId={nodeId}", _fastOperationRequestTimeoutMs);

        public FileShareInfoNFS GetFileShareNFS(string nodeId, string shareId) =>
            _remoteHostClient.ExecuteGetCommand<FileShareInfoNFS>($"{_fileSharesRoute}/nfs/{shareId}?nodeId={nodeId}", _fastOperationRequestTimeoutMs);

        /// <summary>
        /// SMB create and update share the "/smb" route and differ only by verb, POST here and PUT
        /// in UpdateFileShareSMB.
        /// </summary>
        public FileShareInfoSMB CreateFileShareSMB(FileShareCreateParamsSMB pars) =>
            _remoteHostClient.ExecutePostCommand<FileShareInfoSMB>($"{_fileSharesRoute}/smb", pars, _slowOperationRequestTimeoutMs);

        /// <summary>
        /// Same POST/PUT pairing as SMB, on the "/nfs" route.
        /// </summary>
        public FileShareInfoNFS CreateFileShareNFS(FileShareCreateParamsNFS pars) =>
            _remoteHostClient.ExecutePostCommand<FileShareInfoNFS>($"{_fileSharesRoute}/nfs", pars, _slowOperationRequestTimeoutMs);

        public FileShareInfoSMB UpdateFileShareSMB(FileShareUpdateParamsSMB pars) =>
            _remoteHostClient.ExecutePutCommand<FileShareInfoSMB>($"{_fileSharesRoute}/smb", pars, _slowOperationRequestTimeoutMs);

        public FileShareInfoNFS UpdateFileShareNFS(FileShareUpdateParamsNFS pars) =>
            _remoteHostClient.ExecutePutCommand<FileShareInfoNFS>($"{_fileSharesRoute}/nfs", pars, _slowOperationRequestTimeoutMs);

        /// <summary>
        /// DELETE on the base route, with the share identified in the parameter body.
        /// </summary>
        public CodeResult RemoveFileShare(FileShareDeleteParams pars) =>
            _remoteHostClient.ExecuteDeleteCommand<CodeResult>(_fileSharesRoute, pars, _slowOperationRequestTimeoutMs);

        /// <summary>
        /// POST to "/reservations" with the slow timeout, returning the reservation details.
        /// </summary>
        public FileShareReservationInfo ReservateFileShare(FileShareReservationParams pars) =>
            _remoteHostClient.ExecutePostCommand<FileShareReservationInfo>($"{_fileSharesRoute}/reservations", pars, _slowOperationRequestTimeoutMs);

        /// <summary>
        /// OK when the node holds SMB share reservations, NoContent when it holds none.
        /// </summary>
        public HttpStatusCode HasFileShareReservationsSMB(string nodeId) =>
            _remoteHostClient.ExecuteGetCommandRaw($"{_fileSharesRoute}/reservations/smb?nodeId={nodeId}", _fastOperationRequestTimeoutMs).StatusCode;

        /// <summary>
        /// OK when the node holds NFS share reservations, NoContent when it holds none.
        /// </summary>
        public HttpStatusCode HasFileShareReservationsNFS(string nodeId) =>
            _remoteHostClient.ExecuteGetCommandRaw($"{_fileSharesRoute}/reservations/nfs?nodeId={nodeId}", _fastOperationRequestTimeoutMs).StatusCode;

        /// <summary>
        /// DELETE on "/reservations" with the reservation given in the body.
        /// </summary>
        public CodeResult RemoveFileShareReservation(FileShareReservationDeleteParams pars) =>
            _remoteHostClient.ExecuteDeleteCommand<CodeResult>($"{_fileSharesRoute}/reservations", pars, _slowOperationRequestTimeoutMs);
    }
}
