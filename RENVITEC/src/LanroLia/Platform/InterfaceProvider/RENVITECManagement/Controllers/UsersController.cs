/*
 * GET api/v1/users returns every user the injected provider lists, as DtoUserIdentity objects, to
 * any authenticated caller.
 */
using DraroVia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Platform.Plugin.RENVITECManagement.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace LanroLia.Platform.InterfaceProvider.RENVITECManagement.Controllers
{
    [Route("api/v1/users")]
    public class UsersController : ApiController
    {
        private readonly IUserDataProvider<DtoUserIdentity> _userDataProvider;

        public UsersController(IUserDataProvider<DtoUserIdentity> userDataProvider)
        {
            _userDataProvider = userDataProvider;
        }

        /// <summary>
        /// The bare Authorize uses the default policy set up in RENVITECManagmentRestProvider,
        /// which accepts a token from any of its bearer schemes.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<DtoUserIdentity>), 200)]
        [Authorize()]
        public IActionResult GetUsers()
        {
            return Ok(_userDataProvider.GetUsers());
        }
    }
}
