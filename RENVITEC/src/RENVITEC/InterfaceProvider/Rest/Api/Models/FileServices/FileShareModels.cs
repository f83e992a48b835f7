/*
 * Empty data contracts for file-share handling over SMB and NFS: user info, defaults, share info,
 * parameters for creating, updating and deleting shares, and reservation requests and results.
 * None of these types declares a member, so each one serializes as an empty object.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.FileServices
{
    [DataContract] public class UserInfoSMB { }
    [DataContract] public class FileShareDefaults { }
    [DataContract] public class FileShareInfo { }
    [DataContract] public class FileShareInfoSMB { }
    [DataContract] public class FileShareInfoNFS { }
    [DataContract] public class FileShareCreateParamsSMB { }
    [DataContract] public class FileShareCreateParamsNFS { }
    [DataContract] public class FileShareUpdateParamsSMB { }
    [DataContract] public class FileShareUpdateParamsNFS { }
    [DataContract] public class FileShareDeleteParams { }
    [DataContract] public class FileShareReservationParams { }
    [DataContract] public class FileShareReservationInfo { }
    [DataContract] public class FileShareReservationDeleteParams { }
}
