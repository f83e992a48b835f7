namespace DraroVia.Common.Data.Model.Platform
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a REST error that is returned when an API request failed.
    /// </summary>
    [DataContract]
    public class ErrorModel : ModelBase
    {
        /// <summary>
        /// Gets or sets the error code. Also known as X-Error, the error code can be found in the header of an error response.
        /// </summary>
        [Required]
        [DataMember(Name = "errorCode")]
        public ErrorCodeEnum ErrorCode { get; set; }

        /// <summary>
        /// Json.NET writes and reads the EnumMember values, not the member names or numbers.
        /// Renaming a member leaves the JSON unchanged, but changing a Value does not.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ErrorCodeEnum
        {
            [EnumMember(Value = "AccessDenied")]
            AccessDeniedEnum = 1,

            [EnumMember(Value = "ExpiredToken")]
            ExpiredTokenEnum = 2,

            [EnumMember(Value = "InvalidToken")]
            InvalidTokenEnum = 3,

            [EnumMember(Value = "InvalidURI")]
            InvalidURIEnum = 4,

            [EnumMember(Value = "MethodNotAllowed")]
            MethodNotAllowedEnum = 5,

            [EnumMember(Value = "NotFound")]
            NotFoundEnum = 6,

            [EnumMember(Value = "NotImplemented")]
            NotImplementedEnum = 7,

            [EnumMember(Value = "ServiceUnavailable")]
            ServiceUnavailableEnum = 8,

            [EnumMember(Value = "UnexpectedContent")]
            UnexpectedContentEnum = 9,

            [EnumMember(Value = "UnknownError")]
            UnknownErrorEnum = 10,

            [EnumMember(Value = "GeneralError")]
            GeneralErrorEnum = 11,

            /// <summary>
            /// The numbers run 1 to 21 without gaps, then 103. Any new member needs an EnumMember
            /// value for ErrorCodeToString to find.
            /// </summary>
            [EnumMember(Value = "ModelGone")] MODEL_GONE = 12,
            [EnumMember(Value = "BadFormat")] BAD_FORMAT = 13,
            [EnumMember(Value = "Unauthorized")] UNAUTHORIZED = 14,
            [EnumMember(Value = "ForbiddenAccess")] FORBIDDEN_ACCESS = 15,
            [EnumMember(Value = "OverLimit")] OVERLIMIT = 16,
            [EnumMember(Value = "AddressNotFound")] ADDRESS_NOT_FOUND = 17,
            [EnumMember(Value = "ResourceNotFound")] NOT_FOUND = 18,
            [EnumMember(Value = "InternalError")] INTERNAL_ERROR = 19,
            [EnumMember(Value = "DataError")] DATA_ERROR = 20,
            [EnumMember(Value = "NotImplementedService")] NOT_IMLEMENTED_SERVICE = 21,
            [EnumMember(Value = "InvalidParams")] CODE_103_Invalid_params = 103
        }

        /// <summary>
        /// Gets or sets the message. This is message in addition to the X-Error. It is a human-readable message that describes the failure.
        /// </summary>
        [Required]
        [DataMember(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the resource id. In case when referring to particular resource failed this value can be presented
        /// </summary>
        [DataMember(Name = "resourceId")]
        public string ResourceId { get; set; }


        /// <summary>
        /// Reads the EnumMember value by reflection, and null gives an empty string. A number with
        /// no named member makes GetField return null, so this throws.
        /// </summary>
        public static string ErrorCodeToString(ErrorCodeEnum? code)
        {
            if (code != null)
            {
                System.Type type = typeof(ErrorCodeEnum);
                // ToString of a defined member gives its name, which is also the field name looked
                // up here.
                EnumMemberAttribute[] attrs = (EnumMemberAttribute[])type.GetField(code.ToString()).GetCustomAttributes(typeof(EnumMemberAttribute), true);
                return attrs.First().Value;
            }
            else
            {
                return string.Empty;
            }
        
        }

    }
}
