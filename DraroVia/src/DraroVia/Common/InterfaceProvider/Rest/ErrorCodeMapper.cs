/*
 * Maps HTTP status codes to platform error models. One table gives a readable description for each
 * code and the other gives the ErrorCodeEnum values belonging to it. ToDefaultError combines both
 * into an ErrorModel, and ToDefaultErrorJson serializes that result. Both tables hold the same
 * seven codes: 400, 401, 403, 404, 500, 501 and 503.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using DraroVia.Common.Data.Model.Platform;
using DraroVia.Utils.Serialization;
using static DraroVia.Common.Data.Model.Platform.ErrorModel;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public class ErrorCodeMapper
    {

        /// <summary>
        /// Supplies the fallback message when ToDefaultError receives no message of its own.
        /// </summary>
        public static Dictionary<int, string> StatusCodeDescriptions = new Dictionary<int, string>
        {
            {
                StatusCodes.Status400BadRequest,
                "Bad Request. The request body is malformed, incomplete or otherwise invalid"
            },
            {
                StatusCodes.Status401Unauthorized,
                "Unauthorized. The authorization header has been expected but not found (or found but is expired)."
            },
            {
                StatusCodes.Status403Forbidden,
                "Forbidden. The user sending a request does not have adequate privileges to access one or more objects specified in the request."
            },
            {
                StatusCodes.Status404NotFound,
                "Not Found. One or more resources specified in the request could not be found in the specified resource collection."
            },
            {
                StatusCodes.Status500InternalServerError,
                "Internal Server Error. The request has been received but could not be completed because of an internal error at the server side."
            },
            {
                StatusCodes.Status501NotImplemented,
                "Not Implemented. The server does not support the functionality required to fulfill the request."
            },
            {
                StatusCodes.Status503ServiceUnavailable,
 
                "Service Unavailable. The server cannot handle the request (because it is overloaded or down for maintenance)."

            }
        };

        /// <summary>
        /// ToDefaultError picks only the first value in each list, and the rest are not read here.
        /// DATA_ERROR appears under both 500 and 503, so an error code does not point back to a
        /// single status.
        /// </summary>
        public static Dictionary<int, IEnumerable<ErrorCodeEnum>> ErrorStatusCodes = new Dictionary<int, IEnumerable<ErrorCodeEnum>>
        {

            {
                StatusCodes.Status400BadRequest,
                new[]
                {
                    ErrorCodeEnum.MODEL_GONE,
                    ErrorCodeEnum.BAD_FORMAT
                }
            },
            {
                StatusCodes.Status401Unauthorized,
                new[] {ErrorCodeEnum.UNAUTHORIZED}
            },
            {
                StatusCodes.Status403Forbidden,
                new[] {ErrorCodeEnum.FORBIDDEN_ACCESS, ErrorCodeEnum.OVERLIMIT}
            },
            {
                StatusCodes.Status404NotFound,
                new[] {ErrorCodeEnum.ADDRESS_NOT_FOUND, ErrorCodeEnum.NOT_FOUND}
            },
            {
                StatusCodes.Status500InternalServerError,
                new[]
                {
                    ErrorCodeEnum.INTERNAL_ERROR,
                    ErrorCodeEnum.DATA_ERROR
                }
            },
             {
                StatusCodes.Status501NotImplemented,
                new[] {ErrorCodeEnum.NOT_IMLEMENTED_SERVICE}
            },
            {
                StatusCodes.Status503ServiceUnavailable,
                new[] {ErrorCodeEnum.DATA_ERROR}
            },

        };

        /// <summary>
        /// Gets the platform error by status code.
        /// </summary>
        /// <param name="statusCode">The HTTP status code.</param>
        /// <param name="message">Message to be overwritten, optional.</param>
        /// <returns>A platform error.</returns>
        public static ErrorModel ToDefaultError(int statusCode, string message = null)
        {
            ErrorModel error = null;
            // Fallback for unmapped codes: 418 with a supplied message ends up as INTERNAL_ERROR.
            ErrorCodeEnum errorCode = ErrorCodeEnum.INTERNAL_ERROR;

            if (ErrorStatusCodes.TryGetValue(statusCode, out IEnumerable<ErrorCodeEnum> values))
            {
                // For 400 this yields MODEL_GONE, and for 403 it yields FORBIDDEN_ACCESS.
                errorCode = values.First();
            }

            // A non-empty caller message wins and skips the lookup; otherwise the stored
            // description replaces it. An empty string counts as no message. With neither, e.g.
            // 418 and no message, the result stays null.
            if (!string.IsNullOrEmpty(message) || (StatusCodeDescriptions.TryGetValue(statusCode, out message)))
            {
                error = new ErrorModel
                {
                    ErrorCode = errorCode,
                    Message = message,
                };
            }

            return error;
        }

        public static string ToDefaultErrorJson(int statusCode, string message = null)
        {
            string error = null;
            // Returns null rather than JSON whenever ToDefaultError finds neither a message nor a
            // description.
            var err = ToDefaultError(statusCode, message);
            if (err != null)
            {
                error = JsonSerializationHelper.ToJsonNew(err);
            }

            return error;
        }
    }
}
