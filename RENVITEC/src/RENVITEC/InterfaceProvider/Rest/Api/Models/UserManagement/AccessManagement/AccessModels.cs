/*
 * Declares the member-less types IPartnerNodeClient uses to edit user access and list roles.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;

[DataContract] public class UserAccessEditContext { }
[DataContract] public class AccessRole { }
