/*
 * Declares the member-less data-contract types IPartnerNodeClient passes to list, create, edit and
 * remove users, including privileged users, and to change a user's ssh settings.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement
{
    [DataContract] public class UserAccessData { }
    [DataContract] public class UserCreationContext { }
    [DataContract] public class PrivilegedUserCreationContext { }
    [DataContract] public class UserEditContext { }
    [DataContract] public class PrivilegedUserEditContext { }
    [DataContract] public class UserNodeIdentity { }
    [DataContract] public class SetUserSshParams { }
}
