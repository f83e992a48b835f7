/*
 * Holds the identifier of the user behind a REST session as a single settable property. Nothing
 * here fills it in or checks it.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.Exceptions;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO.Configuration;
using DraroVia.Common.Misc;
using DraroVia.Common.Security;
using DraroVia.Common.Services;
using DraroVia.Common.Services.Authenticate;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public class RestSessionContext
    {
        public string UserId { get; set; }
    }
}
