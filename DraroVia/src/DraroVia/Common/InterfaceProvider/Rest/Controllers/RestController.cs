using System;

using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;

using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Data.Json.Deserializer;
using DraroVia.Common.Data.Model;

namespace DraroVia.Common.InterfaceProvider.Rest.Controllers
{
    public abstract class RestController : ApiController
    {
        /// <summary>
        /// Cached per instance. A null lookup is not cached, so it is retried on every access.
        /// </summary>
        private DtoUser _currentUser;
        private readonly ModelObject _serviceRoot;
        protected readonly IAuthorizationService _authService;


        protected RestController(IPlatform platform, ModelObject root)
        {
            _serviceRoot = root;
            // Null when the platform is null or has no authorization service; CurrentUser is then
            // always null.
            _authService = platform?.Services.GetService<IAuthorizationService>();
        }

        /// <summary>
        /// Gets the root of the object model.
        /// </summary>
        public ModelObject Root => _serviceRoot;
        
        /// <summary>
        /// Gets the user identifier for the currently logged in user
        /// </summary>
        /// <value>The user identifier.</value>
        protected String CurrentUserId => CurrentUser?.Uid;

        /// <summary>
        /// Retrieves the currently logged in user object.
        /// </summary>
        /// <remarks>
        /// This method and current user invocations require an  <see cref="IAuthorizationService"/>
        /// to be registered with the service
        /// </remarks>
        protected DtoUser CurrentUser
        {
            get
            {
                // Resolving the token once per instance avoids repeated authorization lookups
                // within a request.
                if ( _currentUser == null)
                {
                    _currentUser = GetCurrentUser(GetJwtToken());
                }

                return _currentUser;
            }
        }


        /// <summary>
        /// Retrieves the current user using the specified token
        /// </summary>
        /// <param name="token">The token.</param>
        protected virtual DtoUser GetCurrentUser(string token)
        {
            // A null or empty token returns no user without calling the authorization service.
            if (String.IsNullOrEmpty(token))
                return null;

            return _authService?.FindUserByToken(token);
        }
    }
}
